/*
 * Checks the CRC-32 helper and the LZF compressor. Crc32 must give the standard check value for
 * the ASCII digits 1 to 9. LZF must round-trip both random and repetitive input, shrink the
 * repetitive input below a tenth of its size, and return zero from Compress or Decompress when the
 * output buffer is too small.
 */
using System;
using System.Linq;
using System.Text;
using Common.Nexus;
using Xunit;

namespace BelriNex.Tests.Foundation
{
    public class CompressionTests
    {
        [Fact]
        public void Crc32GivesTheStandardCheckValue()
        {
            Assert.Equal(0xCBF43926u, Hashing.Crc32(Encoding.ASCII.GetBytes("123456789")));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void LzfRoundTrips(bool noisy)
        {
            var random = new System.Random(7);
            var input = noisy
                ? Enumerable.Range(0, 5000).Select(_ => (byte) random.Next(256)).ToArray()
                : Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("barracks level 3; mine level 2; ", 200)));
            var lzf = new Lzf();
            // The buffer gets slack for incompressible data: 5000 random bytes get 5000 + 312 + 64
            // = 5376 bytes. Writing from offset 4 checks that Compress honours its start offset
            // and Decompress reads from the same one.
            var packed = new byte[input.Length + input.Length / 16 + 64];
            var size = lzf.Compress(input, input.Length, packed, 4, packed.Length - 4);
            Assert.True(size > 0);
            // The phrase is 32 bytes, so 200 copies make 6400 bytes, and they must pack into fewer
            // than 640.
            if (!noisy)
                Assert.True(size < input.Length / 10);

            var output = new byte[input.Length];
            Assert.Equal(input.Length, lzf.Decompress(packed, 4, size, output, output.Length));
            Assert.Equal(input, output);
        }

        [Fact]
        public void LzfReturnsZeroWhenTheOutputDoesNotFit()
        {
            var input = Enumerable.Range(0, 3000).Select(i => (byte) (i * 7 % 251)).ToArray();
            var lzf = new Lzf();
            // A 100-byte output cannot hold the 3000-byte input packed, so Compress reports 0
            // rather than a partial size.
            Assert.Equal(0, lzf.Compress(input, input.Length, new byte[100], 0, 100));

            var packed = new byte[4000];
            var size = lzf.Compress(input, input.Length, packed, 0, packed.Length);
            // Decompressing into a buffer one byte shorter than the original must fail as a whole
            // and return 0.
            Assert.Equal(0, lzf.Decompress(packed, 0, size, new byte[input.Length - 1], input.Length - 1));
        }
    }
}
