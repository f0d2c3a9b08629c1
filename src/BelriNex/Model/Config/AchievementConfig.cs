/*
 * Configuration item holding achievement levels as a jagged array, loaded through a
 * ConfigSerialization bound to the given I/O provider.
 */
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config
{
    public class AchievementConfig : ConfigItem
    {
        public const uint Sign = 0x13CF0003;
        public AchievementLevel[][] Achievements;
        
        public AchievementConfig(LogMaker.Factory logFactory, IIoProvider ioProvider)
            : base(logFactory, ConfigItemId.Achievement, Sign,
                new ConfigSerialization<AchievementConfig>(ioProvider))
        {
            // empty
        }
    }
}
