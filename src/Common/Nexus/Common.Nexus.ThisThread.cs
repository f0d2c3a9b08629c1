namespace Common.Nexus {
	using System;

	/// <summary>
	/// One reusable writer, big writer and reader per thread. Each call hands out the same object
	/// again (a writer comes back emptied), so a caller must be done with it before the next call.
	/// </summary>
	public static class ThisThread {
		[ThreadStatic] private static ByteWriter _writer;
		[ThreadStatic] private static ByteWriter _bigWriter;
		[ThreadStatic] private static ByteReader _reader;

		public static ByteWriter Writer() {
			var writer = _writer ?? (_writer = new ByteWriter(4096, 1 << 20));
			writer.Reset();
			return writer;
		}

		public static ByteWriter BigWriter() {
			var writer = _bigWriter ?? (_bigWriter = new ByteWriter(1 << 16, 1 << 26));
			writer.Reset();
			return writer;
		}

		public static ByteReader Reader(byte[] data) {
			return ThreadReader().Rebind(data);
		}

		public static ByteReader Reader(byte[] data, int offset, int count) {
			return ThreadReader().Rebind(data, offset, count);
		}

		public static ByteReader Reader(IByteView view) {
			return ThreadReader().Rebind(view.Data, view.Offset, view.Count);
		}

		public static ByteReader Reader(ByteView view) {
			return ThreadReader().Rebind(view.Data, view.Offset, view.Count);
		}

		private static ByteReader ThreadReader() {
			return _reader ?? (_reader = new ByteReader());
		}
	}
}
