/*
 * Turns objects and rectangles into a row range plus one ulong column bitmask, and stamps them
 * into an occupancy grid holding one ulong per row.
 */
using Common.Geometry;

namespace BelriNex.Model.User {
	public static class CityObjectUtils {
		public static ObjectRect ObjectRect(this ICityObject obj) {
			FVector position = obj.Position;
			FSize size = obj.Size;
			return ObjectRect(position, size);
		}

		/// <summary>
		/// Edges are the centre minus half the size, truncated to ints. For example, centre (5,3)
		/// and size 4x2 give x1 = 3, rows 2 to 3 (Y2 = 4 is exclusive) and mask 15 &lt;&lt; 3.
		/// </summary>
		public static ObjectRect ObjectRect(this FVector pos, FSize size) {
			FInt x = pos.X - size.Width /2;
			FInt y = pos.Y - size.Height / 2;
			int x1 = x.IntValue;
			int y1 = y.IntValue;
			return new ObjectRect {
				Y1 = y1,
				Y2 = y1 + size.HeightInt,
				Mask = ((ulong)(1 << size.WidthInt) - 1UL) << x1
			};
		}

		public static ObjectRect ObjectRect(this FRect rect) {
			return ObjectRect(rect.Center, rect.Size);
		}

		public static bool InCityBounds(this Model.User.ICityObject o) {
			var b = o as Building;
			return b != null
				&& b.Description.SpecialType != BelriNex.Model.Config.SpecialBuilding.Trap
				&& (b.Level != 0 || b.UnderConstruction);
		}

		/// <summary>
		/// Returns false at the first row that is already occupied. Rows stamped before that point
		/// keep their new bits.
		/// </summary>
		public static bool AddToMask(this ObjectRect rect, ulong[] mask) {
			for (int i = rect.Y1; i < rect.Y2; i++) {
				if ((mask[i] & rect.Mask) != 0) {
					return false;
				}
				mask[i] |= rect.Mask;
			}
			return true;
		}
	}
}
