namespace Common.Geometry {
	using Common.Nexus;

	/// <summary>
	/// An FInt goes on the wire as its raw value, a 7-bit encoded int.
	/// </summary>
	public static class FIntIo {
		public static FInt ReadFInt(this ByteReader reader) {
			return FInt.FromRaw(reader.Read7BitEncodedInt());
		}

		public static void WriteFInt(this ByteWriter writer, FInt value) {
			writer.Write7BitEncodedInt(value.RawValue);
		}

		/// <summary>
		/// A coordinate or length of the city config, written like any FInt.
		/// </summary>
		public static FInt ReadCoordinate(this ByteReader reader) {
			return ReadFInt(reader);
		}

		public static void WriteCoordinate(this ByteWriter writer, FInt value) {
			WriteFInt(writer, value);
		}
	}
}
