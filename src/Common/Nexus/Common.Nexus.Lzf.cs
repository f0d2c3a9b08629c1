namespace Common.Nexus {
	using System;
	using System.IO;

	/// <summary>
	/// LZF compression (the liblzf format). A control byte below 32 starts a run of that many plus
	/// one literal bytes; any other is a back reference: its top 3 bits are the length minus 2
	/// (7 means a length byte follows), its low 5 bits and the next byte the distance minus 1.
	/// Both directions return 0 when the output does not fit. One instance reuses its hash table,
	/// so it must not be shared between threads.
	/// </summary>
	public class Lzf {
		private const int HashLog = 14;
		private const int MaxLiteral = 32;
		private const int MaxOffset = 1 << 13;
		private const int MaxReference = (1 << 8) + (1 << 3);

		private readonly int[] _table = new int[1 << HashLog];

		/// <summary>
		/// Compresses input[0..inputLength) into output from outputOffset, using at most
		/// outputLength bytes, and returns the number written.
		/// </summary>
		public int Compress(byte[] input, int inputLength, byte[] output, int outputOffset, int outputLength) {
			Array.Clear(_table, 0, _table.Length);
			var end = outputOffset + outputLength;
			var op = outputOffset;
			var ip = 0;
			// The control byte of the current literal run is written once the run is closed.
			var control = op++;
			var literals = 0;
			while (ip < inputLength) {
				if (ip + 2 < inputLength) {
					var h = Hash(input, ip);
					var reference = _table[h] - 1;
					_table[h] = ip + 1;
					var offset = ip - reference - 1;
					if (reference >= 0 && offset < MaxOffset
						&& input[reference] == input[ip] && input[reference + 1] == input[ip + 1] && input[reference + 2] == input[ip + 2]) {
						var max = Math.Min(MaxReference, inputLength - ip);
						var length = 3;
						while (length < max && input[reference + length] == input[ip + length])
							length++;
						if (literals == 0)
							op = control;
						else
							output[control] = (byte) (literals - 1);
						var code = length - 2;
						if (op + (code < 7 ? 2 : 3) > end)
							return 0;
						if (code < 7) {
							output[op++] = (byte) (code << 5 | offset >> 8);
						} else {
							output[op++] = (byte) (7 << 5 | offset >> 8);
							output[op++] = (byte) (code - 7);
						}
						output[op++] = (byte) offset;
						for (var k = ip + 1; k < ip + length && k + 2 < inputLength; k++)
							_table[Hash(input, k)] = k + 1;
						ip += length;
						control = op++;
						literals = 0;
						continue;
					}
				}
				if (op >= end)
					return 0;
				output[op++] = input[ip++];
				if (++literals == MaxLiteral) {
					output[control] = MaxLiteral - 1;
					control = op++;
					literals = 0;
				}
			}
			if (literals == 0)
				op = control;
			else
				output[control] = (byte) (literals - 1);
			return op - outputOffset;
		}

		/// <summary>
		/// Decompresses input[inputOffset..+inputLength) into output from 0, using at most
		/// outputLength bytes, and returns the number written. Throws InvalidDataException on
		/// data that is not LZF.
		/// </summary>
		public int Decompress(byte[] input, int inputOffset, int inputLength, byte[] output, int outputLength) {
			var ip = inputOffset;
			var inputEnd = inputOffset + inputLength;
			var op = 0;
			while (ip < inputEnd) {
				int control = input[ip++];
				if (control < 32) {
					var length = control + 1;
					if (ip + length > inputEnd)
						throw new InvalidDataException("LZF literal run past the end");
					if (op + length > outputLength)
						return 0;
					Buffer.BlockCopy(input, ip, output, op, length);
					ip += length;
					op += length;
				} else {
					var length = control >> 5;
					if (length == 7) {
						if (ip >= inputEnd)
							throw new InvalidDataException("LZF reference past the end");
						length += input[ip++];
					}
					length += 2;
					if (ip >= inputEnd)
						throw new InvalidDataException("LZF reference past the end");
					var reference = op - ((control & 0x1F) << 8) - input[ip++] - 1;
					if (reference < 0)
						throw new InvalidDataException("LZF reference before the start");
					if (op + length > outputLength)
						return 0;
					for (var i = 0; i < length; i++)
						output[op++] = output[reference++];
				}
			}
			return op;
		}

		private static int Hash(byte[] data, int p) {
			var v = (uint) (data[p] << 16 | data[p + 1] << 8 | data[p + 2]);
			return (int) ((v * 2654435761u) >> (32 - HashLog));
		}
	}
}
