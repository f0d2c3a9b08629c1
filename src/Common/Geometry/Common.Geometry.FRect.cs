namespace Common.Geometry {
	using System;

	/// <summary>
	/// A box from (X1, Y1) to (X2, Y2). Contains is half-open: X2 and Y2 are outside.
	/// </summary>
	public struct FRect {
		public FInt X1;
		public FInt Y1;
		public FInt X2;
		public FInt Y2;

		public static FRect FromCorners(FInt x1, FInt y1, FInt x2, FInt y2) {
			return new FRect {X1 = x1, Y1 = y1, X2 = x2, Y2 = y2};
		}

		public static FRect FromOffsetAndSize(FVector offset, FSize size) {
			return FromCorners(offset.X, offset.Y, offset.X + size.Width, offset.Y + size.Height);
		}

		public static FRect FromCenterAndSize(FVector center, FSize size) {
			var x1 = center.X - size.Width / 2;
			var y1 = center.Y - size.Height / 2;
			return FromCorners(x1, y1, x1 + size.Width, y1 + size.Height);
		}

		public FVector Center {
			get { return new FVector((X1 + X2) / 2, (Y1 + Y2) / 2); }
		}

		public FSize Size {
			get { return new FSize(X2 - X1, Y2 - Y1); }
		}

		public FVector LeftBottomCorner {
			get { return new FVector(X1, Y1); }
		}

		/// <summary>
		/// The cells the box touches: corners rounded outward.
		/// </summary>
		public Rect ToRect {
			get { return new Rect(X1.IntValue, Y1.IntValue, X2.Ceil(), Y2.Ceil()); }
		}

		public bool Contains(FVector v) {
			return v.X >= X1 && v.Y >= Y1 && v.X < X2 && v.Y < Y2;
		}

		/// <summary>
		/// True when the boxes share interior; touching edges do not count.
		/// </summary>
		public bool Intersects(FRect other) {
			return X1 < other.X2 && other.X1 < X2 && Y1 < other.Y2 && other.Y1 < Y2;
		}

		/// <summary>
		/// True when the segment from a to b passes through the inside of the box; a segment that
		/// only runs along an edge or touches a corner does not.
		/// </summary>
		public bool InteriorIntersects(FVector a, FVector b) {
			double tMin = 0, tMax = 1;
			return ClipOpen(a.X.RawValue, b.X.RawValue - a.X.RawValue, X1.RawValue, X2.RawValue, ref tMin, ref tMax)
				&& ClipOpen(a.Y.RawValue, b.Y.RawValue - a.Y.RawValue, Y1.RawValue, Y2.RawValue, ref tMin, ref tMax)
				&& tMin < tMax;
		}

		private static bool ClipOpen(double p, double d, double lo, double hi, ref double tMin, ref double tMax) {
			if (d == 0)
				return lo < p && p < hi;
			var t1 = (lo - p) / d;
			var t2 = (hi - p) / d;
			if (t1 > t2) {
				var t = t1;
				t1 = t2;
				t2 = t;
			}
			tMin = Math.Max(tMin, t1);
			tMax = Math.Min(tMax, t2);
			return tMin < tMax;
		}

		/// <summary>
		/// The point of the box, edges included, nearest to v.
		/// </summary>
		public FVector NearestPointTo(FVector v) {
			return new FVector(v.X < X1 ? X1 : v.X > X2 ? X2 : v.X, v.Y < Y1 ? Y1 : v.Y > Y2 ? Y2 : v.Y);
		}

		/// <summary>
		/// Moves every side outward by delta; a negative delta shrinks the box.
		/// </summary>
		public FRect Expand(FInt delta) {
			return FromCorners(X1 - delta, Y1 - delta, X2 + delta, Y2 + delta);
		}

		public FRect Add(FVector offset) {
			return FromCorners(X1 + offset.X, Y1 + offset.Y, X2 + offset.X, Y2 + offset.Y);
		}

		/// <summary>
		/// Turns the box about the origin. R90 takes the Y axis to the X axis: (x, y) becomes (y, -x).
		/// </summary>
		public FRect Rotate(Rotation rotation) {
			switch (rotation) {
				case Rotation.R90:
					return FromCorners(Y1, -X2, Y2, -X1);
				case Rotation.R180:
					return FromCorners(-X2, -Y2, -X1, -Y1);
				case Rotation.R270:
					return FromCorners(-Y2, X1, -Y1, X2);
				default:
					return this;
			}
		}

		/// <summary>
		/// Grows this box to take in other as well.
		/// </summary>
		public void Union(FRect other) {
			X1 = X1 < other.X1 ? X1 : other.X1;
			Y1 = Y1 < other.Y1 ? Y1 : other.Y1;
			X2 = X2 > other.X2 ? X2 : other.X2;
			Y2 = Y2 > other.Y2 ? Y2 : other.Y2;
		}

		public override string ToString() {
			return "[" + X1 + ", " + Y1 + " - " + X2 + ", " + Y2 + "]";
		}
	}
}
