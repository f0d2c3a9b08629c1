namespace Common.Nexus {
	using System;

	public static class ByteViewInterfaceUtils {
		/// <summary>
		/// Copies count bytes from offset, counted from the view's own Offset.
		/// </summary>
		public static byte[] MakeData(this IByteView view, int offset, int count) {
			if (offset < 0 || count < 0 || offset + count > view.Count)
				throw new ArgumentOutOfRangeException("count");
			return MakeData(view.Data, view.Offset + offset, count);
		}

		public static byte[] MakeData(this byte[] data, int offset, int count) {
			var result = new byte[count];
			if (count > 0)
				Buffer.BlockCopy(data, offset, result, 0, count);
			return result;
		}
	}
}
