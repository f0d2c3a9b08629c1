using System;

namespace Model.Messages
{
	/// <summary>
	/// A message as shown: header, decoded body and, where the server tracks changes, a hash.
	/// The default value, with Id 0, means no message.
	/// </summary>
	public struct Message
	{
		public long Id;
		public DateTime Time;
		public MessageHeader Header;
		public IMessageBody Body;
		public uint? Hash;

		public override string ToString()
		{
			return string.Format("{{Id: {0}, Time: {1}, Header: {2}, Body: {3}, Hash: {4}}}", Id, Time, Header, Body, Hash);
		}
	}
}
