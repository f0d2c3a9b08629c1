namespace Common.Geometry {
	using Common.Nexus;

	/// <summary>
	/// X then Y, each a 7-bit encoded int.
	/// </summary>
	public static class VectorIo {
		public static Vector ReadVector(this ByteReader reader) {
			var x = reader.Read7BitEncodedInt();
			return new Vector(x, reader.Read7BitEncodedInt());
		}

		public static void WriteVector(this ByteWriter writer, Vector value) {
			writer.Write7BitEncodedInt(value.X);
			writer.Write7BitEncodedInt(value.Y);
		}

		/// <summary>
		/// Same bytes as WriteVector.
		/// </summary>
		public static void Write(this ByteWriter writer, Vector value) {
			WriteVector(writer, value);
		}
	}
}
