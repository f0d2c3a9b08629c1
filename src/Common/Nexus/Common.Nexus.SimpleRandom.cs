namespace Common.Nexus {
	using System;

	/// <summary>
	/// A 32-bit linear congruential generator (multiplier 1664525, increment 1013904223). Its
	/// sequence depends only on the seed, so a battle replays the same; the default seed is 0.
	/// Upper bounds are exclusive.
	/// </summary>
	public class SimpleRandom : IRandom {
		public static readonly SimpleRandom Instance = new SimpleRandom(Environment.TickCount);

		private uint _state;

		public SimpleRandom() : this(0) {
		}

		public SimpleRandom(int seed) {
			_state = (uint) seed;
		}

		public int Next() {
			return (int) (NextUInt32() >> 1);
		}

		/// <summary>
		/// 0 when max is not positive.
		/// </summary>
		public int Next(int max) {
			return max > 0 ? (int) (((ulong) NextUInt32() * (uint) max) >> 32) : 0;
		}

		public int Next(int min, int max) {
			return max > min ? min + (int) (((ulong) NextUInt32() * (uint) (max - min)) >> 32) : min;
		}

		private uint NextUInt32() {
			_state = _state * 1664525u + 1013904223u;
			return _state;
		}
	}
}
