/*
 * Each operation checks _folder to choose between files under the opened folder and the in-memory
 * dictionaries, so Open switches to files and Reset drops back to memory. The two modes share no
 * data: what was written to files is not seen after Reset, and what was kept in memory is not
 * written out by Open. Bytes handed to Store and ListAdd are copied before they are kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LocalStorage;

namespace Unity.Net
{
    /// <summary>
    /// Local storage in a folder: each entry is a file named after it in "entries", each list a
    /// folder "lists/{n}" with one file per item id. After Reset, or before Open, it keeps everything in
    /// memory instead.
    /// </summary>
    internal sealed class FileStorage : IStorage
    {
        /// <summary>
        /// Null means memory mode; only Open sets it, and only after its folder exists.
        /// </summary>
        private string _folder;
        private readonly Dictionary<string, byte[]> _entries = new Dictionary<string, byte[]>();
        /// <summary>
        /// Maps a list number to its items by id; SortedDictionary keeps the memory-mode ListLoad
        /// in id order without sorting.
        /// </summary>
        private readonly Dictionary<int, SortedDictionary<long, byte[]>> _lists = new Dictionary<int, SortedDictionary<long, byte[]>>();

        public void Open(string folder)
        {
            Directory.CreateDirectory(Path.Combine(folder, "entries"));
            // Assigned only after CreateDirectory succeeds, so if creating the folder throws, the
            // storage stays in memory mode.
            _folder = folder;
        }

        public void Reset()
        {
            _folder = null;
        }

        public void Store(string entry, byte[] data, int offset, int count)
        {
            // Copied first so the caller may reuse data after the call; in memory mode this copy
            // is what gets kept.
            var bytes = Copy(data, offset, count);
            if (_folder == null)
                _entries[entry] = bytes;
            else
                File.WriteAllBytes(EntryPath(entry), bytes);
        }

        public byte[] Load(string entry)
        {
            if (_folder == null)
            {
                byte[] data;
                return _entries.TryGetValue(entry, out data) ? data : null;
            }
            var path = EntryPath(entry);
            // A missing entry file reads as null, the same as an absent key in memory mode.
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        public void ListAdd(int list, long id, byte[] data, int offset, int count)
        {
            var bytes = Copy(data, offset, count);
            if (_folder == null)
            {
                SortedDictionary<long, byte[]> items;
                if (!_lists.TryGetValue(list, out items))
                    _lists[list] = items = new SortedDictionary<long, byte[]>();
                // An existing id is overwritten, so adding the same id twice keeps only the last
                // data.
                items[id] = bytes;
                return;
            }
            var folder = ListPath(list);
            // A list's folder is made on its first add; a list never written has no folder, which
            // ListLoad reads as empty.
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, id.ToString()), bytes);
        }

        public void ListDelete(int list, long id)
        {
            if (_folder == null)
            {
                SortedDictionary<long, byte[]> items;
                if (_lists.TryGetValue(list, out items))
                    items.Remove(id);
                return;
            }
            File.Delete(Path.Combine(ListPath(list), id.ToString()));
        }

        /// <summary>
        /// The items in id order; empty for a list never written.
        /// </summary>
        public IEnumerable<ListItem> ListLoad(int list)
        {
            if (_folder == null)
            {
                SortedDictionary<long, byte[]> items;
                if (!_lists.TryGetValue(list, out items))
                    return Enumerable.Empty<ListItem>();
                // ToList takes a snapshot, so later adds or deletes do not change what the caller
                // enumerates.
                return items.Select(pair => new ListItem(pair.Key, pair.Value)).ToList();
            }
            var folder = ListPath(list);
            if (!Directory.Exists(folder))
                return Enumerable.Empty<ListItem>();
            var result = new List<ListItem>();
            foreach (var path in Directory.GetFiles(folder))
            {
                long id;
                // Files whose names do not parse as a number are skipped.
                if (long.TryParse(Path.GetFileName(path), out id))
                    result.Add(new ListItem(id, File.ReadAllBytes(path)));
            }
            // Directory.GetFiles gives no set order, and comparing names as text would put "10"
            // before "9"; sorting by the parsed id puts 9 first.
            result.Sort((x, y) => x.Id.CompareTo(y.Id));
            return result;
        }

        private string EntryPath(string entry)
        {
            // EscapeDataString keeps any entry name to one file name, e.g. "a/b" becomes "a%2Fb".
            return Path.Combine(Path.Combine(_folder, "entries"), Uri.EscapeDataString(entry));
        }

        private string ListPath(int list)
        {
            return Path.Combine(Path.Combine(_folder, "lists"), list.ToString());
        }

        private static byte[] Copy(byte[] data, int offset, int count)
        {
            var bytes = new byte[count];
            // Takes count bytes starting at offset; with offset 2 and count 3 the result holds
            // data[2], data[3] and data[4].
            Buffer.BlockCopy(data, offset, bytes, 0, count);
            return bytes;
        }
    }
}
