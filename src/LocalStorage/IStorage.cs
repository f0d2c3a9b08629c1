/*
 * Local storage for byte blobs by entry name, and for numbered lists of id-keyed records.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace LocalStorage
{
	public interface IStorage
	{
		void Store(string entry, byte[] data, int offset, int count);
		byte[] Load(string entry);
		void ListAdd(int list, long id, byte[] data, int offset, int count);
		void ListDelete(int list, long id);
		IEnumerable<ListItem> ListLoad(int list);
	}
}
