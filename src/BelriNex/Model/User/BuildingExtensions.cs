/*
 * Geometry and lookup helpers for buildings and city objects. Footprint size comes from the
 * description and the current rotation. Rectangles are centred on the object's position, either
 * plain, widened by the home-base border, or converted to whole tiles. Corner points are built
 * from half the size and a table of sign pairs. The remaining helpers look up level descriptions,
 * mirror neighbour sides and map fill states to indices.
 */
using System;
using Common.Geometry;
using BelriNex.Model.Config;

namespace BelriNex.Model.User {
	public static class BuildingExtensions {
		/// <summary>
		/// The footprint depends on rotation, so the same description can give swapped width and
		/// height.
		/// </summary>
		public static FSize Size(this IBuilding building) {
			return building.Description.Size(building.Rotation);
		}

		public static FRect Rect(this ICityObject building) {
			return FRect.FromCenterAndSize(building.Position, building.Size);
		}
		public static FRect RectWithBorder(this ICityObject building) {
			return FRect.FromCenterAndSize(building.Position, building.Size.Expand(CityUtils.HomeBaseBorder));
		}

		/// <summary>
		/// Same centred rectangle as Rect, but built from the integer conversions of position and
		/// size.
		/// </summary>
		public static Rect RectTiles(this ICityObject building) {
			return global::Common.Geometry.Rect.FromCenterAndSize(building.Position.ToVector(), building.Size.ToSize());
		}

		/// <summary>
		/// Halves the size and flips its signs by Corners[corner]. For example, centre (5,5), size
		/// 4x2 and corner 1 give (5-2, 5+1) = (3,6). A corner outside 0..3 throws from the array
		/// access.
		/// </summary>
		public static FVector Corner(this ICityObject building, int corner) {
			FVector halfSize = FVector.FromSize(building.Size / 2);
			return building.Position + halfSize.Scale(Corners[corner]);
		}

		public static Config.BuildingLevel LevelDescription(this IBuilding building) {
			return building.Description.Level(building.Level);
		}

		/// <summary>
		/// Sign pairs for Corner in the order (+,+), (-,+), (-,-), (+,-).
		/// </summary>
		public static Vector[] Corners = { new Vector(1, 1), new Vector(-1, 1), new Vector(-1, -1), new Vector(1, -1) };

		/// <summary>
		/// Each plain, "1"-suffixed and diagonal side maps to its mirror on both axes it names,
		/// such as LeftLeftUp1 to RightRightDown1. Any value not listed throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public static NeighbourSide OppositeSide(this NeighbourSide side) {
			switch (side) {
				case NeighbourSide.Left:
					return NeighbourSide.Right;
				case NeighbourSide.Right:
					return NeighbourSide.Left;
				case NeighbourSide.Up:
					return NeighbourSide.Down;
				case NeighbourSide.Down:
					return NeighbourSide.Up;
				case NeighbourSide.Left1:
					return NeighbourSide.Right1;
				case NeighbourSide.Right1:
					return NeighbourSide.Left1;
				case NeighbourSide.Up1:
					return NeighbourSide.Down1;
				case NeighbourSide.Down1:
					return NeighbourSide.Up1;
				case NeighbourSide.LeftUp:
					return NeighbourSide.RightDown;
				case NeighbourSide.LeftDown:
					return NeighbourSide.RightUp;
				case NeighbourSide.RightUp:
					return NeighbourSide.LeftDown;
				case NeighbourSide.RightDown:
					return NeighbourSide.LeftUp;
				case NeighbourSide.LeftUp1:
					return NeighbourSide.RightDown1;
				case NeighbourSide.LeftLeftUp1:
					return NeighbourSide.RightRightDown1;
				case NeighbourSide.LeftUpUp1:
					return NeighbourSide.RightDownDown1;
				case NeighbourSide.LeftDown1:
					return NeighbourSide.RightUp1;
				case NeighbourSide.LeftLeftDown1:
					return NeighbourSide.RightRightUp1;
				case NeighbourSide.LeftDownDown1:
					return NeighbourSide.RightUpUp1;
				case NeighbourSide.RightUp1:
					return NeighbourSide.LeftDown1;
				case NeighbourSide.RightRightUp1:
					return NeighbourSide.LeftLeftDown1;
				case NeighbourSide.RightUpUp1:
					return NeighbourSide.LeftDownDown1;
				case NeighbourSide.RightDown1:
					return NeighbourSide.LeftUp1;
				case NeighbourSide.RightRightDown1:
					return NeighbourSide.LeftLeftUp1;
				case NeighbourSide.RightDownDown1:
					return NeighbourSide.LeftUpUp1;
				default:
					throw new ArgumentOutOfRangeException("side", side, null);
			}
		}

		/// <summary>
		/// The index is the enum's numeric value, except Filled, which always maps to 3 whatever
		/// its own value is.
		/// </summary>
		public static int FillToIndex(this BuildingFill fill) {
			int index = (int)fill;
			if (fill == BuildingFill.Filled) {
				index = 3;
			}
			return index;
		}
	}
}
