/*
 * A placed building in a defended base, with its level, center position, rotation, flags and
 * stored resources. Its size and rectangles come from the building config entry for its
 * DescriptionId.
 */
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config
{
	public class DefenderBuilding
	{
		public int DescriptionId;
		public int Level;
		public FVector Position;
		public Rotation Rotation;
		public DefenderBuildingFlags Flags;
		public Resources Resources;

		public FSize Size(BuildingConfig config)
		{
			return config[DescriptionId].Size(Rotation);
		}
		
		public FRect Rect(BuildingConfig config)
		{
			return FRect.FromCenterAndSize(Position, Size(config));
		}
		
		public FRect RectWithBorder(BuildingConfig config)
		{
			// The same center, with the size grown by Expand(2).
			return FRect.FromCenterAndSize(Position, Size(config).Expand(2));
		}

		public override string ToString()
		{
			return string.Format(
				"{{DescriptionId: {0}, Level: {1}, Position: {2}, Rotation: {3}, UnderConstruction: {4}, Resources: {5}}}",
				DescriptionId, Level, Position, Rotation, Flags, Resources);
		}
	}
}
