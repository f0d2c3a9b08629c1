/*
 * Reads a config item from a ByteReader, or writes it to a ByteWriter.
 */
namespace BelriNex.Model.Config
{
	public interface IConfigSerialization
	{
		void Read(global::Common.Nexus.ByteReader reader, ConfigItem configItem);
		void Write(global::Common.Nexus.ByteWriter writer, ConfigItem configItem);
	}
}
