namespace Common.Nexus {
	using System;
	using System.Threading;

	/// <summary>
	/// An int kept XOR-masked with a per-instance key, so the plain value is not in memory. It
	/// behaves as its Value: equality, hash and text follow the value only.
	/// </summary>
	[Serializable]
	public struct CryptoInt : IEquatable<CryptoInt> {
		private static int _keySource = Environment.TickCount;

		private readonly int _key;
		private readonly int _masked;

		public CryptoInt(int value) {
			_key = Interlocked.Add(ref _keySource, 0x6F4A7C15) | 1;
			_masked = value ^ _key;
		}

		public int Value {
			get { return _masked ^ _key; }
		}

		public static implicit operator CryptoInt(int value) {
			return new CryptoInt(value);
		}

		public static explicit operator int(CryptoInt value) {
			return value.Value;
		}

		public static explicit operator float(CryptoInt value) {
			return value.Value;
		}

		public static CryptoInt operator +(CryptoInt a, CryptoInt b) {
			return new CryptoInt(a.Value + b.Value);
		}

		public static CryptoInt operator -(CryptoInt a, CryptoInt b) {
			return new CryptoInt(a.Value - b.Value);
		}

		public static CryptoInt operator *(CryptoInt a, int b) {
			return new CryptoInt(a.Value * b);
		}

		public static CryptoInt operator /(CryptoInt a, int b) {
			return new CryptoInt(a.Value / b);
		}

		public static bool operator ==(CryptoInt a, CryptoInt b) {
			return a.Value == b.Value;
		}

		public static bool operator !=(CryptoInt a, CryptoInt b) {
			return a.Value != b.Value;
		}

		public static bool operator <(CryptoInt a, CryptoInt b) {
			return a.Value < b.Value;
		}

		public static bool operator >(CryptoInt a, CryptoInt b) {
			return a.Value > b.Value;
		}

		public bool Equals(CryptoInt other) {
			return Value == other.Value;
		}

		public override bool Equals(object obj) {
			return obj is CryptoInt && Equals((CryptoInt) obj);
		}

		public override int GetHashCode() {
			return Value;
		}

		public override string ToString() {
			return Value.ToString();
		}
	}
}
