/*
 * A range from Y1 to Y2 together with a 64-bit ulong mask.
 */
namespace BelriNex.Model.User
{
	public struct ObjectRect
	{
		public int Y1;
		public int Y2;
		public ulong Mask;
	}
}
