/*
 * Tracks the player's PvE quests: which are taken, completed or ignored, which hold an unclaimed
 * delayed reward, and a progress counter per quest. The constructor hooks map and context events
 * so that nearly any game change re-runs CheckConditions. That scan takes quests whose start
 * condition holds and completes taken quests whose completion condition holds. Taking or
 * completing a quest records a path event, marks the quests modified through the context and
 * raises QuestTaken or QuestComplete. Completion also pays the reward and scans again, so a chain
 * of quests can advance within one call.
 */
using System;
using System.Collections.Generic;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using Common.Geometry;

namespace BelriNex.Model.Pve
{
    public class Quests : IQuestContext
    {
        [Version(3, 0)]
        public int Artifact;

        [Version(6, 0)]
        public int TutorialVersion;

        private readonly IPveContext _context;
        private readonly Pve _pve;

        [Version(1, 0)]
        public ListSet<int> Taken = new ListSet<int>();

        public HashSet<int> Completed = new HashSet<int>();

        [Version(1, 4)]
        public IList<QuestEvent> __Unseen = new List<QuestEvent>();

        /// <summary>
        /// Progress of taken quests: a kill total for KillCountCondition quests, or a bitmask of
        /// finished works for WorkCondition quests. The entry is dropped when the quest completes.
        /// </summary>
        [Version(2, 0)]
        public IDictionary<int, int> States = new Dictionary<int, int>();

        /// <summary>
        /// Completed quests whose Delayed reward has not yet been claimed through CollectReward.
        /// </summary>
        [Version(5, 0)]
        public HashSet<int> Collectable = new HashSet<int>();

        /// <summary>
        /// Quests skipped because one of their descendants was already taken or completed. Only
        /// Reset clears this set; ResetQuest does not.
        /// </summary>
        private readonly HashSet<int> _ignore = new HashSet<int>();

        public event Action<int> QuestTaken;
        public event Action<int> QuestComplete;

        /// <summary>
        /// Every handler ends in CheckConditions, so quests are re-evaluated after each of these
        /// events. Monster and work events update States first.
        /// </summary>
        public Quests(IPveContext context, Pve pve)
        {
      _context = context;
      _pve = pve;
      pve.Map.TreasurePicked += TreasurePicked;
      pve.Map.MonsterDefeated += MonsterDefeated;
      pve.Map.WorkCompleted += WorkCompleted;
      pve.Map.Path.PositionChanged += CheckConditions;
      pve.Map.Path.SailStarted += CheckConditions;
      pve.Map.CellRevealed += CellRevealed;
      _context.WeaponsChanged += CheckConditions;
      _context.BuildingConstructed += CheckConditions;
      _context.StatisticsChanged += CheckConditions;
      _context.NameChanged += CheckConditions;
        }

        IPveMap IQuestContext.Map => _pve.Map;

        IPveContextBase IQuestContext.PveContext => _context;

        /// <summary>
        /// An id with no entry yields 0, so conditions can read progress before anything has been
        /// recorded.
        /// </summary>
        int IQuestContext.State(int id)
        {
      int state;
      States.TryGetValue(id, out state);
            return state;
        }

        /// <summary>
        /// Returns true when the stored tutorial version differs from the config's and a taken
        /// tutorial quest still exists in the config. In that case no state changes and no
        /// conditions are checked. Otherwise it stores the new version if needed, checks all quests
        /// and returns false.
        /// </summary>
        public bool Enter()
        {
            var mustReset = false;
            if (TutorialVersion != _context.Config.Quest.TutorialVersion)
            {
                var hasTutorials = false;
                foreach (var id in Taken)
                {
                    if (!Quest.IsTutorial(id))
                    {
                        continue;
                    }
                    if (!_context.Config.Quest.HasQuest(id))
                    {
                        // Old tutorial quest, tutorial changed
                        continue;
                    }
                    hasTutorials = true;
                    break;
                }
                if (hasTutorials)
                {
                    return true;
                }
                Modified();
                TutorialVersion = _context.Config.Quest.TutorialVersion;
            }
            CheckConditions();
            return mustReset;
        }

        /// <summary>
        /// Clears one quest from every tracked collection, so the next scan can take it again
        /// unless its id sits in _ignore.
        /// </summary>
        public void ResetQuest(int id)
        {
            Taken.Remove(id);
            Completed.Remove(id);
            Collectable.Remove(id);
            States.Remove(id);
            Modified();
        }

