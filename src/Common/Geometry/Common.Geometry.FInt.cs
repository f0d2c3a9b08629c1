/*
 * Keeps a number as an int scaled by 256 and does all arithmetic, comparison, equality and hashing
 * on that raw int, so two values are equal exactly when their raw values are. Products and
 * fixed-point quotients widen to long so the scaled intermediate is shifted back before being cut
 * to int. Whole numbers enter by shifting left, floats and doubles through Round, and leave
 * through IntValue, Ceil or a floating division by One.
 */
namespace Common.Geometry {
	using System;
	using System.Globalization;

	/// <summary>
	/// Fixed point number with 8 fraction bits: RawValue 256 is 1.0. Products floor, quotients
	/// truncate toward zero, and conversions from float and double round to the nearest raw step.
	/// </summary>
	public struct FInt : IEquatable<FInt>, IComparable<FInt> {
		internal const int Shift = 8;
		internal const int One = 1 << Shift;

		public static readonly FInt Zero = new FInt();
		/// <summary>
		/// The largest raw value, a little under 8388608.
		/// </summary>
		public static readonly FInt MaxValue = FromRaw(int.MaxValue);

		private int _raw;

		/// <summary>
		/// A whole number: new FInt(3) has RawValue 768.
		/// </summary>
		public FInt(int value) {
			_raw = value << Shift;
		}

		public static FInt FromRaw(int raw) {
			FInt result;
			result._raw = raw;
			return result;
		}

		public int RawValue {
			get { return _raw; }
		}

		/// <summary>
		/// The whole part, rounded down: -0.5 gives -1.
		/// </summary>
		public int IntValue {
			get { return _raw >> Shift; }
		}

		public bool IsInt {
			get { return (_raw & (One - 1)) == 0; }
		}

		public int ToInt() {
			return IntValue;
		}

		public int Ceil() {
			// Negating, flooring with the arithmetic shift and negating again gives the ceiling:
			// raw 384 (1.5) gives -(-384 >> 8) = -(-2) = 2, and raw -384 gives -1.
			return -((-_raw) >> Shift);
		}

		public float ToFloat() {
			return _raw / (float)One;
		}

		/// <summary>
		/// This times mul, divided by div, with a 64-bit intermediate.
		/// </summary>
		public FInt MulDiv(int mul, int div) {
			// The product is truncated toward zero by the division: raw 384 (1.5) times 2 over 3
			// is 768 / 3 = 256, which is 1.0.
			return FromRaw((int)((long)_raw * mul / div));
		}

		public static FInt Abs(FInt value) {
			return FromRaw(Math.Abs(value._raw));
		}

		public static FInt Max(FInt a, FInt b) {
			return a._raw >= b._raw ? a : b;
		}

		/// <summary>
		/// Square root, rounded down to a raw step. Negative values give zero.
		/// </summary>
		public static FInt SqrtI(FInt value) {
			if (value._raw <= 0)
				return Zero;
			// The root of raw/256, scaled by 256, is the root of raw*256: 4.0 is raw 1024, shifted
			// to 262144, whose root 512 is 2.0.
			return FromRaw((int)SqrtLong((long)value._raw << Shift));
		}

		/// <summary>
		/// The point of the segment center ± half nearest to value.
		/// </summary>
		public static FInt GetClosest(FInt value, FInt center, FInt half) {
			var min = center - half;
			var max = center + half;
			if (value < min)
				return min;
			if (value > max)
				return max;
			return value;
		}

		internal static long SqrtLong(long value) {
			if (value <= 0)
				return 0;
			// The double root can be off by one for large values, so the two loops move it to the
			// largest r with r*r <= value.
			var r = (long)Math.Sqrt(value);
			while (r * r > value)
				--r;
			while ((r + 1) * (r + 1) <= value)
				++r;
			return r;
		}

		internal static int Round(double value) {
			// Ties go away from zero: a value that scales to 2.5 becomes raw 3, and one that
			// scales to -2.5 becomes raw -3.
			return (int)Math.Round(value * One, MidpointRounding.AwayFromZero);
		}

		public static implicit operator FInt(int value) {
			return new FInt(value);
		}

		public static implicit operator FInt(float value) {
			return FromRaw(Round(value));
		}

		public static explicit operator FInt(double value) {
			return FromRaw(Round(value));
		}

		public static explicit operator int(FInt value) {
			return value.IntValue;
		}

		public static explicit operator float(FInt value) {
			return value.ToFloat();
		}

		public static explicit operator double(FInt value) {
			return value._raw / (double)One;
		}

		public static FInt operator -(FInt a) {
			return FromRaw(-a._raw);
		}

		public static FInt operator +(FInt a, FInt b) {
			return FromRaw(a._raw + b._raw);
		}

		public static FInt operator -(FInt a, FInt b) {
			return FromRaw(a._raw - b._raw);
		}

		public static FInt operator *(FInt a, FInt b) {
			// The raw product carries the scale twice, so one shift removes it: 1.5 times 2.5 is
			// 384 * 640 = 245760, shifted to 960, which is 3.75.
			return FromRaw((int)(((long)a._raw * b._raw) >> Shift));
		}

		public static FInt operator /(FInt a, FInt b) {
			// Shifting the dividend first keeps the quotient in raw scale: 1.0 / 3 is 65536 / 768
			// = 85, about 0.332. A zero divisor throws DivideByZeroException.
			return FromRaw((int)(((long)a._raw << Shift) / b._raw));
		}

		public static FInt operator *(FInt a, int b) {
			return FromRaw(a._raw * b);
		}

		public static FInt operator *(int a, FInt b) {
			return FromRaw(a * b._raw);
		}

		public static FInt operator /(FInt a, int b) {
			return FromRaw(a._raw / b);
		}

		public static bool operator ==(FInt a, FInt b) {
			return a._raw == b._raw;
		}

		public static bool operator !=(FInt a, FInt b) {
			return a._raw != b._raw;
		}

		public static bool operator <(FInt a, FInt b) {
			return a._raw < b._raw;
		}

		public static bool operator >(FInt a, FInt b) {
			return a._raw > b._raw;
		}

		public static bool operator <=(FInt a, FInt b) {
			return a._raw <= b._raw;
		}

		public static bool operator >=(FInt a, FInt b) {
			return a._raw >= b._raw;
		}

		public bool Equals(FInt other) {
			return _raw == other._raw;
		}

		public override bool Equals(object obj) {
			return obj is FInt && ((FInt)obj)._raw == _raw;
		}

		public override int GetHashCode() {
			return _raw;
		}

		public int CompareTo(FInt other) {
			return _raw.CompareTo(other._raw);
		}

		public override string ToString() {
			// Shows at most three decimals, so raw 85 prints as 0.332.
			return ((double)this).ToString("0.###", CultureInfo.InvariantCulture);
		}
	}
}
