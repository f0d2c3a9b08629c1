namespace Common.Nexus {
	using System.Collections;
	using System.Collections.Generic;

	/// <summary>
	/// A set that keeps its items in the order they were added and can be indexed in that order.
	/// </summary>
	public class ListSet<T> : IEnumerable<T> {
		private readonly List<T> _list = new List<T>();
		private readonly HashSet<T> _set = new HashSet<T>();

		public int Count {
			get { return _list.Count; }
		}

		public T this[int index] {
			get { return _list[index]; }
		}

		/// <summary>
		/// An item already present stays where it is.
		/// </summary>
		public void Add(T item) {
			if (_set.Add(item))
				_list.Add(item);
		}

		public void Remove(T item) {
			if (_set.Remove(item))
				_list.Remove(item);
		}

		public bool Contains(T item) {
			return _set.Contains(item);
		}

		public void Clear() {
			_list.Clear();
			_set.Clear();
		}

		public IEnumerator<T> GetEnumerator() {
			return _list.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
	}
}
