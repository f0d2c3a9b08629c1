namespace Common.Geometry {
	/// <summary>
	/// Products of two vectors on the raw fixed-point values, so they never round.
	/// </summary>
	public static class FVectorUtils {
		/// <summary>
		/// Positive when the vectors point the same way, zero when they are at right angles.
		/// </summary>
		public static long Dot(this FVector a, FVector b) {
			return (long)a.X.RawValue * b.X.RawValue + (long)a.Y.RawValue * b.Y.RawValue;
		}

		/// <summary>
		/// Which side of a that b lies on: 1 turning counterclockwise, -1 clockwise, 0 along it.
		/// </summary>
		public static int VectorOrientation(this FVector a, FVector b) {
			var cross = (long)a.X.RawValue * b.Y.RawValue - (long)a.Y.RawValue * b.X.RawValue;
			return cross > 0 ? 1 : cross < 0 ? -1 : 0;
		}
	}
}
