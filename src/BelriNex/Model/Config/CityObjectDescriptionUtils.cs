/*
 * Computes a city object's rotated footprint and its center from an integer corner cell.
 */
using Common.Geometry;

namespace BelriNex.Model.Config
{
	public static class CityObjectDescriptionUtils
	{
		public static FSize Size(this ICityObjectDescription description, Rotation rotation)
		{
			return new FSize(description.Width, description.Height).Rotate(rotation);
		}

		public static FVector CenterFromCorner(this ICityObjectDescription description, int cx, int cy, Rotation rotation)
		{
			// For example, corner (4, 6) with a rotated size of 3x2 gives the center (5.5, 7).
			return new FVector((FInt) cx, (FInt) cy) + description.Size(rotation)/2;
		}
	}
}
