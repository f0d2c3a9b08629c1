using Common.Nexus;

namespace Model.Messages
{
	/// <summary>
	/// Layout: Id as a 7-bit long, Time, the header (see MessageHeaderUtils), the body with its
	/// length, then the optional hash as a flag and a UInt32.
	/// </summary>
	public static class StoredMessageIo
	{
		public static void WriteStoredMessage(this ByteWriter writer, StoredMessage message)
		{
			writer.Write7BitEncodedLong(message.Id);
			writer.WriteDateTime(message.Time);
			MessageHeaderUtils.WriteMessageHeader(writer, message.Type, message.From, message.Text);
			writer.WriteBytesWithLen(message.Body);
			writer.WriteNullable(message.Hash, (w, v) => w.WriteUInt32(v));
		}

		public static StoredMessage ReadStoredMessage(this ByteReader reader)
		{
			var message = new StoredMessage();
			message.Id = reader.Read7BitEncodedLong();
			message.Time = reader.ReadDateTime();
			message.Type = reader.Read7BitEncodedInt();
			message.From = reader.ReadObjectId();
			message.Text = reader.ReadString();
			message.Body = reader.ReadBytesWithLen();
			message.Hash = reader.ReadBool() ? reader.ReadUInt32() : (uint?) null;
			return message;
		}
	}
}
