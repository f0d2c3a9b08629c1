/*
 * Config item for campaigns, registered under ConfigItemId.Campaign with its own signature.
 * LevelInfo resolves a level by campaign id and then by level id.
 */
using Common.Nexus;

namespace BelriNex.Model.Config
{
    public class CampaignConfig : ConfigItemBase<Campaign>
    {
        public const uint Sign = 0xE1DA0002;

        public CampaignConfig(LogMaker.Factory logFactory, IIoProvider ioProvider)
            : base(logFactory, ConfigItemId.Campaign, Sign, new ConfigSerialization<CampaignConfig>(ioProvider))
        {
        }

        public CampaignLevel LevelInfo(int campaignId, int levelId)
        {
            // The id indexer throws for an unknown campaign, and FindById throws for an unknown
            // level.
            var campaign = this[campaignId];
            return campaign.FindById(levelId);
        }
    }
}
