using System;
using Common.Nexus;

namespace Model.Messages
{
	/// <summary>
	/// A message as the server sends and the client stores it: the header fields and the body
	/// still encoded, to be decoded by type.
	/// </summary>
	public class StoredMessage
	{
		public long Id;
		public DateTime Time;
		public int Type;
		public ObjectId From;
		public string Text;
		public byte[] Body;
		public uint? Hash;

		public override string ToString()
		{
			return string.Format("{{Id: {0}, Time: {1}, Type: {2}, From: {3}, Text: {4}, Body: {5} bytes, Hash: {6}}}",
				Id, Time, Type, From, Text, Body != null ? Body.Length : 0, Hash);
		}
	}
}
