/*
 * Reads and writes descriptions in binary: the Id as one byte, then the Name. Leveled descriptions
 * add a level count and then each level through a caller-supplied delegate. Readers either fill an
 * instance they are given or create one with new().
 */
using System;
using Common.Nexus;

namespace BelriNex.Model.Config
{
	public static class DescriptionSerialization
	{
		public static void WriteDescription(this ByteWriter writer, Description description)
		{
			writer.WriteUInt8(description.Id);
			writer.WriteString(description.Name);
		}

		public static TDescription ReadDescription<TDescription>(this ByteReader reader) where TDescription : Description, new()
		{
			return ReadDescription(reader, new TDescription());
		}

		public static TDescription ReadDescription<TDescription>(this ByteReader reader, TDescription description) where TDescription : Description
		{
			description.Id = reader.ReadUInt8();
			description.Name = reader.ReadString();
			return description;
		}

		public static void WriteDescriptionWithLevels<TLevel>(this ByteWriter writer, DescriptionWithLevels<TLevel> description, Action<ByteWriter, TLevel> levelWriter)
		{
			WriteDescription(writer, description);
			// MaxLevel equals the number of real levels, because slot 0 of the level array is a
			// placeholder that Levels skips.
			writer.WriteUInt8(description.MaxLevel);
			foreach (var level in description.Levels)
			{
				levelWriter(writer, level);
			}
		}

		public static TDescription ReadDescriptionWithLevels<TDescription, TLevel>(this ByteReader reader, TDescription description, Action<ByteReader, TLevel> levelReader) where TDescription : DescriptionWithLevels<TLevel>
		{
			ReadDescription(reader, description);
			var levelCount = reader.ReadUInt8();
			var levels = new TLevel[levelCount];
			for (var i = 0; i < levelCount; i++)
			{
				// CreateLevel makes each instance and levelReader fills it in place; nothing the
				// delegate returns is stored. Assigning Levels then adds the placeholder slot and
				// calls LevelsChanged.
				levels[i] = description.CreateLevel();
				levelReader(reader, levels[i]);
			}
			description.Levels = levels;
			return description;
		}

		public static TDescription ReadDescriptionWithLevels<TDescription, TLevel>(this ByteReader reader, Action<ByteReader, TLevel> levelReader) where TDescription : DescriptionWithLevels<TLevel>, new()
		{
			return ReadDescriptionWithLevels(reader, new TDescription(), levelReader);
		}
	}
}
