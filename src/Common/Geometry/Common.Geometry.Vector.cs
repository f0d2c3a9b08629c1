namespace Common.Geometry {
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// A whole cell of a grid.
	/// </summary>
	public struct Vector : IEquatable<Vector> {
		/// <summary>
		/// The 8 neighbour offsets: the four sides first, then the four diagonals.
		/// </summary>
		public static readonly int[] OffsetX = {-1, 0, 1, 0, -1, -1, 1, 1};
		public static readonly int[] OffsetY = {0, -1, 0, 1, -1, 1, 1, -1};

		public int X;
		public int Y;

		public Vector(int x, int y) {
			X = x;
			Y = y;
		}

		public int SMagnitude {
			get { return X * X + Y * Y; }
		}

		/// <summary>
		/// True for the four cells sharing a side with this one.
		/// </summary>
		public bool IsNeighbor(Vector v) {
			return Math.Abs(v.X - X) + Math.Abs(v.Y - Y) == 1;
		}

		/// <summary>
		/// Steps along the sides between the cells: |dx| + |dy|.
		/// </summary>
		public int DistanceTo(Vector v) {
			return Math.Abs(v.X - X) + Math.Abs(v.Y - Y);
		}

		/// <summary>
		/// Every cell of the width by height grid once, ring by ring outward from (x, y): first
		/// (x, y), then the 8 cells around it, then the next ring. Cells off the grid are left out.
		/// </summary>
		public static IEnumerable<Vector> IterateSpiral(int x, int y, int width, int height) {
			var maxRing = Math.Max(Math.Max(x, width - 1 - x), Math.Max(y, height - 1 - y));
			for (var ring = 0; ring <= maxRing; ++ring) {
				if (ring == 0) {
					if (x >= 0 && y >= 0 && x < width && y < height)
						yield return new Vector(x, y);
					continue;
				}
				// Walks the ring's square edge counter-clockwise from its bottom left corner.
				var cx = x - ring;
				var cy = y - ring;
				var side = ring * 2;
				for (var d = 0; d < 4; ++d) {
					for (var i = 0; i < side; ++i) {
						if (cx >= 0 && cy >= 0 && cx < width && cy < height)
							yield return new Vector(cx, cy);
						switch (d) {
							case 0: ++cx; break;
							case 1: ++cy; break;
							case 2: --cx; break;
							default: --cy; break;
						}
					}
				}
			}
		}

		public static Vector operator +(Vector a, Vector b) {
			return new Vector(a.X + b.X, a.Y + b.Y);
		}

		public static Vector operator -(Vector a, Vector b) {
			return new Vector(a.X - b.X, a.Y - b.Y);
		}

		public static bool operator ==(Vector a, Vector b) {
			return a.X == b.X && a.Y == b.Y;
		}

		public static bool operator !=(Vector a, Vector b) {
			return !(a == b);
		}

		public bool Equals(Vector other) {
			return this == other;
		}

		public override bool Equals(object obj) {
			return obj is Vector && this == (Vector)obj;
		}

		public override int GetHashCode() {
			return unchecked(X * 397 ^ Y);
		}

		public override string ToString() {
			return "(" + X + ", " + Y + ")";
		}
	}
}
