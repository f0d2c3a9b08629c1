namespace Common.Nexus {
	/// <summary>
	/// MT19937, the 32-bit Mersenne Twister: the same seed gives the same sequence everywhere.
	/// </summary>
	public class MersenneTwister {
		private const int N = 624;
		private const int M = 397;
		private const uint MatrixA = 0x9908B0DFu;
		private const uint UpperMask = 0x80000000u;
		private const uint LowerMask = 0x7FFFFFFFu;

		private readonly uint[] _mt = new uint[N];
		private int _index;

		public MersenneTwister(uint seed) {
			_mt[0] = seed;
			for (var i = 1; i < N; i++)
				_mt[i] = 1812433253u * (_mt[i - 1] ^ (_mt[i - 1] >> 30)) + (uint) i;
			_index = N;
		}

		/// <summary>
		/// The next 32 random bits (genrand_int32).
		/// </summary>
		public uint NextUInt32() {
			if (_index >= N)
				Twist();
			var y = _mt[_index++];
			y ^= y >> 11;
			y ^= (y << 7) & 0x9D2C5680u;
			y ^= (y << 15) & 0xEFC60000u;
			y ^= y >> 18;
			return y;
		}

		private void Twist() {
			for (var i = 0; i < N; i++) {
				var y = (_mt[i] & UpperMask) | (_mt[(i + 1) % N] & LowerMask);
				var next = _mt[(i + M) % N] ^ (y >> 1);
				if ((y & 1) != 0)
					next ^= MatrixA;
				_mt[i] = next;
			}
			_index = 0;
		}
	}
}
