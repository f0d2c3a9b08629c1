/*
 * Holds a player's PvE state: campaign progress by campaign id, the map and the quests. It checks
 * whether a campaign level may be attacked, records results and tells the context when campaign
 * data changes. Map actions such as defaults, time skips, path completion and entering are passed
 * on to the map, and quests run after the map on entry.
 */
using System;
using System.Collections.Generic;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Model.Pve
{
    public class Pve
    {
        public Pve(LogMaker.Factory logFactory, IPveContext context)
        {
            _context = context;
            Campaigns = new Dictionary<int, CampaignStatus>();
            // The map is built before the quests and then given them, because Quests takes this
            // Pve object and CellContentChecker reads the quests through the map.
            Map = new PveMap(logFactory, context);
            Quests = new Quests(context, this);
            Map.Quests = Quests;
        }

        private readonly IPveContext _context;

        public IDictionary<int, CampaignStatus> Campaigns { get; internal set; }
        public PveMap Map { get; internal set; }
        public Quests Quests { get; internal set; }

        public CampaignLevelStatus LevelStatus(int campaign, int level)
        {
            CampaignStatus c;
            // An unknown campaign gives default(CampaignLevelStatus) instead of failing.
            return Campaigns.TryGetValue(campaign, out c) ? c.LevelStatus(level) : default(CampaignLevelStatus);

        }

        public CampaignLevelStatus LevelStatus(CampaignLevel level)
        {
            return LevelStatus(level.Campaign.Id, level.Id);
        }

        public void ResetCampaigns()
        {
            Campaigns.Clear();
            _context.SetCampaignsModified();
        }

        /// <summary>
        /// The out status is set before any check, so callers get it even when the result is a
        /// failure. Checks run in a fixed order, and the first one that fails decides the result.
        /// </summary>
        public AttackResult CheckAttack(CampaignLevel level, bool shipArmy, out CampaignLevelStatus status, bool onlyPveChecks = false)
        {
            status = LevelStatus(level);
            // A level with parents opens once any one parent has at least one star, for example
            // parents [3, 4] with stars 0 and 2.
            if (level.Parents != null && level.Parents.Length > 0)
            {
                var haveLevels = false;
                for (var i = 0; i != level.Parents.Length; ++i)
                {
                    if (LevelStatus(level.Campaign.Id, level.Parents[i]).Stars >= 1)
                    {
                        haveLevels = true;
                        break;
                    }
                }
                if (!haveLevels)
                    return AttackResult.Unavailable;
            }
            else
            {
                // A RequireQuest of 0 means no quest is needed.
                var requireQuest = level.Campaign.RequireQuest;
                if (requireQuest != 0 && !Quests.IsTakenOrComplete(requireQuest))
                    return AttackResult.Locked;
            }
            Vector? campaignPos = null;
            // The campaign's map cell is found by matching names, and the first match wins.
            foreach (var pair in _context.Config.Pve.Map.Campaigns)
            {
                if (pair.Value.Name == level.Campaign.Name)
                {
                    campaignPos = pair.Key;
                    break;
                }
            }
            // A campaign missing from the map config counts as not revealed.
            if (!campaignPos.HasValue || !Map.Revealed(campaignPos.Value))
                return AttackResult.NotRevealed;
            if (shipArmy)
            {
                if (Map.Path.Sailing)
                    return AttackResult.Sailing;
                // A ship army must stand on a cell next to the campaign and must not be in the
                // middle of sailing.
                if (!campaignPos.Value.IsNeighbor(Map.Path.Position))
                    return AttackResult.TooFar;
            }
            // With onlyPveChecks the context's own attack check is skipped.
            return onlyPveChecks ? AttackResult.Success : _context.CheckAttack(shipArmy);
        }

        public int UpdateLevelStatus(int campaign, int level, int stars, Resources resources)
        {
            // The status is read, changed and written back through the other overload, so those
            // changes are stored and the campaign is marked modified.
            var s = LevelStatus(campaign, level);
            // Stolen resources build up on every call, even when stars do not rise.
            s.Stolen += resources;
            // Stars only go up. With 2 stored and 1 given, Stars stays 2 and -1 is returned, and a
            // positive return is the number of stars gained.
            var starsChanged = stars - s.Stars;
            if (starsChanged > 0)
                s.Stars = stars;
            UpdateLevelStatus(campaign, level, s);
            // Quest conditions are rechecked after progress is stored, so they see the new stars.
            Quests.CheckConditions();
            return starsChanged;
        }

        public void UpdateLevelStatus(int campaignId, int level, CampaignLevelStatus status)
        {
            // The campaign entry is created on first use.
            var c = Campaigns.FindOrAddNew(campaignId);
            c.UpdateLevelStatus(level, status);
            _context.SetCampaignsModified();
        }

        public void CreateDefault()
        {
            Map.CreateDefault();
        }

        public void SkipTime(TimeSpan duration)
        {
            Map.SkipTime(duration);
        }

        public void Complete()
        {
            Map.Path.Complete(false, false);
        }

        public bool Enter(DateTime now)
        {
            // The map is entered first, and the return value comes only from the quests.
            Map.Enter(now);
            return Quests.Enter();
        }
    }
}
