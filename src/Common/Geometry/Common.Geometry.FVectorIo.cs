namespace Common.Geometry {
	using Common.Nexus;

	/// <summary>
	/// X then Y, each as an FInt.
	/// </summary>
	public static class FVectorIo {
		public static FVector ReadFVector(this ByteReader reader) {
			var x = reader.ReadFInt();
			return new FVector(x, reader.ReadFInt());
		}

		public static void WriteFVector(this ByteWriter writer, FVector value) {
			writer.WriteFInt(value.X);
			writer.WriteFInt(value.Y);
		}

		/// <summary>
		/// The position of a city object, written like any FVector.
		/// </summary>
		public static FVector ReadPosition(this ByteReader reader) {
			return ReadFVector(reader);
		}

		public static void WritePosition(this ByteWriter writer, FVector value) {
			WriteFVector(writer, value);
		}
	}
}
