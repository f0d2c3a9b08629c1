/*
 * A placed obstacle (description id, center position, rotation) plus its binary form, which
 * DefenderIo uses for array elements. Size and Rect look up the obstacle config, so DescriptionId
 * must exist there.
 */
using Common.Geometry;
using Common.Nexus;

namespace BelriNex.Model.Config
{
	public class DefenderObstacle
	{
		public int DescriptionId;
		public FVector Position;
		public Rotation Rotation;

		public FSize Size(ObstacleConfig config)
		{
			return config[DescriptionId].Size(Rotation);
		}
		
		public FRect Rect(ObstacleConfig config)
		{
			return FRect.FromCenterAndSize(Position, Size(config));
		}

		public override string ToString()
		{
			return string.Format(
				"{{DescriptionId: {0}, Position: {1}, Rotation: {2}}}",
				DescriptionId, Position, Rotation);
		}
	}
	
	public static class DefenderObstacleIo
	{
		public static void WriteDefenderObstacle(this ByteWriter writer, DefenderObstacle value)
		{

			// Version 1 is written, but ReadDefenderObstacle reads and discards it, so changing a
			// field needs a reader branch.
			writer.Write7BitEncodedInt(1); // version
			writer.Write7BitEncodedInt(value.DescriptionId);
			global::Common.Geometry.FVectorIo.WriteFVector(writer, value.Position);
			// Rotation is stored as its integer value and cast back on read.
			writer.Write7BitEncodedInt((int) value.Rotation);
		}
		
		public static DefenderObstacle ReadDefenderObstacle(this ByteReader reader)
		{
			reader.Read7BitEncodedInt(); // version
			return new DefenderObstacle
			{
				DescriptionId = reader.Read7BitEncodedInt(),
				Position = global::Common.Geometry.FVectorIo.ReadFVector(reader),
				Rotation = (Rotation) reader.Read7BitEncodedInt(),
			};
		}
	}
}
