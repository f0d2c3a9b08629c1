namespace Common.Nexus {
	using System;

	/// <summary>
	/// A binary min-heap of item numbers (0 to capacity - 1) ordered by an int key. It remembers
	/// where each item sits, so a queued item's key can be lowered in place (ShiftUp).
	/// </summary>
	public class LookBackHeap {
		private int[] _items;
		private int[] _keys;
		private int[] _slots;
		private int _count;

		public LookBackHeap(int capacity) {
			Reset(capacity);
		}

		public int Count {
			get { return _count; }
		}

		/// <summary>
		/// Empties the heap and makes room for items below capacity.
		/// </summary>
		public void Reset(int capacity) {
			if (_items == null || _items.Length < capacity) {
				_items = new int[capacity];
				_keys = new int[capacity];
				_slots = new int[capacity];
			}
			for (var i = 0; i < _slots.Length; i++)
				_slots[i] = -1;
			_count = 0;
		}

		public void Push(int item, int key) {
			if (_slots[item] >= 0)
				throw new InvalidOperationException("Item " + item + " is already queued");
			var slot = _count++;
			_items[slot] = item;
			_keys[slot] = key;
			_slots[item] = slot;
			Up(slot);
		}

		/// <summary>
		/// Removes and returns the item with the smallest key.
		/// </summary>
		public int PopMin() {
			if (_count == 0)
				throw new InvalidOperationException("Heap is empty");
			var item = _items[0];
			_slots[item] = -1;
			_count--;
			if (_count > 0) {
				Place(0, _items[_count], _keys[_count]);
				Down(0);
			}
			return item;
		}

		/// <summary>
		/// Lowers the key of a queued item.
		/// </summary>
		public void ShiftUp(int item, int key) {
			var slot = _slots[item];
			if (slot < 0)
				throw new InvalidOperationException("Item " + item + " is not queued");
			_keys[slot] = key;
			Up(slot);
		}

		private void Up(int slot) {
			var item = _items[slot];
			var key = _keys[slot];
			while (slot > 0) {
				var parent = (slot - 1) / 2;
				if (_keys[parent] <= key)
					break;
				Place(slot, _items[parent], _keys[parent]);
				slot = parent;
			}
			Place(slot, item, key);
		}

		private void Down(int slot) {
			var item = _items[slot];
			var key = _keys[slot];
			for (;;) {
				var child = slot * 2 + 1;
				if (child >= _count)
					break;
				if (child + 1 < _count && _keys[child + 1] < _keys[child])
					child++;
				if (_keys[child] >= key)
					break;
				Place(slot, _items[child], _keys[child]);
				slot = child;
			}
			Place(slot, item, key);
		}

		private void Place(int slot, int item, int key) {
			_items[slot] = item;
			_keys[slot] = key;
			_slots[item] = slot;
		}
	}
}
