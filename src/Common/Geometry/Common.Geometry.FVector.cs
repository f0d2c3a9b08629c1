namespace Common.Geometry {
	using System;
	using Common.Nexus;

	/// <summary>
	/// A point or offset in FInt coordinates. Names ending in 256 work on raw values, so
	/// SDistanceTo256 is the squared distance times 65536; a leading S means squared.
	/// </summary>
	public struct FVector : IEquatable<FVector> {
		public static readonly FVector Zero = new FVector();
		public static readonly FVector Half = new FVector(128, 128, true);
		public static readonly FVector One = new FVector(1, 1);

		public FInt X;
		public FInt Y;

		public FVector(int x, int y) {
			X = new FInt(x);
			Y = new FInt(y);
		}

		/// <summary>
		/// With raw set, x and y are raw values: (384, 128, true) is (1.5, 0.5).
		/// </summary>
		public FVector(int x, int y, bool raw) {
			X = raw ? FInt.FromRaw(x) : new FInt(x);
			Y = raw ? FInt.FromRaw(y) : new FInt(y);
		}

		public FVector(FInt x, FInt y) {
			X = x;
			Y = y;
		}

		/// <summary>
		/// The corner of the cell, not its centre.
		/// </summary>
		public FVector(Vector v) {
			X = new FInt(v.X);
			Y = new FInt(v.Y);
		}

		public int XInt {
			get { return X.IntValue; }
		}

		public int YInt {
			get { return Y.IntValue; }
		}

		public static FVector FromSize(FSize size) {
			return new FVector(size.Width, size.Height);
		}

		public static FVector CellCenter(int x, int y) {
			return new FVector((x << FInt.Shift) + FInt.One / 2, (y << FInt.Shift) + FInt.One / 2, true);
		}

		/// <summary>
		/// The cell holding the point; coordinates round down.
		/// </summary>
		public Vector ToVector() {
			return new Vector(X.IntValue, Y.IntValue);
		}

		/// <summary>
		/// Both coordinates rounded to the nearest whole number, halves away from negative infinity.
		/// </summary>
		public FVector Round() {
			return new FVector(RoundRaw(X.RawValue), RoundRaw(Y.RawValue), true);
		}

		public FVector MulDiv(int mul, int div) {
			return new FVector(X.MulDiv(mul, div), Y.MulDiv(mul, div));
		}

		public FVector Scale(Vector v) {
			return new FVector(X * v.X, Y * v.Y);
		}

		/// <summary>
		/// A random point of the square within range of this one on each axis, ends included.
		/// </summary>
		public FVector Rand(FInt range, IRandom random) {
			var r = range.RawValue;
			return new FVector(X.RawValue + random.Next(-r, r + 1), Y.RawValue + random.Next(-r, r + 1), true);
		}

		/// <summary>
		/// The nearest point inside rect, edges included.
		/// </summary>
		public FVector Bound(FRect rect) {
			return new FVector(FInt.GetClosest(X, (rect.X1 + rect.X2) / 2, (rect.X2 - rect.X1) / 2),
				FInt.GetClosest(Y, (rect.Y1 + rect.Y2) / 2, (rect.Y2 - rect.Y1) / 2));
		}

		public int SMagnitude256 {
			get { return (int)SRaw(X.RawValue, Y.RawValue); }
		}

		public FInt SMagnitude {
			get { return FInt.FromRaw((int)(SRaw(X.RawValue, Y.RawValue) >> FInt.Shift)); }
		}

		public FInt Magnitude {
			get { return FInt.FromRaw(Magnitude256Bad()); }
		}

		/// <summary>
		/// The raw length, rounded down to a whole raw step.
		/// </summary>
		public int Magnitude256Bad() {
			return (int)FInt.SqrtLong(SRaw(X.RawValue, Y.RawValue));
		}

		public FInt SDistanceTo(FVector v) {
			return (v - this).SMagnitude;
		}

		public int SDistanceTo256(FVector v) {
			return (int)SRaw(v.X.RawValue - X.RawValue, v.Y.RawValue - Y.RawValue);
		}

		public int SDistanceTo256(FInt x, FInt y) {
			return (int)SRaw(x.RawValue - X.RawValue, y.RawValue - Y.RawValue);
		}

		/// <summary>
		/// This direction with the given length; a zero vector stays zero.
		/// </summary>
		public FVector Norm(FInt length) {
			var m = Magnitude256Bad();
			if (m == 0)
				return Zero;
			return new FVector((int)((long)X.RawValue * length.RawValue / m), (int)((long)Y.RawValue * length.RawValue / m), true);
		}

		/// <summary>
		/// Same as Norm: the length comes from Magnitude256Bad as well.
		/// </summary>
		public FVector NormBad(FInt length) {
			return Norm(length);
		}

		/// <summary>
		/// The direction as 0 to 4095 for a full turn, counted from the X axis toward the Y axis.
		/// </summary>
		public int Ang {
			get {
				if (X.RawValue == 0 && Y.RawValue == 0)
					return 0;
				var a = (int)Math.Round(Math.Atan2(Y.RawValue, X.RawValue) * AngMath.HalfTurn / Math.PI);
				return AngMath.Normalize(a);
			}
		}

		private static long SRaw(long x, long y) {
			return x * x + y * y;
		}

		private static int RoundRaw(int raw) {
			return ((raw + FInt.One / 2) >> FInt.Shift) << FInt.Shift;
		}

		public static FVector operator -(FVector a) {
			return new FVector(-a.X, -a.Y);
		}

		public static FVector operator +(FVector a, FVector b) {
			return new FVector(a.X + b.X, a.Y + b.Y);
		}

		public static FVector operator -(FVector a, FVector b) {
			return new FVector(a.X - b.X, a.Y - b.Y);
		}

		public static FVector operator +(FVector a, FSize b) {
			return new FVector(a.X + b.Width, a.Y + b.Height);
		}

		public static FVector operator -(FVector a, FSize b) {
			return new FVector(a.X - b.Width, a.Y - b.Height);
		}

		public static FVector operator *(FVector a, int b) {
			return new FVector(a.X * b, a.Y * b);
		}

		public static FVector operator *(FVector a, FInt b) {
			return new FVector(a.X * b, a.Y * b);
		}

		public static FVector operator /(FVector a, int b) {
			return new FVector(a.X / b, a.Y / b);
		}

		public static FVector operator /(FVector a, FInt b) {
			return new FVector(a.X / b, a.Y / b);
		}

		public static bool operator ==(FVector a, FVector b) {
			return a.X == b.X && a.Y == b.Y;
		}

		public static bool operator !=(FVector a, FVector b) {
			return !(a == b);
		}

		public bool Equals(FVector other) {
			return this == other;
		}

		public override bool Equals(object obj) {
			return obj is FVector && this == (FVector)obj;
		}

		public override int GetHashCode() {
			return unchecked(X.RawValue * 397 ^ Y.RawValue);
		}

		public override string ToString() {
			return "(" + X + ", " + Y + ")";
		}
	}
}
