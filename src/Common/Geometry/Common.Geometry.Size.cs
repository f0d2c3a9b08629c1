namespace Common.Geometry {
	/// <summary>
	/// A size in whole cells.
	/// </summary>
	public struct Size {
		public int Width;
		public int Height;

		public Size(int width, int height) {
			Width = width;
			Height = height;
		}

		public override string ToString() {
			return Width + "x" + Height;
		}
	}
}