        /// <summary>
        /// With keepTutorial, only the ids of configured non-tutorial quests are removed, so
        /// tutorial progress survives. Without it, all four collections are emptied. Either way the
        /// artifact count and the ignore set start over.
        /// </summary>
        public void Reset(bool keepTutorial)
        {
            if (keepTutorial)
            {
                foreach (var quest in _context.Config.Quest.Quests)
                {
                    if (Quest.IsTutorial(quest.Id))
                    {
                        continue;
                    }
                    Taken.Remove(quest.Id);
                    Completed.Remove(quest.Id);
                    Collectable.Remove(quest.Id);
                    States.Remove(quest.Id);
                }
            }
            else
            {
                Taken.Clear();
                Completed.Clear();
                Collectable.Clear();
                States.Clear();
            }
            Artifact = 0;
            _ignore.Clear();
            Modified();
        }

        public void CheckConditions()
        {
            var quests = _context.Config.Quest.Quests;
            if (quests == null)
            {
                return;
            }
            foreach (var quest in quests)
            {
                // Once added, ids stay in _ignore until the next Reset, so the ignore
                // decision is made once per reset.
                if (Completed.Contains(quest.Id) || _ignore.Contains(quest.Id))
                {
                    continue;
                }
                if (!Taken.Contains(quest.Id))
                {
                    // A quest with no start condition is taken as soon as it is neither completed
                    // nor ignored.
                    if (quest.StartCondition != null && !quest.StartCondition.Invoke(quest, this, false))
                    {
                        continue;
                    }
                    // An ignored id is remembered, so this descendant check is not repeated on
                    // later scans.
                    if (ShouldIgnore(quest.Id))
                    {
                        _ignore.Add(quest.Id);
                        continue;
                    }
                    Take(quest);
                }
                else
                {
                    CheckCompletion(quest);
                }
            }
        }

        private void Modified()
        {
            _context.SetQuestsModified();
        }

        public bool IsComplete(int id)
        {
            return Completed.Contains(id);
        }

        public bool IsTaken(int id)
        {
            return Taken.Contains(id);
        }

        public bool IsTakenOrComplete(int id)
        {
            return Taken.Contains(id) || Completed.Contains(id);
        }

        public bool IsCampaignLevelComplete(int id, int level)
        {
            CampaignStatus status;
            return _pve.Campaigns.TryGetValue(id, out status) &&
                   status.LevelStatus(level).Stars > 0;
        }

        /// <summary>
        /// With doIt false this only reports whether a delayed reward is waiting. With doIt true it
        /// adds the reward to base resources and removes the pending entry.
        /// </summary>
        public PveReply CollectReward(Quest quest, bool doIt)
        {
            if (!Collectable.Contains(quest.Id))
            {
                return PveReply.NotAvailable;
            }
            if (doIt)
            {
                var res = quest.Reward;
                _context.AddResource(ref res, true);
                Collectable.Remove(quest.Id);
                Modified();
            }
            return PveReply.Success;
        }

        /// <summary>
        /// The quest must be taken. If it has points, the map must be Idle or Explore and the
        /// position within Manhattan distance 1 of a point: from (5,5) the point (5,6) counts (0+1)
        /// but (6,6) does not (1+1). The first point in range decides: revealed gives Success,
        /// unrevealed gives NotRevealed. If no point is in range the result stays TooFar. A quest
        /// without points always succeeds, and doIt false only checks.
        /// </summary>
        public PveReply TapClose(int quest, bool doIt)
        {
            if (!Taken.Contains(quest))
            {
                return PveReply.NotExist;
            }
            var config = _context.Config.Quest[quest];
            var result = PveReply.TooFar;
            if (config.Points.Length > 0)
            {
                var status = _pve.Map.Status;
                if (status != PveStatus.Idle && status != PveStatus.Explore)
                {
                    return PveReply.Sailing;
                }
                var position = _pve.Map.Path.Position;
                foreach (var point in config.Points)
                {
                    if (Math.Abs(point.X - position.X) +
                        Math.Abs(point.Y - position.Y) > 1)
                    {
                        continue;
                    }
                    if (_pve.Map.Revealed(point))
                    {
                        result = PveReply.Success;
                    }
                    else
                    {
                        return PveReply.NotRevealed;
                    }
                    break;
                }
            }
            else
            {
                result = PveReply.Success;
            }
            if (result != PveReply.Success)
            {
                return result;
            }
            if (doIt)
            {
                Complete(config);
            }
            return result;
        }

        /// <summary>
        /// Forces the quest to be taken even if it was completed before. Removing it from
        /// Collectable discards any unclaimed delayed reward.
        /// </summary>
        public void Take(int id)
        {
            var config = _context.Config.Quest[id];
            Completed.Remove(config.Id);
            Collectable.Remove(config.Id);
            Take(config);
            Modified();
        }

        /// <summary>
        /// Completes the quest and pays its reward without checking its completion condition or
        /// whether it was taken.
        /// </summary>
        public void Complete(int id)
        {
            var config = _context.Config.Quest[id];
            Complete(config);
            Modified();
        }

        public void AddArtifact(int artifact)
        {
            Artifact += artifact;
            Modified();
        }

