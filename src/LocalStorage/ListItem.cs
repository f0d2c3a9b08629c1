namespace LocalStorage
{
	/// <summary>
	/// One record of a storage list, as IStorage.ListLoad returns it.
	/// </summary>
	public struct ListItem
	{
		public readonly long Id;
		public readonly byte[] Data;

		public ListItem(long id, byte[] data)
		{
			Id = id;
			Data = data;
		}
	}
}
