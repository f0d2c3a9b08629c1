/*
 * Keeps a bounded in-memory list of command strings, each prefixed with the UTC time it was added.
 * Once the limit is reached, the oldest entry is dropped for each new one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Common.Nexus;

namespace BelriNex.Client.Net {
    class CommandsLog : IEnumerable, ICollection<string> {
        readonly int _limit;
        readonly ILogger _log;
        readonly bool _debug;
        readonly Deque<string> _impl = new Deque<string>();

        public CommandsLog(int limit, LogMaker.Factory logFactory, bool debug = false) {
            _log = LogMaker.GetClassLogger(logFactory, typeof(CommandsLog));
            _debug = debug;
            _limit = limit;
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return _impl.GetEnumerator();
        }

        public IEnumerator<string> GetEnumerator() {
            return _impl.GetEnumerator();
        }

        /// <summary>
        /// With limit 3 and three entries, the front entry is removed before appending, so the
        /// count stays 3. Because the stored text has a time prefix, Contains and Remove only match
        /// the full formatted string, not the item passed here.
        /// </summary>
        public void Add(string item) {
            if (_impl.Count >= _limit) {
                _impl.RemoveFromFront();
            }
            _impl.AddToBack(string.Format("{0}) {1}", Utils.ToDebugString(DateTime.UtcNow), item));
        }

        public void Clear() {
            _impl.Clear();
        }

        public bool Contains(string item) {
            return _impl.Contains(item);
        }

        public void CopyTo(string[] array, int arrayIndex) {
            _impl.CopyTo(array, arrayIndex);
        }

        public bool Remove(string item) {
            return _impl.Remove(item);
        }

        public int Count {
            get { return _impl.Count; }
        }

        public bool IsReadOnly {
            get { return false; }
        }
    }
}
