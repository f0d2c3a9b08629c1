namespace Common.Nexus {
	/// <summary>
	/// CRC-32 as in zip and PNG (reflected polynomial 0xEDB88320, initial and final XOR
	/// 0xFFFFFFFF); "123456789" gives 0xCBF43926.
	/// </summary>
	public static class Hashing {
		private static readonly uint[] Table = MakeTable();

		public static uint Crc32(byte[] data) {
			return Crc32(data, 0, data.Length);
		}

		public static uint Crc32(byte[] data, int offset, int count) {
			var crc = 0xFFFFFFFFu;
			for (var i = offset; i < offset + count; i++)
				crc = Table[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
			return crc ^ 0xFFFFFFFFu;
		}

		private static uint[] MakeTable() {
			var table = new uint[256];
			for (uint n = 0; n < 256; n++) {
				var c = n;
				for (var k = 0; k < 8; k++)
					c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
				table[n] = c;
			}
			return table;
		}
	}
}
