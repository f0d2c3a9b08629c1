/*
 * Reads and writes quest conditions and actions as a 7-bit encoded type code followed by that
 * type's fields, with 0 meaning null. Writing binds a per-thread QuestConditionWriter visitor to
 * the target writer, and the condition's Accept then emits its code and fields. Reading switches
 * on the code and rebuilds the object.
 */
using System;
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config
{
	public static class QuestConditionIo
	{
		/// <summary>
		/// A per-thread cache, so concurrent writes never share the bound writer.
		/// </summary>
		[ThreadStatic]
		private static QuestConditionWriter _write;
		
		public static void WriteIQuestCondition(this ByteWriter writer, IQuestCondition value)
		{
			if (value == null)
			{
				writer.Write7BitEncodedInt(0);
			}
			else
			{
				var write = _write ?? (_write = new QuestConditionWriter());
				write.Bind(writer);
				value.Accept(write);
			}
		}
		
		public static IQuestCondition ReadIQuestCondition(this ByteReader reader)
		{
			var code = reader.Read7BitEncodedInt();
			// The codes and field order here must match what QuestConditionWriter emits; an
			// unknown code throws.
			switch (code)
			{
				case 0:
					return null;
				case 1:
					return new CompleteQuestCondition(reader.ReadInt32SWithLen());
				case 2:
					// Fields are read into locals first so the stream order stays explicit: quest,
					// then level.
					var quest = reader.Read7BitEncodedInt();
					return new CompleteCampaignLevelCondition(quest, reader.Read7BitEncodedInt());
				case 3:
					return new PutTreasureAction(reader.ReadResources());
				// Conditions with no fields come back as their shared singleton, so each read of
				// that code returns the same object.
				case 4:
					return TakeTreasureCondition.Instance;
				case 5:
					return new SpawnMonsterAction(reader.ReadInt32SWithLen());
				case 6:
					return KillMonsterCondition.Instance;
				case 7:
					return TapCloseCondition.Instance;
				case 8:
					return StayCondition.Instance;
				case 9:
					var monster = reader.Read7BitEncodedInt();
					return new KillCountCondition(monster, reader.Read7BitEncodedInt());
				case 10:
					return new QuestTakenCondition(reader.Read7BitEncodedInt());
				case 11:
					return new WorkCondition(reader.ReadStringsWithLen());
				case 12:
					var cost = reader.ReadInt32SWithLen();
					var work = reader.Read7BitEncodedInt();
					return new BuildCondition(cost, work, reader.Read7BitEncodedInt());
				case 13:
					return new MakeArmyCondition(reader.Read7BitEncodedInt());
				case 14:
					return SetNameCondition.Instance;
				case 15:
					var description = reader.Read7BitEncodedInt();
					var level = reader.Read7BitEncodedInt();
					return new GiveUnitsAction(description, level, reader.Read7BitEncodedInt());
				case 16:
					return RevealCondition.Instance;
				case 17:
					return new GiveShieldAction(reader.ReadTimeSpan());
				case 18:
					return new PvpAttackCondition(reader.Read7BitEncodedInt());
				case 19:
					return new RemoveFlyerCondition(reader.Read7BitEncodedInt());
				case 20:
					return new GenerateFlyerAction(reader.ReadArray(global::Common.Nexus.ByteReaderUtils.ReadIntInt));
				case 21:
					return SinkUnitsCondition.Instance;
				case 22:
					return SailingCondition.Instance;
				case 23:
					return NeverCondition.Instance;
				default:
					throw new Exception(string.Format("Unknown condition type: {0}", code));
			}
		}
	}
}
