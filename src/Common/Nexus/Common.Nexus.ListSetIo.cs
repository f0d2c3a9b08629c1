namespace Common.Nexus {
	/// <summary>
	/// A 7-bit count, then the items in order as 7-bit ints.
	/// </summary>
	public static class ListSetIo {
		/// <summary>
		/// Replaces the set's content.
		/// </summary>
		public static void ReadListSet(ByteReader reader, ListSet<int> set) {
			var count = reader.ReadLength();
			set.Clear();
			for (var i = 0; i < count; i++)
				set.Add(reader.Read7BitEncodedInt());
		}

		public static void WriteListSet(ByteWriter writer, ListSet<int> set) {
			writer.Write7BitEncodedInt(set.Count);
			foreach (var item in set)
				writer.Write7BitEncodedInt(item);
		}
	}
}
