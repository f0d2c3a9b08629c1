namespace Common.Nexus {
	/// <summary>
	/// A ByteView on the wire: a 7-bit byte count, then the bytes.
	/// </summary>
	public static class ByteViewUtils {
		public static void WriteByteView(ByteWriter writer, ByteView view) {
			writer.Write7BitEncodedInt(view.Count);
			writer.WriteBytes(view);
		}

		/// <summary>
		/// The bytes are copied, so the view stays valid when the reader's buffer is reused.
		/// </summary>
		public static ByteView ReadByteView(ByteReader reader) {
			return new ByteView(reader.ReadBytesWithLen());
		}
	}
}
