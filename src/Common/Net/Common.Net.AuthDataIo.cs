namespace Common.Net {
	using Common.Nexus;

	/// <summary>
	/// AuthData on the wire: the id, the type as a 7-bit int, then the data with its length.
	/// </summary>
	public static class AuthDataIo {
		public static void WriteAuthData(ByteWriter writer, AuthData value) {
			writer.WriteObjectId(value.Id);
			writer.Write7BitEncodedInt((int) value.Type);
			writer.WriteBytesWithLen(value.Data);
		}

		public static AuthData ReadAuthData(ByteReader reader) {
			return new AuthData {
				Id = reader.ReadObjectId(),
				Type = (UserCredentialsType) reader.Read7BitEncodedInt(),
				Data = reader.ReadBytesWithLen()
			};
		}
	}
}
