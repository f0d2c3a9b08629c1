/*
 * Checks BlockSerialization, which writes a record as numbered blocks that each carry their own
 * version, then reads them back. RecordSerialization maps Count, Name and an optional Extra block
 * to handler pairs. It also adds a common handler that writes a per-block note. Tests cover round
 * trips, blocks left out when their writer returns false, readers skipping unknown blocks, and
 * reading an old block with its stored version. They also cover refusing data by version or
 * signature, ModifiedBlocks handing out changed blocks, and VersionedIo filling a list field in
 * place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Nexus;
using Common.Objects;
using Xunit;

namespace BelriNex.Tests.Foundation
{
    public class BlockSerializationTests
    {
        /// <summary>
        /// The values are the block ids: Count is 1, Name 2 and Extra 3, as used by
        /// Set((int)RecordBlock.Name) and the notes keyed by block.
        /// </summary>
        private enum RecordBlock
        {
            Count = 1,
            Name,
            Extra,
        }

        private sealed class Record
        {
            public int Count;
            public string Name;
            public string Extra;
            /// <summary>
            /// Holds the version ReadCount was given, so a test can see which version the Count
            /// block was stored with.
            /// </summary>
            public int CountVersion;
            public readonly Dictionary<int, string> Notes = new Dictionary<int, string>();
            public readonly List<int> Tags = new List<int>();
            public bool Completed;
        }

        /// <summary>
        /// Version 1 stored Count as one byte, version 2 as a 7-bit int. Name is left out while it
        /// is null. Notes ride along in every block through the common handler.
        /// </summary>
        private sealed class RecordSerialization : BlockSerialization<Record, RecordBlock>
        {
            private readonly int _version;

            /// <summary>
            /// The signature goes into the data, and a reader built with another signature refuses
            /// it. With onlyLatest true, data written at an older version is refused.
            /// </summary>
            public RecordSerialization(int version, bool onlyLatest, bool extra = false, int signature = 0x5EC0DE)
                : base(null, signature, version, onlyLatest)
            {
                _version = version;
                // Each writer returns whether it wrote anything. Each reader gets the block id,
                // that block's stored version and a reader over the block.
                BlockHandler(RecordBlock.Count, WriteCount, ReadCount);
                BlockHandler(RecordBlock.Name, WriteName, (r, block, version2, reader) => r.Name = reader.ReadString());
                // Extra is only registered on request, so a serialization built without it meets
                // the Extra block as unknown.
                if (extra)
                    BlockHandler(RecordBlock.Extra, (r, block, writer) => { writer.WriteString(r.Extra); return true; },
                        (r, block, version2, reader) => r.Extra = reader.ReadString());
                // The common handler runs for every block. The reader only reads a note when bytes
                // remain, because WriteNote writes nothing for a block without one.
                CommonHandler(WriteNote, (r, block, version2, reader) => { if (reader.Left > 0) r.Notes[block] = reader.ReadString(); });
            }

            /// <summary>
            /// Runs after ReadAll has read the blocks; Completed lets the round-trip test see that
            /// it was called.
            /// </summary>
            public override void CompleteRead(Record value)
            {
                value.Completed = true;
            }

            private bool WriteCount(Record r, int block, ByteWriter writer)
            {
                // From version 2 on, Count is a 7-bit int. For example, 200 takes two bytes (0xC8,
                // 0x01), while version 1 stores it in a single byte.
                if (_version >= 2)
                    writer.Write7BitEncodedInt(r.Count);
                else
                    writer.WriteUInt8(r.Count);
                return true;
            }

            private static void ReadCount(Record r, int block, int version, ByteReader reader)
            {
                r.CountVersion = version;
                // Decoding follows the block's stored version, not this serialization's own, so a
                // Count written at version 1 still reads correctly under version 2.
                r.Count = version >= 2 ? reader.Read7BitEncodedInt() : reader.ReadUInt8();
            }

            private static bool WriteName(Record r, int block, ByteWriter writer)
            {
                // Returning false leaves the Name block out of the data entirely.
                if (r.Name == null)
                    return false;
                writer.WriteString(r.Name);
                return true;
            }

            private static bool WriteNote(Record r, int block, ByteWriter writer)
            {
                string note;
                if (!r.Notes.TryGetValue(block, out note))
                    return false;
                writer.WriteString(note);
                return true;
            }
        }

        private static byte[] WriteAll(IBlockSerialization<Record> serialization, Record record)
        {
            // The second argument caps the writer's growth at 65536 bytes.
            var writer = new ByteWriter(16, 1 << 16);
            serialization.WriteAll(record, writer);
            // Only the bytes from 0 to Position form the data, so unused writer capacity never
            // reaches the reader.
            return ByteViewInterfaceUtils.MakeData(writer, 0, writer.Position);
        }

        private static Record ReadAll(IBlockSerialization<Record> serialization, byte[] data)
        {
            var record = new Record();
            serialization.ReadAll(record, new ByteReader(data));
            return record;
        }

        [Fact]
        public void WriteAllThenReadAllRestoresEveryBlock()
        {
            var serialization = new RecordSerialization(2, true);
            var source = new Record {Count = 200, Name = "keep"};
            source.Notes[1] = "note";

            var read = ReadAll(serialization, WriteAll(serialization, source));

            Assert.Equal(200, read.Count);
            Assert.Equal("keep", read.Name);
            Assert.Equal("note", read.Notes[1]);
            Assert.False(read.Notes.ContainsKey(2));
            Assert.True(read.Completed);
        }

        [Fact]
        public void ABlockWithNothingToWriteIsLeftOut()
        {
            var serialization = new RecordSerialization(2, true);
            var withName = WriteAll(serialization, new Record {Name = "x"});
            // Both records have Count 0 and no notes, so the outputs differ by the Name block
            // alone; "x" costs a one-byte length plus one byte of text.
            var without = WriteAll(serialization, new Record());

            // The Name block took an id, a length, the version and the string.
            Assert.Equal(withName.Length - 1 - 4 - 1 - 2, without.Length);
            Assert.Null(ReadAll(serialization, without).Name);
        }

        [Fact]
        public void AReaderSkipsBlocksItDoesNotKnow()
        {
            var writer = new RecordSerialization(2, true, extra: true);
            var data = WriteAll(writer, new Record {Count = 7, Name = "after", Extra = "unknown"});

            // The reader has no Extra handler, skips that block by its length and still reads the
            // Name block that follows it.
            var read = ReadAll(new RecordSerialization(2, true), data);

            Assert.Equal(7, read.Count);
            Assert.Equal("after", read.Name);
            Assert.Null(read.Extra);
        }

        [Fact]
        public void AnOlderBlockIsReadWithItsOwnVersion()
        {
            // Both sides use onlyLatest false; otherwise the version 1 data would be refused, as
            // the next test shows.
            var data = WriteAll(new RecordSerialization(1, false), new Record {Count = 200});

            var read = ReadAll(new RecordSerialization(2, false), data);

            Assert.Equal(1, read.CountVersion);
            Assert.Equal(200, read.Count);
        }

        [Fact]
        public void VersionsThatCannotBeReadAreRefused()
        {
            var older = WriteAll(new RecordSerialization(1, false), new Record {Count = 1});
            var newer = WriteAll(new RecordSerialization(3, false), new Record {Count = 1});
            var otherKind = WriteAll(new RecordSerialization(2, false, signature: 0x0BAD), new Record());

            // The refusals are, in order: version 1 data for a reader that wants only its latest
            // version, version 3 data newer than the reader's 2, and a different signature.
            Assert.Throws<InvalidDataException>(() => ReadAll(new RecordSerialization(2, true), older));
            Assert.Throws<InvalidDataException>(() => ReadAll(new RecordSerialization(2, false), newer));
            Assert.Throws<InvalidDataException>(() => ReadAll(new RecordSerialization(2, false), otherKind));
        }

        [Fact]
        public void ModifiedBlocksHandOutChangedBlocksOnce()
        {
            var serialization = new RecordSerialization(2, true);
            var record = new Record {Count = 5, Name = "n"};
            var modified = new ModifiedBlocks<Record>(record, serialization);
            var changes = 0;
            modified.Changed += () => ++changes;

            modified.Set((int)RecordBlock.Name);
            // Changed fires on each Set, 99 included. Because 99 has no handler, the enumeration
            // yields only the Name block.
            modified.Set(99);
            var blocks = modified.ToList();

            Assert.Equal(2, changes);
            Assert.Equal(new[] {(int)RecordBlock.Name}, blocks.Select(b => b.Key));
            var copy = new Record();
            // Each entry's Value holds one block's bytes, which ReadBlock can load into another
            // record.
            serialization.ReadBlock(copy, blocks[0].Key, new ByteReader(blocks[0].Value));
            Assert.Equal("n", copy.Name);
            // Enumerating hands the blocks out and clears them, so a second pass finds nothing.
            Assert.Empty(modified);

            // Reset(true) marks every registered block again, so the next enumeration yields the
            // same ids as serialization.Blocks.
            modified.Reset(true);
            Assert.Equal(serialization.Blocks, modified.Select(b => b.Key));
        }

        private sealed class TagsIo : IVersionedIoProvider
        {
            public Func<ByteReader, TValue> GetReadVersioned<TValue>()
            {
                return null;
            }

            public Action<ByteReader, TValue> GetReadUpdateVersioned<TValue>()
            {
                // AddRange appends into the record's existing list, which is how VersionedIo fills
                // the field in place. Casting through object lets this List<int> delegate be
                // returned under the generic signature; for a TValue it cannot convert to, the
                // cast throws InvalidCastException.
                Action<ByteReader, List<int>> read = (reader, tags) => tags.AddRange(reader.ReadInt32SWithLen());
                return (Action<ByteReader, TValue>)(object)read;
            }

            public Action<ByteWriter, TValue> GetWriteVersioned<TValue>()
            {
                Action<ByteWriter, List<int>> write = (writer, tags) => writer.WriteInt32SWithLen(tags.ToArray());
                return (Action<ByteWriter, TValue>)(object)write;
            }
        }

        [Fact]
        public void VersionedIoFillsTheFieldInPlaceAndMangledLeavesItOut()
        {
            var record = new Record();
            record.Tags.AddRange(new[] {3, 4});
            var io = new VersionedIo<Record, List<int>>(new TagsIo(), r => r.Tags, false);
            var writer = new ByteWriter(16, 1024);

            Assert.True(io.Write(record, 1, writer));
            var copy = new Record();
            // Read takes the record, block id, version and reader, in the same order as the block
            // readers above.
            io.Read(copy, 1, 1, new ByteReader(writer));
            Assert.Equal(new[] {3, 4}, copy.Tags);

            // The same record and list, with the last constructor argument true, makes Write
            // return false.
            Assert.False(new VersionedIo<Record, List<int>>(new TagsIo(), r => r.Tags, true).Write(record, 1, new ByteWriter(16, 1024)));
        }
    }
}
