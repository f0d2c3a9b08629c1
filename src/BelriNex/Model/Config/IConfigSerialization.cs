namespace BelriNex.Model.Config
{
	public interface IConfigSerialization
	{
		/// <summary>
		/// Read and Write act on the same ConfigItem, so their field order must match for a round
		/// trip.
		/// </summary>
		void Read(Common.Nexus.ByteReader reader, ConfigItem configItem);
		void Write(Common.Nexus.ByteWriter writer, ConfigItem configItem);
	}
}
