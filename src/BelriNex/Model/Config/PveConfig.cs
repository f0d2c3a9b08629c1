/*
 * Config item under ConfigItemId.Pve that groups the PvE map config with the monster config,
 * serialized through a ConfigSerialization built from the IO provider.
 */
using Common.Nexus;

using BelriNex.Model.Types;
using BelriNex.Model;

namespace BelriNex.Model.Config {
	public class PveConfig : ConfigItem {
		public const uint Sign = 0x99F2000C;

		public PveMapConfig Map;
		public PveMonsterConfig Monsters;

		public PveConfig(LogMaker.Factory logFactory, IIoProvider ioProvider) : base(logFactory, ConfigItemId.Pve, Sign, new ConfigSerialization<PveConfig>(ioProvider)) {}
	}
}
