namespace Common.Nexus {
	using System;
	using System.Collections;
	using System.Collections.Generic;

	/// <summary>
	/// A ring buffer used as a queue: add at the back, remove from the front; index 0 is the front.
	/// </summary>
	public class Deque<T> : ICollection<T> {
		private T[] _items = new T[4];
		private int _head;
		private int _count;

		public int Count {
			get { return _count; }
		}

		public bool IsReadOnly {
			get { return false; }
		}

		public T this[int index] {
			get {
				Check(index);
				return _items[Slot(index)];
			}
			set {
				Check(index);
				_items[Slot(index)] = value;
			}
		}

		public void AddToBack(T item) {
			if (_count == _items.Length)
				Grow();
			_items[Slot(_count)] = item;
			_count++;
		}

		public T RemoveFromFront() {
			if (_count == 0)
				throw new InvalidOperationException("Deque is empty");
			var item = _items[_head];
			_items[_head] = default(T);
			_head = (_head + 1) % _items.Length;
			_count--;
			return item;
		}

		/// <summary>
		/// The last item added.
		/// </summary>
		public T Back() {
			if (_count == 0)
				throw new InvalidOperationException("Deque is empty");
			return _items[Slot(_count - 1)];
		}

		void ICollection<T>.Add(T item) {
			AddToBack(item);
		}

		public void Clear() {
			Array.Clear(_items, 0, _items.Length);
			_head = 0;
			_count = 0;
		}

		public bool Contains(T item) {
			return IndexOf(item) >= 0;
		}

		public void CopyTo(T[] array, int arrayIndex) {
			for (var i = 0; i < _count; i++)
				array[arrayIndex + i] = _items[Slot(i)];
		}

		/// <summary>
		/// Removes the first equal item; later items move up by one.
		/// </summary>
		public bool Remove(T item) {
			var index = IndexOf(item);
			if (index < 0)
				return false;
			for (var i = index; i < _count - 1; i++)
				_items[Slot(i)] = _items[Slot(i + 1)];
			_items[Slot(_count - 1)] = default(T);
			_count--;
			return true;
		}

		public IEnumerator<T> GetEnumerator() {
			for (var i = 0; i < _count; i++)
				yield return _items[Slot(i)];
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		private int IndexOf(T item) {
			var comparer = EqualityComparer<T>.Default;
			for (var i = 0; i < _count; i++) {
				if (comparer.Equals(_items[Slot(i)], item))
					return i;
			}
			return -1;
		}

		private int Slot(int index) {
			return (_head + index) % _items.Length;
		}

		private void Check(int index) {
			if (index < 0 || index >= _count)
				throw new ArgumentOutOfRangeException("index");
		}

		private void Grow() {
			var items = new T[_items.Length * 2];
			CopyTo(items, 0);
			_items = items;
			_head = 0;
		}
	}
}