        /// <summary>
        /// Completion is checked at once, so a quest whose condition already holds completes before
        /// QuestTaken is raised. Listeners then see QuestComplete first, while the path still
        /// records QuestTaken before QuestComplete.
        /// </summary>
        private void Take(Quest quest)
        {
            Taken.Add(quest.Id);
            if (quest.StartAction != null)
            {
                quest.StartAction.Invoke(quest, this, false);
            }
            _pve.Map.Path.AddEvent(new QuestTaken(quest.Id));
            Modified();
            CheckCompletion(quest);
            if (QuestTaken != null)
            {
                QuestTaken(quest.Id);
            }
        }

        private void CheckCompletion(Quest quest)
        {
            var complete = quest.CompleteCondition != null &&
                           quest.CompleteCondition.Invoke(quest, this, false);
            // special case for endless tutorial
            if (!complete && Quest.IsTutorial(quest.Id))
            {
                var buildings = new[]
                {
                    _context.Config.Building[SpecialBuilding.Hq].Id
                };
                // Any tutorial quest also completes once CountBuilding, given the Hq building id
                // and argument 3, returns more than zero.
                if (_context.CountBuilding(buildings, 3) > 0)
                {
                    complete = true;
                }
            }
            if (complete)
            {
                Complete(quest);
            }
        }

        private void Complete(Quest quest)
        {
            Completed.Add(quest.Id);
            _pve.Map.Path.AddEvent(new QuestComplete(quest.Id));
            Taken.Remove(quest.Id);
            States.Remove(quest.Id);
            var res = quest.Reward;
            // Ship and Base pay the reward at once and Fake pays nothing. Delayed parks the id in
            // Collectable until CollectReward. Other values pay nothing.
            switch (quest.RewardType)
            {
                case RewardType.Ship:
                    _pve.Map.Ship.AddResources(res);
                    break;
                case RewardType.Base:
                    _context.AddResource(ref res, true);
                    break;
                case RewardType.Fake:
                    break;
                case RewardType.Delayed:
                    Collectable.Add(quest.Id);
                    break;
            }
            Modified();
            if (QuestComplete != null)
            {
                QuestComplete(quest.Id);
            }
            // Scanning again lets quests whose start conditions now hold be taken in the same
            // call.
            CheckConditions();
        }

        private void TreasurePicked(Vector point, PveTreasure treasure)
        {
            CheckConditions();
        }

        /// <summary>
        /// For each taken quest with a KillCountCondition, the defeated count of its monster goes
        /// to Utils.Increase on States. Quest ids missing from the config are skipped by the null
        /// check.
        /// </summary>
        private void MonsterDefeated(Vector point, PveFight fight)
        {
            foreach (var id in Taken)
            {
                var condition = _context.Config.Quest[id]?.CompleteCondition as KillCountCondition;
                if (condition == null)
                {
                    continue;
                }
                foreach (var pair in fight.Monsters)
                {
                    if (pair.Key != condition.Monster)
                    {
                        continue;
                    }
                    Utils.Increase(States, id, pair.Value);
                    Modified();
                    break;
                }
            }
            // Conditions are checked only after the loop over Taken, so completions that remove
            // ids from Taken happen outside that enumeration.
            CheckConditions();
        }

        /// <summary>
        /// Each WorkCondition quest keeps one bit per listed work. With Works [a, b, c], finishing
        /// c sets bit 1 &lt;&lt; 2 = 4, turning a state of 1 into 5. Only the first matching index
        /// is marked per event.
        /// </summary>
        private void WorkCompleted(Vector point, PveWork work)
        {
            foreach (var id in Taken)
            {
                var condition = _context.Config.Quest[id]?.CompleteCondition as WorkCondition;
                if (condition == null)
                {
                    continue;
                }
                for (var i = 0; i < condition.Works.Length; ++i)
                {
                    if (condition.Works[i] != work.Name)
                    {
                        continue;
                    }
                    var mask = 1 << i;
                    int state;
                    if (States.TryGetValue(id, out state))
                    {
                        States[id] = state | mask;
                    }
                    else
                    {
                        States.Add(id, mask);
                    }
                    Modified();
                    break;
                }
            }
            CheckConditions();
        }

        /// <summary>
        /// A quest is ignored once any of its descendants is taken or completed, so an earlier
        /// quest is not started after its chain has moved past it.
        /// </summary>
        private bool ShouldIgnore(int id)
        {
            var childrenIds = _context.Config.Quest[id].Descendants;
            foreach (var child in childrenIds)
            {
                if (Taken.Contains(child) || Completed.Contains(child))
                {
                    return true;
                }
            }
            return false;
        }

        private void CellRevealed(global::Common.Geometry.Vector cell)
        {
            CheckConditions();
        }
    }
}
