namespace Common.Nexus {
	using System;

	public static class MathUtils {
		public static int Clamp(int value, int min, int max) {
			return value < min ? min : value > max ? max : value;
		}

		public static float Clamp(float value, float min, float max) {
			return value < min ? min : value > max ? max : value;
		}

		public static TimeSpan Max(TimeSpan a, TimeSpan b) {
			return a > b ? a : b;
		}

		public static TimeSpan Min(TimeSpan a, TimeSpan b) {
			return a < b ? a : b;
		}

		public static DateTime Max(DateTime a, DateTime b) {
			return a > b ? a : b;
		}

		public static DateTime Min(DateTime a, DateTime b) {
			return a < b ? a : b;
		}

		public static TimeSpan Mul(this TimeSpan value, int factor) {
			return new TimeSpan(value.Ticks * factor);
		}

		public static TimeSpan Div(this TimeSpan value, int divisor) {
			return new TimeSpan(value.Ticks / divisor);
		}

		/// <summary>
		/// Within 1e-6 of zero.
		/// </summary>
		public static bool IsZero(float value) {
			return Math.Abs(value) < 1e-6f;
		}
	}
}
