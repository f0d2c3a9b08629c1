namespace Common.Net {
	using System;

	/// <summary>
	/// Where and until when push notifications reach this user; BelriNex UserIo writes it in field
	/// order.
	/// </summary>
	public struct NotificationData {
		public UserCredentialsType Type;
		public string Device;
		public DateTime Expires;
		public byte[] Token;
		public string Lang;
	}
}
