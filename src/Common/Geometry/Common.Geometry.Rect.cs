namespace Common.Geometry {
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// A box of whole cells, half-open: it holds the cells from X1 to X2 - 1 and from Y1 to Y2 - 1.
	/// </summary>
	public struct Rect {
		public int X1;
		public int Y1;
		public int X2;
		public int Y2;

		public Rect(int x1, int y1, int x2, int y2) {
			X1 = x1;
			Y1 = y1;
			X2 = x2;
			Y2 = y2;
		}

		public static Rect FromCorners(int x1, int y1, int x2, int y2) {
			return new Rect(x1, y1, x2, y2);
		}

		public static Rect FromOffsetAndSize(Vector offset, Size size) {
			return new Rect(offset.X, offset.Y, offset.X + size.Width, offset.Y + size.Height);
		}

		/// <summary>
		/// For an odd size the centre cell gets the extra half: centre 5, width 3 holds cells 4 to 6.
		/// </summary>
		public static Rect FromCenterAndSize(Vector center, Size size) {
			var x1 = center.X - size.Width / 2;
			var y1 = center.Y - size.Height / 2;
			return new Rect(x1, y1, x1 + size.Width, y1 + size.Height);
		}

		public Size Size {
			get { return new Size(X2 - X1, Y2 - Y1); }
		}

		public bool Contains(int x, int y) {
			return x >= X1 && y >= Y1 && x < X2 && y < Y2;
		}

		public Rect Expand(int delta) {
			return new Rect(X1 - delta, Y1 - delta, X2 + delta, Y2 + delta);
		}

		/// <summary>
		/// The overlap of both boxes; with none, an empty box at the clamped corner.
		/// </summary>
		public Rect Intersection(Rect other) {
			var x1 = Math.Max(X1, other.X1);
			var y1 = Math.Max(Y1, other.Y1);
			return new Rect(x1, y1, Math.Max(x1, Math.Min(X2, other.X2)), Math.Max(y1, Math.Min(Y2, other.Y2)));
		}

		/// <summary>
		/// Each cell as x + y * stride, row by row.
		/// </summary>
		public IEnumerable<int> IterateInner(int stride) {
			for (var y = Y1; y < Y2; ++y)
				for (var x = X1; x < X2; ++x)
					yield return x + y * stride;
		}

		/// <summary>
		/// How many cells the point lies outside the box along the farther axis; 0 inside.
		/// </summary>
		public int DistanceMaxAxis(Vector p) {
			var dx = Math.Max(Math.Max(X1 - p.X, p.X - (X2 - 1)), 0);
			var dy = Math.Max(Math.Max(Y1 - p.Y, p.Y - (Y2 - 1)), 0);
			return Math.Max(dx, dy);
		}

		public override string ToString() {
			return "[" + X1 + ", " + Y1 + " - " + X2 + ", " + Y2 + "]";
		}
	}
}
