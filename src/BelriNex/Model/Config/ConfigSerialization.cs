/*
 * Adapts the typed read and write delegates obtained from the IO provider to the untyped
 * IConfigSerialization that ConfigItem calls. Each call casts the item to TConfig and throws
 * InvalidCastException for any other type.
 */
using Common.Nexus;

namespace BelriNex.Model.Config
{
    public class ConfigSerialization<TConfig> : IConfigSerialization where TConfig : ConfigItem
    {
        private readonly System.Action<ByteReader, TConfig> _read;
        private readonly System.Action<ByteWriter, TConfig> _write;

        public ConfigSerialization(IIoProvider ioProvider)
        {
            _read = ioProvider.GetReadUpdate<TConfig>();
            _write = ioProvider.GetWrite<TConfig>();
        }

        public void Read(ByteReader reader, ConfigItem configItem)
        {
            _read(reader, (TConfig)configItem);
        }

        public void Write(ByteWriter writer, ConfigItem configItem)
        {
            _write(writer, (TConfig)configItem);
        }
    }
}
