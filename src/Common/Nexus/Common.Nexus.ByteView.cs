namespace Common.Nexus {
	/// <summary>
	/// A plain IByteView. The default value has null Data and stands for "no bytes".
	/// </summary>
	public struct ByteView : IByteView {
		private readonly byte[] _data;
		private readonly int _offset;
		private readonly int _count;

		public ByteView(byte[] data, int offset, int count) {
			_data = data;
			_offset = offset;
			_count = count;
		}

		public ByteView(byte[] data) : this(data, 0, data != null ? data.Length : 0) {
		}

		/// <summary>
		/// Copies what the writer holds, so the view outlives the writer's reuse (ThisThread
		/// hands out the same writer again).
		/// </summary>
		public ByteView(ByteWriter writer) : this(ByteViewInterfaceUtils.MakeData(writer, 0, writer.Position)) {
		}

		public byte[] Data {
			get { return _data; }
		}

		public int Offset {
			get { return _offset; }
		}

		public int Count {
			get { return _count; }
		}

		public override string ToString() {
			return _data == null ? "ByteView(null)" : string.Format("ByteView({0} bytes)", _count);
		}
	}
}
