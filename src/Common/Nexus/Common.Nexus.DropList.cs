namespace Common.Nexus {
	using System;
	using System.Collections;
	using System.Collections.Generic;

	/// <summary>
	/// A list that stays empty: whatever is added is dropped. It stands in for fields that are
	/// still read from old data but no longer kept.
	/// </summary>
	public sealed class DropList<T> : IList<T> {
		public static readonly DropList<T> Instance = new DropList<T>();

		private DropList() {
		}

		public int Count {
			get { return 0; }
		}

		public bool IsReadOnly {
			get { return false; }
		}

		public T this[int index] {
			get { throw new ArgumentOutOfRangeException("index"); }
			set { throw new ArgumentOutOfRangeException("index"); }
		}

		public void Add(T item) {
		}

		public void Insert(int index, T item) {
		}

		public void Clear() {
		}

		public bool Contains(T item) {
			return false;
		}

		public int IndexOf(T item) {
			return -1;
		}

		public bool Remove(T item) {
			return false;
		}

		public void RemoveAt(int index) {
			throw new ArgumentOutOfRangeException("index");
		}

		public void CopyTo(T[] array, int arrayIndex) {
		}

		public IEnumerator<T> GetEnumerator() {
			yield break;
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
	}
}
