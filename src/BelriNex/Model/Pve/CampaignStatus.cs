/*
 * Stores per-level progress for one campaign in a dictionary keyed by level id, which can be
 * looked up by id or by config level, overwritten, and used to work out the level the player is
 * currently on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Nexus;

namespace BelriNex.Model.Pve
{
    public class CampaignStatus
    {
        [Version(1, 0)]
        public IDictionary<int, CampaignLevelStatus> Levels = new Dictionary<int, CampaignLevelStatus>();

        public CampaignStatus()
        {
        }

        public CampaignLevelStatus LevelStatus(Config.CampaignLevel level)
        {
            return LevelStatus(level.Id);
        }

        public CampaignLevelStatus LevelStatus(int level)
        {
            return Levels.FindOrDefault(level);
        }

        public int CurrentLevel()
        {
            // Enumerable.Max throws InvalidOperationException when Levels is empty, so this needs
            // at least one recorded level.
            var maxLevel = Levels.Max(v => v.Key);
            // With levels {1: 3 stars, 2: 0 stars} the result is 2, because the highest level is
            // still unbeaten; with {1: 3, 2: 1} the result is 3.
            return LevelStatus(maxLevel).Stars == 0 ? maxLevel : maxLevel + 1;
        }

        public void UpdateLevelStatus(int level, CampaignLevelStatus status)
        {
            Levels[level] = status;
        }
    }
}
