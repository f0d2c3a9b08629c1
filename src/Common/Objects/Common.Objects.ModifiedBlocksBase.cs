namespace Common.Objects {
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// The set of blocks changed since they were last taken. Every Set raises Changed.
	/// </summary>
	public abstract class ModifiedBlocksBase : IModifiedBlocks {
		private readonly SortedSet<int> _modified = new SortedSet<int>();

		public event Action Changed;

		public void Set(int block) {
			_modified.Add(block);
			OnChanged();
		}

		/// <summary>
		/// Sets every known block to state: true marks them all changed and raises Changed, false
		/// clears the set.
		/// </summary>
		public void Reset(bool state) {
			_modified.Clear();
			if (state) {
				foreach (var block in KnownBlocks)
					_modified.Add(block);
				OnChanged();
			}
		}

		protected abstract int[] KnownBlocks {
			get;
		}

		/// <summary>
		/// The changed blocks in ascending order; the set is empty afterwards.
		/// </summary>
		protected int[] Take() {
			var result = new int[_modified.Count];
			_modified.CopyTo(result);
			_modified.Clear();
			return result;
		}

		private void OnChanged() {
			var changed = Changed;
			if (changed != null)
				changed();
		}
	}
}
