namespace Common.Nexus {
	using System;
	using System.IO;
	using System.Text;

	/// <summary>
	/// Reads little-endian values from a byte range. As an IByteView it shows its unread rest:
	/// Offset is the current Position and Count is Left.
	/// </summary>
	public class ByteReader : IByteView {
		private static readonly byte[] NoData = new byte[0];

		private byte[] _data;
		private int _position;
		private int _end;

		public ByteReader() : this(NoData) {
		}

		public ByteReader(byte[] data) {
			Rebind(data);
		}

		public ByteReader(byte[] data, int offset, int count) {
			Rebind(data, offset, count);
		}

		public ByteReader(IByteView view) : this(view.Data, view.Offset, view.Count) {
		}

		public byte[] Data {
			get { return _data; }
		}

		/// <summary>
		/// Absolute index in Data of the next byte to read.
		/// </summary>
		public int Position {
			get { return _position; }
		}

		public int Offset {
			get { return _position; }
		}

		public int Count {
			get { return _end - _position; }
		}

		public int Left {
			get { return _end - _position; }
		}

		/// <summary>
		/// Reads the whole array from its start; null reads as empty.
		/// </summary>
		public ByteReader Rebind(byte[] data) {
			data = data ?? NoData;
			return Rebind(data, 0, data.Length);
		}

		public ByteReader Rebind(byte[] data, int offset, int count) {
			data = data ?? NoData;
			if (offset < 0 || count < 0 || offset + count > data.Length)
				throw new ArgumentOutOfRangeException("count");
			_data = data;
			_position = offset;
			_end = offset + count;
			return this;
		}

		/// <summary>
		/// Moves back (or forward) to an absolute position, such as one read earlier from Position.
		/// </summary>
		public void Rewind(int position) {
			if (position < 0 || position > _end)
				throw new ArgumentOutOfRangeException("position");
			_position = position;
		}

		public void Skip(int count) {
			Need(count);
			_position += count;
		}

		/// <summary>
		/// Copies the bytes from Position + relativeOffset to the end; MakeData(-4) also takes the
		/// four bytes just read.
		/// </summary>
		public byte[] MakeData(int relativeOffset) {
			var start = _position + relativeOffset;
			if (start < 0 || start > _end)
				throw new ArgumentOutOfRangeException("relativeOffset");
			var result = new byte[_end - start];
			Buffer.BlockCopy(_data, start, result, 0, result.Length);
			return result;
		}

		public byte ReadUInt8() {
			Need(1);
			return _data[_position++];
		}

		public sbyte ReadInt8() {
			return (sbyte) ReadUInt8();
		}

		public bool ReadBool() {
			return ReadUInt8() != 0;
		}

		public int ReadInt32() {
			Need(4);
			var d = _data;
			var p = _position;
			_position += 4;
			return d[p] | d[p + 1] << 8 | d[p + 2] << 16 | d[p + 3] << 24;
		}

		public uint ReadUInt32() {
			return (uint) ReadInt32();
		}

		public long ReadInt64() {
			var lo = (uint) ReadInt32();
			var hi = (uint) ReadInt32();
			return (long) ((ulong) hi << 32 | lo);
		}

		public unsafe float ReadFloat() {
			var bits = ReadInt32();
			return *(float*) &bits;
		}

		/// <summary>
		/// The BinaryReader form: 7 bits a byte, low first, high bit set while more follow; at
		/// most 5 bytes.
		/// </summary>
		public int Read7BitEncodedInt() {
			uint result = 0;
			for (var shift = 0; shift < 35; shift += 7) {
				var b = ReadUInt8();
				result |= (uint) (b & 0x7F) << shift;
				if ((b & 0x80) == 0)
					return (int) result;
			}
			throw new FormatException("Bad 7-bit encoded int");
		}

		/// <summary>
		/// As Read7BitEncodedInt, for 64 bits (at most 10 bytes).
		/// </summary>
		public long Read7BitEncodedLong() {
			ulong result = 0;
			for (var shift = 0; shift < 70; shift += 7) {
				var b = ReadUInt8();
				result |= (ulong) (b & 0x7F) << shift;
				if ((b & 0x80) == 0)
					return (long) result;
			}
			throw new FormatException("Bad 7-bit encoded long");
		}

		/// <summary>
		/// A 7-bit byte count, then that many UTF-8 bytes.
		/// </summary>
		public string ReadString() {
			var length = ReadLength();
			var s = Encoding.UTF8.GetString(_data, _position, length);
			_position += length;
			return s;
		}

		private byte[] ReadBytes(int count) {
			Need(count);
			var result = new byte[count];
			Buffer.BlockCopy(_data, _position, result, 0, count);
			_position += count;
			return result;
		}

		public byte[] ReadBytesWithLen() {
			return ReadBytes(ReadLength());
		}

		public int[] ReadInt32SWithLen() {
			var result = new int[ReadLength()];
			for (var i = 0; i < result.Length; i++)
				result[i] = ReadInt32();
			return result;
		}

		public uint[] ReadUInt32SWithLen() {
			var result = new uint[ReadLength()];
			for (var i = 0; i < result.Length; i++)
				result[i] = ReadUInt32();
			return result;
		}

		public string[] ReadStringsWithLen() {
			var result = new string[ReadLength()];
			for (var i = 0; i < result.Length; i++)
				result[i] = ReadString();
			return result;
		}

		/// <summary>
		/// A 7-bit count that must fit in what is left.
		/// </summary>
		internal int ReadLength() {
			var length = Read7BitEncodedInt();
			if (length < 0)
				throw new FormatException("Negative length " + length);
			Need(length);
			return length;
		}

		private void Need(int count) {
			if (count < 0 || _end - _position < count)
				throw new EndOfStreamException(string.Format("Need {0} bytes, {1} left", count, _end - _position));
		}

		public override string ToString() {
			return string.Format("ByteReader(position {0}, left {1})", _position, _end - _position);
		}
	}
}
