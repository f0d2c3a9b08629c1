namespace Common.Objects {
	using System;
	using System.Collections.Generic;
	using System.IO;
	using Common.Nexus;

	/// <summary>
	/// Saves an object as numbered blocks, each with its own writer and reader. A block's bytes
	/// are its format version (7-bit int) followed by what its handlers wrote, so a block stored
	/// by an older version is read with that version. The whole object (WriteAll) is the
	/// signature (Int32) and the version (7-bit int), then for each block that has data: the
	/// block id (UInt8), its length (Int32) and its bytes. A reader skips blocks it does not
	/// know. With onlyLatest set, a block of any version but the current one is refused.
	/// </summary>
	public abstract class BlockSerialization<TValue, TBlock> : IBlockSerialization<TValue> where TBlock : struct {
		private sealed class Handler {
			public Func<TValue, int, ByteWriter, bool> Write;
			public Action<TValue, int, int, ByteReader> Read;
		}

		private readonly ILogger _log;
		private readonly int _signature;
		private readonly int _version;
		private readonly bool _onlyLatest;
		private readonly SortedDictionary<int, Handler> _handlers = new SortedDictionary<int, Handler>();
		private Handler _common;
		private int[] _blocks;

		protected BlockSerialization(LogMaker.Factory logFactory, int signature, int version, bool onlyLatest) {
			_log = LogMaker.GetClassLogger(logFactory, GetType());
			_signature = signature;
			_version = version;
			_onlyLatest = onlyLatest;
		}

		/// <summary>
		/// The ids of every block with a handler, in ascending order.
		/// </summary>
		public int[] Blocks {
			get {
				if (_blocks == null) {
					_blocks = new int[_handlers.Count];
					_handlers.Keys.CopyTo(_blocks, 0);
				}
				return _blocks;
			}
		}

		protected void BlockHandler(TBlock block, Func<TValue, int, ByteWriter, bool> write, Action<TValue, int, int, ByteReader> read) {
			_handlers.Add(Convert.ToInt32(block), new Handler {Write = write, Read = read});
			_blocks = null;
		}

		/// <summary>
		/// One handler pair for every block id from first to last, both included.
		/// </summary>
		protected void BlockHandlers(TBlock first, TBlock last, Func<TValue, int, ByteWriter, bool> write, Action<TValue, int, int, ByteReader> read) {
			for (int i = Convert.ToInt32(first), end = Convert.ToInt32(last); i <= end; ++i)
				_handlers.Add(i, new Handler {Write = write, Read = read});
			_blocks = null;
		}

		/// <summary>
		/// A handler pair run on every block after the block's own handler, writing to and reading
		/// from the same bytes.
		/// </summary>
		protected void CommonHandler(Func<TValue, int, ByteWriter, bool> write, Action<TValue, int, int, ByteReader> read) {
			_common = new Handler {Write = write, Read = read};
		}

		/// <summary>
		/// A block holding one field written with the provider's versioned IO.
		/// </summary>
		protected void VersionedHandler<TField>(TBlock block, IVersionedIoProvider ioProvider, Func<TValue, TField> field, bool mangled) {
			var io = new VersionedIo<TValue, TField>(ioProvider, field, mangled);
			BlockHandler(block, io.Write, io.Read);
		}

		/// <summary>
		/// Writes the block's version and data. Returns false, writing nothing, for a block with no
		/// handler or whose handlers all return false.
		/// </summary>
		public bool WriteBlock(TValue value, int block, ByteWriter writer) {
			var data = WriteBlockData(value, block);
			if (data == null)
				return false;
			writer.WriteBytes(data);
			return true;
		}

		/// <summary>
		/// Reads one block from the rest of reader. An empty reader, as for a block never stored,
		/// and a block with no handler are skipped.
		/// </summary>
		public void ReadBlock(TValue value, int block, ByteReader reader) {
			if (reader.Left <= 0)
				return;
			Handler handler;
			if (!_handlers.TryGetValue(block, out handler)) {
				_log.Debug("Unknown block {0} skipped", block);
				return;
			}
			var version = reader.Read7BitEncodedInt();
			CheckVersion(version, block);
			handler.Read(value, block, version, reader);
			if (_common != null)
				_common.Read(value, block, version, reader);
		}

		/// <summary>
		/// Runs once every block of a load has been read.
		/// </summary>
		public virtual void CompleteRead(TValue value) {
		}

		public void WriteAll(TValue value, ByteWriter writer) {
			writer.WriteUInt32(_signature);
			writer.Write7BitEncodedInt(_version);
			foreach (var block in Blocks) {
				var data = WriteBlockData(value, block);
				if (data == null)
					continue;
				writer.WriteUInt8(block);
				writer.WriteUInt32(data.Position);
				writer.WriteBytes(data);
			}
		}

		/// <summary>
		/// Reads what WriteAll wrote, then calls CompleteRead. Throws InvalidDataException for
		/// another signature, a version this one cannot read, or a block running past the end.
		/// </summary>
		public void ReadAll(TValue value, ByteReader reader) {
			var signature = reader.ReadInt32();
			if (signature != _signature)
				throw new InvalidDataException(string.Format("Signature {0:X8} read where {1:X8} was expected", signature, _signature));
			CheckVersion(reader.Read7BitEncodedInt(), -1);
			while (reader.Left > 0) {
				var block = reader.ReadUInt8();
				var length = reader.ReadInt32();
				if (length < 0 || length > reader.Left)
					throw new InvalidDataException(string.Format("Block {0} of {1} bytes runs past the end", block, length));
				ReadBlock(value, block, new ByteReader(new ByteView(reader.Data, reader.Position, length)));
				reader.Skip(length);
			}
			CompleteRead(value);
		}

		private ByteWriter WriteBlockData(TValue value, int block) {
			Handler handler;
			if (!_handlers.TryGetValue(block, out handler))
				return null;
			var data = new ByteWriter(256, int.MaxValue);
			data.Write7BitEncodedInt(_version);
			var written = handler.Write(value, block, data);
			if (_common != null)
				written |= _common.Write(value, block, data);
			return written ? data : null;
		}

		private void CheckVersion(int version, int block) {
			if (version > _version || _onlyLatest && version != _version)
				throw new InvalidDataException(string.Format("{0} block {1}: version {2} cannot be read, the current one is {3}",
					GetType().Name, block, version, _version));
		}
	}
}
