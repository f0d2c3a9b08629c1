namespace Common.Net {
	using System.Text;
	using Common.Nexus;

	/// <summary>
	/// Credentials sent at sign-in: the user id they belong to (None when not known yet), their
	/// type and type-specific bytes.
	/// </summary>
	public struct AuthData {
		public ObjectId Id;
		public UserCredentialsType Type;
		public byte[] Data;

		/// <summary>
		/// Admin sign-in acting as victim; Data holds the login and password strings.
		/// </summary>
		public static AuthData CreateAdmin(string login, string password, ObjectId victim) {
			return new AuthData {Id = victim, Type = UserCredentialsType.Admin, Data = Strings(login, password)};
		}

		public static AuthData CreateVk(string login, string token) {
			return CreateSocial(UserCredentialsType.Vk, login, token);
		}

		/// <summary>
		/// Social network sign-in; Data holds the social id and the network's auth key.
		/// </summary>
		public static AuthData CreateSocial(UserCredentialsType type, string socialId, string key) {
			return new AuthData {Id = ObjectId.None, Type = type, Data = Strings(socialId, key)};
		}

		private static byte[] Strings(string first, string second) {
			var writer = new ByteWriter(64, 1 << 16);
			writer.WriteString(first);
			writer.WriteString(second);
			return ByteViewInterfaceUtils.MakeData(writer, 0, writer.Position);
		}

		public override string ToString() {
			return string.Format("{{Id: {0}, Type: {1}, Data: {2} bytes}}", Id, Type, Data != null ? Data.Length : 0);
		}
	}
}
