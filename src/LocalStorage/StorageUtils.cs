using Common.Nexus;

namespace LocalStorage
{
	public static class StorageUtils
	{
		/// <summary>
		/// Stores the bytes a view shows, such as what a ByteWriter holds.
		/// </summary>
		public static void ListAdd(this IStorage storage, int list, long id, IByteView data)
		{
			storage.ListAdd(list, id, data.Data, data.Offset, data.Count);
		}
	}
}
