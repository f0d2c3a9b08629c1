namespace Common.Geometry {
	using System;

	/// <summary>
	/// A width and height in FInt units.
	/// </summary>
	public struct FSize : IEquatable<FSize>, IComparable<FSize> {
		public FInt Width;
		public FInt Height;

		public FSize(int width, int height) {
			Width = new FInt(width);
			Height = new FInt(height);
		}

		/// <summary>
		/// With raw set, width and height are raw values.
		/// </summary>
		public FSize(int width, int height, bool raw) {
			Width = raw ? FInt.FromRaw(width) : new FInt(width);
			Height = raw ? FInt.FromRaw(height) : new FInt(height);
		}

		public FSize(FInt width, FInt height) {
			Width = width;
			Height = height;
		}

		public int WidthInt {
			get { return Width.IntValue; }
		}

		public int HeightInt {
			get { return Height.IntValue; }
		}

		/// <summary>
		/// A quarter turn either way swaps width and height.
		/// </summary>
		public FSize Rotate(Rotation rotation) {
			return rotation == Rotation.R90 || rotation == Rotation.R270 ? new FSize(Height, Width) : this;
		}

		/// <summary>
		/// Adds delta to both the width and the height, so Expand(-4) takes 4 off each.
		/// </summary>
		public FSize Expand(int delta) {
			return new FSize(Width + delta, Height + delta);
		}

		/// <summary>
		/// Whether the point lies in the box from (0, 0) to this size, far edges excluded.
		/// </summary>
		public bool Contains(FVector v) {
			return v.X >= 0 && v.Y >= 0 && v.X < Width && v.Y < Height;
		}

		/// <summary>
		/// The size in whole cells, rounded down.
		/// </summary>
		public Size ToSize() {
			return new Size(WidthInt, HeightInt);
		}

		public FInt Max() {
			return FInt.Max(Width, Height);
		}

		public FInt Min() {
			return Width <= Height ? Width : Height;
		}

		/// <summary>
		/// Orders by width, then by height.
		/// </summary>
		public int CompareTo(FSize other) {
			var c = Width.CompareTo(other.Width);
			return c != 0 ? c : Height.CompareTo(other.Height);
		}

		public static FSize operator /(FSize a, int b) {
			return new FSize(a.Width / b, a.Height / b);
		}

		public static bool operator ==(FSize a, FSize b) {
			return a.Width == b.Width && a.Height == b.Height;
		}

		public static bool operator !=(FSize a, FSize b) {
			return !(a == b);
		}

		public bool Equals(FSize other) {
			return this == other;
		}

		public override bool Equals(object obj) {
			return obj is FSize && this == (FSize)obj;
		}

		public override int GetHashCode() {
			return unchecked(Width.RawValue * 397 ^ Height.RawValue);
		}

		public override string ToString() {
			return Width + "x" + Height;
		}
	}
}
