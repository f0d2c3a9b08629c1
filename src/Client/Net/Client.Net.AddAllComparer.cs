namespace Client.Net {
	using System.Collections.Generic;
	using Common.Nexus;
	using Model.Messages;

	/// <summary>
	/// Orders stored messages by Time, then by Id, the order Messages keeps its list in.
	/// </summary>
	internal sealed class AddAllComparer : IComparer<KeyValuePair<StoredMessage, ByteView>> {
		public static readonly AddAllComparer Instance = new AddAllComparer();

		public int Compare(KeyValuePair<StoredMessage, ByteView> x, KeyValuePair<StoredMessage, ByteView> y) {
			int result = x.Key.Time.CompareTo(y.Key.Time);
			if (result != 0)
				return result;
			return x.Key.Id.CompareTo(y.Key.Id);
		}
	}
}
