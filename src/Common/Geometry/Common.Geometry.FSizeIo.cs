namespace Common.Geometry {
	using Common.Nexus;

	/// <summary>
	/// Width then Height, each as an FInt.
	/// </summary>
	public static class FSizeIo {
		public static FSize ReadFSize(this ByteReader reader) {
			var width = reader.ReadFInt();
			return new FSize(width, reader.ReadFInt());
		}

		public static void WriteFSize(this ByteWriter writer, FSize value) {
			writer.WriteFInt(value.Width);
			writer.WriteFInt(value.Height);
		}
	}
}
