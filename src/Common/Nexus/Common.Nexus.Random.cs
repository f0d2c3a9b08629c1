namespace Common.Nexus {
	using System;

	/// <summary>
	/// The process-wide random source, and draws from a given MersenneTwister (or from the shared
	/// source when it is null). Upper bounds are exclusive.
	/// </summary>
	public static class Random {
		private static readonly System.Random Shared = new System.Random();

		/// <summary>
		/// A fresh seed on each read.
		/// </summary>
		public static uint Seed {
			get {
				lock (Shared)
					return (uint) Shared.Next() ^ (uint) Shared.Next() << 16;
			}
		}

		public static int Next() {
			lock (Shared)
				return Shared.Next();
		}

		public static int Next(int max) {
			lock (Shared)
				return Shared.Next(max);
		}

		public static int Next(int min, int max) {
			lock (Shared)
				return Shared.Next(min, max);
		}

		/// <summary>
		/// From 0 up to max; 0 when max is not positive.
		/// </summary>
		public static int Next(MersenneTwister random, int max) {
			if (random == null)
				return max > 0 ? Next(max) : 0;
			return max > 0 ? (int) (((ulong) random.NextUInt32() * (uint) max) >> 32) : 0;
		}

		/// <summary>
		/// From min up to max; min when the range is empty.
		/// </summary>
		public static long Next(MersenneTwister random, long min, long max) {
			if (max <= min)
				return min;
			ulong bits;
			if (random != null) {
				bits = (ulong) random.NextUInt32() << 32 | random.NextUInt32();
			} else {
				var buffer = new byte[8];
				lock (Shared)
					Shared.NextBytes(buffer);
				bits = BitConverter.ToUInt64(buffer, 0);
			}
			return min + (long) (bits % (ulong) (max - min));
		}
	}
}
