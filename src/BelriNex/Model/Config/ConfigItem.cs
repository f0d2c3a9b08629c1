/*
 * Base class for one config section. It keeps the serialized form as DataSource, a 4-byte
 * signature followed by the LZF-compressed payload, together with its CRC32 as DataHash.
 * UpdateDataSource serializes, compresses and prefixes Sign, while InitFromBinary checks the
 * signature, decompresses and deserializes into the item. Both share a per-thread scratch buffer
 * and compressor, and the buffer is doubled until the data fits.
 */
using System;
using System.IO;
using Common.Nexus;

namespace BelriNex.Model.Config
{
    public abstract class ConfigItem
    {
        public readonly ConfigItemId Id;
        public readonly uint Sign;
        private readonly IConfigSerialization _serialization;

        /// <summary>
        /// Per-thread scratch buffer; a buffer enlarged during compression or decompression is kept
        /// for later calls on the same thread.
        /// </summary>
        [ThreadStatic] private static byte[] _buffer;

        protected ConfigItem(LogMaker.Factory logFactory, ConfigItemId id, uint sign, IConfigSerialization serialization
            )
        {
            Id = id;
            Sign = sign;
            _serialization = serialization;
            // Starts empty with the CRC32 of an empty array, so DataHash is defined before any
            // load.
            DataSource = new byte[0];
            DataHash = Hashing.Crc32(DataSource);
        }

        public int Index
        {
            get { return (int) Id; }
        }

        public byte[] DataSource { get; private set; }

        public uint DataHash { get; private set; }

        [ThreadStatic] private static Lzf _lzf;

        private static Lzf Lzf
        {
            get
            {
                var lzf = _lzf;
                if (lzf == null)
                    _lzf = lzf = new Lzf();
                return lzf;
            }
        }

        private static byte[] Buffer
        {
            get
            {
                var buffer = _buffer;
                if (buffer == null)
                    _buffer = buffer = new byte[4096];
                return buffer;
            }
        }

        public void UpdateDataSource()
        {
            var writer = ThisThread.BigWriter();
            _serialization.Write(writer, this);
            var buffer = Buffer;
            var lzf = Lzf;
            for (;;)
            {
                // Compresses into the buffer after a 4-byte header slot; a result of 0 means the
                // output did not fit, so the buffer doubles (4096 to 8192, and so on) and the loop
                // retries without a limit.
                var compressedSize = lzf.Compress(writer.Data, writer.Position, buffer, 4,
                    buffer.Length - 4);
                if (compressedSize != 0)
                {
                    // The signature fills the 4 bytes left free at the front.
                    ByteWriter.WriteUInt32(buffer, 0, Sign);
                    DataSource = buffer.MakeData(0, compressedSize + 4);
                    DataHash = Hashing.Crc32(DataSource);
                    break;
                }
                _buffer = buffer = new byte[buffer.Length*2];
            }
        }

        public bool InitFromBinary(ByteReader reader)
        {
            // Input shorter than 4 bytes yields 0 as the signature, so it is rejected like a wrong
            // signature for any nonzero Sign.
            var sign = reader.Left >= 4 ? reader.ReadUInt32() : 0U;
            if (sign != Sign)
                return false;
            DataSource = reader.MakeData(-4);
            DataHash = Hashing.Crc32(DataSource);

            var buffer = Buffer;
            var lzf = Lzf;
            for (;;)
            {
                // A result of 0 means the output did not fit; the buffer doubles from 4096 through
                // 1048576 (0x100000), and a failure at that size throws.
                var uncompressedSize = lzf.Decompress(reader.Data, reader.Offset, reader.Count, buffer, buffer.Length);
                if (uncompressedSize != 0)
                {
                    // From here the reader reads the decompressed bytes.
                    reader = ThisThread.Reader(buffer, 0, uncompressedSize);
                    break;
                }
                if (buffer.Length >= 0x100000)
                    throw new Exception(string.Format("Decompress config failure: {0}, {1}", Id, reader));
                _buffer = buffer = new byte[buffer.Length*2];
            }

            // Deserializes into this item; the method returns false only when the signature does
            // not match.
            _serialization.Read(reader, this);
            return true;
        }

        /// <summary>
        /// Yields home/config/subpath using the platform's path separator.
        /// </summary>
        public static string PathToConfig(string home, string subpath)
        {
            return Path.Combine(Path.Combine(home, "config"), subpath);
        }
    }
}
