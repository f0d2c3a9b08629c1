/*
 * Config item that holds the clan cost; it is registered under ConfigItemId.Misc with Sign and
 * serialized through a ConfigSerialization built from the IO provider.
 */
using Common.Nexus;

using BelriNex.Model.Types;
using BelriNex.Model;

namespace BelriNex.Model.Config {
	public class MiscConfig : ConfigItem {
		public const uint Sign = 0x445F0004;

		public Cost ClanCost;

		public MiscConfig(LogMaker.Factory logFactory, IIoProvider ioProvider) : base(logFactory, ConfigItemId.Misc, Sign, new ConfigSerialization<MiscConfig>(ioProvider)) {}

	}
}
