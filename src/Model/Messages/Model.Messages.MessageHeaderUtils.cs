using Common.Nexus;

namespace Model.Messages
{
	/// <summary>
	/// A header on the wire: the type as a 7-bit int, the sender, then the text.
	/// </summary>
	public static class MessageHeaderUtils
	{
		public static void WriteMessageHeader(ByteWriter writer, int type, ObjectId from, string text)
		{
			writer.Write7BitEncodedInt(type);
			writer.WriteObjectId(from);
			writer.WriteString(text);
		}
	}
}
