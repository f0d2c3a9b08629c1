namespace Common.Geometry {
	using System;

	/// <summary>
	/// Angles as whole numbers, 4096 to a full turn, like FVector.Ang.
	/// </summary>
	public static class AngMath {
		public const int FullTurn = 4096;
		public const int HalfTurn = FullTurn / 2;

		/// <summary>
		/// The angle brought into 0 to 4095.
		/// </summary>
		public static int Normalize(int angle) {
			angle %= FullTurn;
			return angle < 0 ? angle + FullTurn : angle;
		}

		/// <summary>
		/// The turn between two angles the short way round, 0 to 2048.
		/// </summary>
		public static int Dif(int a, int b) {
			var d = Normalize(a - b);
			return d > HalfTurn ? FullTurn - d : d;
		}
	}
}
