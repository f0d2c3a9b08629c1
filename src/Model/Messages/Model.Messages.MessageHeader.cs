using Common.Nexus;

namespace Model.Messages
{
	/// <summary>
	/// Type is the integer value of the model's MessageType.
	/// </summary>
	public struct MessageHeader
	{
		public int Type;
		public ObjectId From;
		public string Text;

		public override string ToString()
		{
			return string.Format("{{Type: {0}, From: {1}, Text: {2}}}", Type, From, Text);
		}
	}
}
