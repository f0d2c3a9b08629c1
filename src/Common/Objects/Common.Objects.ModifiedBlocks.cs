namespace Common.Objects {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using Common.Nexus;

	/// <summary>
	/// Tracks the changed blocks of one object. Enumerating takes them: it gives each changed
	/// block that the serialization knows with its bytes as WriteBlock writes them (empty when
	/// the block has nothing to write) and leaves the set empty.
	/// </summary>
	public class ModifiedBlocks<T> : ModifiedBlocksBase, IEnumerable<KeyValuePair<int, ByteView>> {
		private readonly T _owner;

		public ModifiedBlocks(T owner, IBlockSerialization<T> serialization) {
			_owner = owner;
			Serialization = serialization;
		}

		public IBlockSerialization<T> Serialization {
			get;
			private set;
		}

		protected override int[] KnownBlocks {
			get { return Serialization.Blocks; }
		}

		public IEnumerator<KeyValuePair<int, ByteView>> GetEnumerator() {
			var known = Serialization.Blocks;
			var result = new List<KeyValuePair<int, ByteView>>();
			foreach (var block in Take()) {
				if (Array.IndexOf(known, block) < 0)
					continue;
				var writer = new ByteWriter(256, int.MaxValue);
				// WriteBlock writes nothing when it returns false, which leaves the view empty.
				Serialization.WriteBlock(_owner, block, writer);
				result.Add(new KeyValuePair<int, ByteView>(block, new ByteView(writer.Data, 0, writer.Position)));
			}
			return result.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
	}
}
