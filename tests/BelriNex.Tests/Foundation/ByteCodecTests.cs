/*
 * Checks ByteWriter and ByteReader byte for byte against BinaryWriter for 7-bit ints and longs,
 * strings, times and scalars, then reads every value back. It also covers the collection and
 * nullable helpers, end-of-data errors, the writer's size cap and ObjectId's text form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Common.Nexus;
using Xunit;

namespace BelriNex.Tests.Foundation
{
    public class ByteCodecTests
    {
        private static ByteReader ReaderOf(ByteWriter writer)
        {
            return new ByteReader(writer);
        }

        [Fact]
        public void SevenBitIntsMatchBinaryWriterAndRoundTrip()
        {
            // 127 is the last one-byte value and 128 the first two-byte one. Negative ints take
            // five bytes each because their unsigned 32-bit pattern is encoded; negative longs
            // take ten.
            var ints = new[] { 0, 1, 127, 128, 300, -1, int.MinValue, int.MaxValue };
            var longs = new[] { 0L, 1L << 40, -5L, long.MinValue, long.MaxValue };
            var writer = new ByteWriter(4, 1024);
            var stream = new MemoryStream();
            var binary = new BinaryWriter(stream);
            foreach (var v in ints) { writer.Write7BitEncodedInt(v); binary.Write7BitEncodedInt(v); }
            foreach (var v in longs) { writer.Write7BitEncodedLong(v); binary.Write7BitEncodedInt64(v); }
            binary.Flush();

            // Data can be longer than what was written, so only the first Position bytes are
            // compared.
            Assert.Equal(stream.ToArray(), writer.Data.Take(writer.Position).ToArray());
            var reader = ReaderOf(writer);
            Assert.Equal(ints, ints.Select(_ => reader.Read7BitEncodedInt()).ToArray());
            Assert.Equal(longs, longs.Select(_ => reader.Read7BitEncodedLong()).ToArray());
            Assert.Equal(0, reader.Left);
        }

        [Fact]
        public void ScalarsAndStringsMatchBinaryWriterAndRoundTrip()
        {
            var time = new DateTime(2020, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            var writer = new ByteWriter(16, 1024);
            // As with BinaryWriter and Encoding.UTF8, the prefix is the UTF-8 byte count as a
            // 7-bit int, not the character count.
            writer.WriteString("Привет, κόσμε");
            writer.WriteDateTime(time);
            writer.WriteTimeSpan(TimeSpan.FromMinutes(-3));
            writer.WriteBool(true);
            writer.WriteUInt32(0xCAFEBABEu);
            writer.WriteFloat(1.5f);
            var stream = new MemoryStream();
            var binary = new BinaryWriter(stream, Encoding.UTF8);
            binary.Write("Привет, κόσμε");
            // Only Ticks are stored, and DateTime equality compares ticks alone, so the time read
            // back compares equal.
            binary.Write(time.Ticks);
            binary.Write(TimeSpan.FromMinutes(-3).Ticks);
            binary.Write(true);
            binary.Write(0xCAFEBABEu);
            binary.Write(1.5f);
            binary.Flush();

            Assert.Equal(stream.ToArray(), writer.Data.Take(writer.Position).ToArray());
            var reader = ReaderOf(writer);
            Assert.Equal("Привет, κόσμε", reader.ReadString());
            Assert.Equal(time, reader.ReadDateTime());
            Assert.Equal(TimeSpan.FromMinutes(-3), reader.ReadTimeSpan());
            Assert.True(reader.ReadBool());
            Assert.Equal(0xCAFEBABEu, reader.ReadUInt32());
            Assert.Equal(1.5f, reader.ReadFloat());
        }

        [Fact]
        public void CollectionsRoundTripThroughTheUtils()
        {
            var dictionary = new Dictionary<int, string> { { 3, "three" }, { -7, "minus seven" } };
            var ids = new List<ObjectId> { new ObjectId(5L), new ObjectId(2, 1L << 40), ObjectId.Bad };
            var writer = new ByteWriter(8, 4096);
            writer.WriteDictionary(dictionary, ByteWriterUtils.Write7BitEncodedInt, (w, s) => w.WriteString(s));
            writer.WriteList(ids, ObjectIdUtils.WriteObjectId);
            writer.WriteArray(new[] { 1u, 2u }, (w, v) => w.WriteUInt32(v));
            // A nullable is written as a bool flag, and the value follows only when present, as
            // the reads of false, true and 9 show.
            writer.WriteNullable((uint?) null, (w, v) => w.WriteUInt32(v));
            writer.WriteNullable((uint?) 9, (w, v) => w.WriteUInt32(v));
            // A null array is written so that it reads back as an empty one.
            writer.WriteInt32SWithLen(null);

            var reader = ReaderOf(writer);
            // The stale entry is gone after the read, so ReadDictionary clears the target before
            // filling it.
            var target = new Dictionary<int, string> { { 100, "stale" } };
            reader.ReadDictionary(target, ByteReaderUtils.Read7BitEncodedInt, r => r.ReadString());
            Assert.Equal(dictionary, target);
            Assert.Equal(ids, ByteReaderUtils.ReadList(reader, ObjectIdUtils.ReadObjectId));
            Assert.Equal(new[] { 1u, 2u }, reader.ReadArray(r => r.ReadUInt32()));
            Assert.False(reader.ReadBool());
            Assert.True(reader.ReadBool());
            Assert.Equal(9u, reader.ReadUInt32());
            Assert.Empty(reader.ReadInt32SWithLen());
            Assert.Equal(0, reader.Left);
        }

        [Fact]
        public void ReadingPastTheEndThrows()
        {
            // 0x80 sets the continuation bit with no byte after it; in the next case a length of 5
            // is followed by a single byte.
            var reader = new ByteReader(new byte[] { 0x80 });
            Assert.Throws<EndOfStreamException>(() => reader.Read7BitEncodedInt());
            Assert.Throws<EndOfStreamException>(() => new ByteReader(new byte[] { 5, 1 }).ReadBytesWithLen());
        }

        [Fact]
        public void WriterGrowsUpToItsMaximumOnly()
        {
            var writer = new ByteWriter(2, 8);
            // Eight bytes fill the cap exactly, so the next one-byte write exceeds it and throws.
            writer.WriteInt64(-2);
            Assert.Equal(8, writer.Position);
            Assert.Throws<InvalidOperationException>(() => writer.WriteUInt8(1));
        }

        [Fact]
        public void ObjectIdTextRoundTripsAndHasNoColon()
        {
            foreach (var id in new[] { new ObjectId(12345L), new ObjectId(3, -9L), ObjectId.Bad })
            {
                Assert.DoesNotContain(":", id.ToString());
                Assert.Equal(id, ObjectIdUtils.ParseObjectId(id.ToString()));
            }
            // Empty text parses to ObjectId.None, while text that cannot be parsed gives
            // ObjectId.Bad.
            Assert.Equal(ObjectId.None, ObjectIdUtils.ParseObjectId(""));
            Assert.Equal(ObjectId.Bad, ObjectIdUtils.ParseObjectId("x"));
        }
    }
}
