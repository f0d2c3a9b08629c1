/*
 * Turns gameplay, economy, battle, UI and device events into analytics events: each public entry
 * point builds a string dictionary and hands it to Share.Statistic, usually under a fixed event
 * name. Subscribe wires city resource changes and quest completion to handlers and, on its first
 * call only, hooks payment, league and clan changes and schedules the FPS reports and the
 * self-repeating Regular poll. The static fields carry state between calls, such as the last seen
 * level, online-time bucket, world-trip counters and pending notification id. The shared helpers
 * AddTime and AddHq put common fields into most events, and large values are reported as log-scale
 * buckets through Time, ResN and AddRating rather than raw numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Geometry;
using BelriNex.Client.Net;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Model.Pve;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Ui.Battle;
using BelriNex.Unity.Game.Ui.Pve;
using UnityEngine;
using Unity.GameEngine;
using Unity.Social;
using Unity.Utils;
using ClanService = BelriNex.Client.Net.ClanService;

namespace BelriNex.Unity.Game
{
    public static class StatisticUtils
    {
        /// <summary>
        /// Guards the one-time part of Subscribe, so the global client handlers and the timed
        /// callbacks are registered once even when Subscribe runs again for another city.
        /// </summary>
        private static bool _subscribed;
        /// <summary>
        /// User whose quest event Subscribe attached to; Unsubscribe detaches from this same object
        /// even if Share.Client.User has changed since, so Unsubscribe must follow a Subscribe or
        /// this is still null.
        /// </summary>
        private static User _lastUser;
        /// <summary>
        /// Index into the label table in Fps; each of the five scheduled Fps calls advances it by
        /// one, so labels 1, 3, 10, 30 and 60 match the delays when the calls fire in delay order.
        /// </summary>
        private static int _fps;
        /// <summary>
        /// Time of the first town-hall upgrade purchase, set in Upgrade and used as the t_HQ_upd
        /// minutes by GotoWorld, ExploreSky and ArmyPickupClose.
        /// </summary>
        private static DateTime _hqUpgrade;
        /// <summary>
        /// Start of the current world trip, set by GotoWorld and read by HomeFromWorld for
        /// t_campaign.
        /// </summary>
        private static DateTime _gotoWorld;
        /// <summary>
        /// Gems spent since the last GotoWorld, summed in ResourcesChanged and reported by
        /// HomeFromWorld.
        /// </summary>
        private static int _gemsOnMap;
        /// <summary>
        /// Reveal calls since the last GotoWorld, counted even for positions that Reveal does not
        /// report.
        /// </summary>
        private static int _revealed;
        /// <summary>
        /// Pending notification id; -1 means none, and SceneChange sends the event and restores -1.
        /// </summary>
        private static int _notificationClicked = -1;
        /// <summary>
        /// Last online-time bucket seen by Regular, so each bucket is considered once.
        /// </summary>
        private static int _prevLogPlay;
        /// <summary>
        /// Last user level seen by Regular; starting at 0 lets the first poll record the level
        /// without sending an event.
        /// </summary>
        private static int _prevLevel;
        /// <summary>
        /// Last building index passed to Moved; -1 lets index 0 through on the first call, and
        /// repeats of the same index are dropped.
        /// </summary>
        private static int _prevMoved = -1;
        private static int _counterVideoPerPlayer;
        /// <summary>
        /// Last internet reachability value seen by Lag; -1 marks that no value has been recorded
        /// yet.
        /// </summary>
        private static int _prevInet = -1;
        /// <summary>
        /// Last tip quest id passed to TipClick, used to drop consecutive clicks on the same tip.
        /// </summary>
        private static int _prevClick;

        /// <summary>
        /// Attaches resource and quest handlers for the given city every time, but the client-wide
        /// handlers and timers only on the first call; pair each call with Unsubscribe on the same
        /// city before subscribing again, or ResourcesChanged is attached twice.
        /// </summary>
        public static void Subscribe(City city)
        {
            var res = city.Resources;
            res.Changed += ResourcesChanged;
            _lastUser = Share.Client.User;
            var q = _lastUser.Pve.Quests;
            q.QuestComplete += QuestComplete;
            if (!_subscribed)
            {	
                Share.Client.Payment += Payment;
                Share.Client.LeagueChanged += LeagueChanged;
                // Five one-shot Fps calls at 1, 3, 10, 30 and 60 minutes; their count must match
                // the five labels in Fps, or _fps would index past the table.
                Share.ClientContext.Enqueue(Fps, TimeSpan.FromSeconds(60));
                Share.ClientContext.Enqueue(Fps, TimeSpan.FromMinutes(3));
                Share.ClientContext.Enqueue(Fps, TimeSpan.FromMinutes(10));
                Share.ClientContext.Enqueue(Fps, TimeSpan.FromMinutes(30));
                Share.ClientContext.Enqueue(Fps, TimeSpan.FromMinutes(60));
                Share.Client.Clan.ClanChanged += ClanChanged;
				// Starts the Regular poll; Regular enqueues itself again, so this single call
				// keeps it running every 10 seconds.
				Share.ClientContext.Enqueue(Regular, TimeSpan.FromSeconds(10));
                _subscribed = true;
            }
        }

        /// <summary>
        /// Polls every 10 seconds for changes in the online-time bucket and the user level, sends
        /// an event on each change that passes its filter, then reschedules itself.
        /// </summary>
        private static void Regular()
        {
            var onlineLog = OnlineLog();
            if (_prevLogPlay != onlineLog)
            {
                // Buckets below 100 are skipped and only every tenth one is sent; with 24 buckets
                // per natural-log step, bucket 100 is reached at about e^(100/24) ≈ 64 seconds
                // online, and each later event is about e^(10/24) ≈ 1.52 times the previous time.
                if (onlineLog >= 100 && onlineLog%10 == 0)
                {
                    var dict = new Dictionary<string, string>();
                    AddTime(dict);
                    AddHq(dict);
                    var evtName = "t_log_play_" + onlineLog;
                    Share.Statistic.SendEvent(evtName, dict, true);
                }
                _prevLogPlay = onlineLog;
            }
            var myLevel = Share.User.Level;
            if (_prevLevel != myLevel)
            {
                // Level 1 and the first poll after start are not reported; with _prevLevel 0 at
                // start, a user already at level 7 only records 7, and a later rise to 8 sends
                // xplevel_8_reached.
                if (myLevel > 1 && _prevLevel != 0)
                {
                    var dict = new Dictionary<string, string>();
                    AddTime(dict);
                    AddHq(dict);
                    // Resource amounts go through ResN, so 999 gems is sent as 30 and 0 gems as 0.
                    dict["gems"] = ResN(Share.City.Resources.Value[ResourceId.Gems]);
                    dict["gold"] = ResN(Share.City.Resources.Value[ResourceId.Gold]);
                    dict["steam"] = ResN(Share.City.Resources.Value[ResourceId.Steam]);
                    var evtName = "xplevel_" + myLevel + "_reached";
                    Share.Statistic.SendEvent(evtName, dict, true);
                    FirebaseAdapter.OnLevelUp(myLevel);
                }
                _prevLevel = myLevel;
            }
            Share.ClientContext.Enqueue(Regular, TimeSpan.FromSeconds(10));
        }

        /// <summary>
        /// Handles the client clan change event, choosing clan_join or clan_dismiss from whether
        /// the user's clan is valid after the change.
        /// </summary>
        private static void ClanChanged()
        {
            var dict = new Dictionary<string, string>();
            AddTime(dict);
            AddHq(dict);
            if(Share.User.Clan.Valid)
                Share.Statistic.SendRepeatingEvent("clan_join", dict, true, true);
            else
                Share.Statistic.SendRepeatingEvent("clan_dismiss", dict, true, true);
        }

        /// <summary>
        /// Runs once per scheduled delay; slot 0 of the graphics FPS data is reported as fps_home
        /// (and fed to HdManager) and slot 1 as fps_battle, each only after more than 100 frames
        /// were recorded.
        /// </summary>
        private static void Fps()
        {
            // Post-increment reads the current label then advances; the first call yields "1", the
            // fifth "60".
            var time = new[] { 1, 3, 10, 30, 60 }[_fps++].ToString();
            var data = Share.Graphics.Fps.Data(0);
            if (data != null && data.Frames > 100)
            {
                var dict = new Dictionary<string, string>();
                AddHq(dict);
                AddTime(dict);
                dict["timestamp"] = time;
                dict["fps"] = ((int)data.Fps).ToString();
                // Lag values are scaled by 600 and capped at 500 before truncation, so 0.5 gives
                // 300 and anything from about 0.834 upward gives 500.
                dict["lag1"] = ((int)Math.Min(500f, data.Lag1s * 600f)).ToString();
                dict["lag05"] = ((int)Math.Min(500f, data.Lag05s * 600f)).ToString();
                dict["lag02"] = ((int)Math.Min(500f, data.Lag02s * 600f)).ToString();
                Share.Statistic.SendRepeatingEvent("fps_home", dict, false, false);
                HdManager.Fps((int)data.Fps);
            }
            data = Share.Graphics.Fps.Data(1);
            if (data != null && data.Frames > 100)
            {
                var dict = new Dictionary<string, string>();
                AddTime(dict);
                dict["timestamp"] = time;
                dict["fps"] = ((int)data.Fps).ToString();
                dict["lag1"] = ((int)Math.Min(500f, data.Lag1s * 600f)).ToString();
                dict["lag05"] = ((int)Math.Min(500f, data.Lag05s * 600f)).ToString();
                dict["lag02"] = ((int)Math.Min(500f, data.Lag02s * 600f)).ToString();
                Share.Statistic.SendRepeatingEvent("fps_battle", dict, false, false);
            }
        }

        /// <summary>
        /// Undoes the per-city part of Subscribe; the client-wide handlers and timers stay in
        /// place, matching the one-time guard.
        /// </summary>
        public static void Unsubscribe(City city)
        {
            var res = city.Resources;
            res.Changed -= ResourcesChanged;
            // Uses the stored user rather than the current one, so the handler comes off the
            // object it was added to.
            var q = _lastUser.Pve.Quests;
            q.QuestComplete -= QuestComplete;
        }

        /// <summary>
        /// Tutorial quests are ignored; other completions send the quest's configured name, looked
        /// up by id.
        /// </summary>
        private static void QuestComplete(int q)
        {
            if (!Quest.IsTutorial(q))
            {
                var dict = new Dictionary<string, string>();
                AddTime(dict);
                dict["quest"] = Share.ConfigCity.Quest[q].Name;
                Share.Statistic.SendRepeatingEvent("quest_complete", dict, false, false);
            }
        }

        /// <summary>
        /// Called directly when a quest reward is taken; unlike QuestComplete it has no tutorial
        /// filter.
        /// </summary>
        public static void QuestRewardCollected(int q)
        {
            var dict = new Dictionary<string, string>();
            AddTime(dict);
            dict["quest"] = Share.ConfigCity.Quest[q].Name;
            Share.Statistic.SendRepeatingEvent("quest_reward", dict, false, false);
        }

        private static DateTime NextOnlineLog()
        {
            return DateTime.UtcNow;
        }

        private static void LogOnline()
        {
            var dict = new Dictionary<string, string>();
            AddTime(dict);
            Share.Statistic.SendRepeatingEvent("t_log_play_N", dict, false, false);
        }

        /// <summary>
        /// Adds the town hall level as hq_lvl, computed from the current city's buildings.
        /// </summary>
        private static void AddHq(Dictionary<string, string> dict)
        {
            dict["hq_lvl"] = BuildingsUtils.HqLevel(Share.City.Buildings).ToString();
        }
        private static void AddLevel(Dictionary<string, string> dict)
        {
            dict["level"] = Share.User.Level.ToString();
        }
        /// <summary>
        /// n_pvp is the total of attack victories and losses, so a player with 12 wins and 5 losses
        /// sends 17.
        /// </summary>
        private static void AddNPvp(Dictionary<string, string> dict)
        {
            dict["n_pvp"] = (Share.User.Statistics[StatisticId.AttackVictories] + Share.User.Statistics[StatisticId.AttackLooses]).ToString();
        }
        /// <summary>
        /// n_pve is the same total for PvE attacks.
        /// </summary>
        private static void AddNPve(Dictionary<string, string> dict)
        {
            dict["n_pve"] = (Share.User.Statistics[StatisticId.PveAttackVictories] + Share.User.Statistics[StatisticId.PveAttackLooses]).ToString();
        }
        /// <summary>
        /// Adds the two time fields nearly every event carries: calendar day since registration and
        /// the online-time bucket.
        /// </summary>
        public static void AddTime(Dictionary<string, string> dict)
        {
            dict["n_day"] = NDay().ToString();
            dict["t_log_play"] = OnlineLog().ToString();
        }
        /// <summary>
        /// Rating is sent as 10·log10, so 1000 becomes 30 and 3162 becomes 35.
        /// </summary>
        private static void AddRating(Dictionary<string, string> dict)
        {
            dict["rating"] = ((int)(10 * Math.Log10(Share.User.Rating))).ToString();
        }
        private static void AddPveLevel(Dictionary<string, string> dict)
        {
            dict["pve"] = Share.User.Statistics[StatisticId.PveStars].ToString();
        }
        /// <summary>
        /// Maps seconds to a log bucket: ln(seconds)·24 truncated, so 60 s gives 98 and 3600 s
        /// gives 196; also used by Attacked for the max_ago field.
        /// </summary>
        public static int Time(double seconds)
        {
            return (int)(Math.Log(seconds) * 24);
        }
        /// <summary>
        /// Online seconds are the server-side total plus the time since this session started, then
        /// bucketed with Time.
        /// </summary>
        public static int OnlineLog()
        {
            return Time(Share.User.Statistics[StatisticId.Online] + (DateTime.UtcNow - Share.StartTime).TotalSeconds);
        }
        /// <summary>
        /// Whole days between registration and the user's current time, plus one, so the
        /// registration day is day 1 and 36 hours later is day 2.
        /// </summary>
        public static int NDay()
        {
            return (int)(Share.User.Now - Share.User.Registered).TotalDays + 1;
        }

        /// <summary>
        /// Log bucket for amounts: 10·log10(cnt+1) truncated; the +1 keeps 0 at 0, 9 gives 10 and
        /// 999 gives 30.
        /// </summary>
        private static string ResN(long cnt)
        {
            return ((int)(10 * Math.Log10(cnt + 1))).ToString();
        }

        /// <summary>
        /// Sends liga_ followed by the configured name of the user's current league, with rating
        /// and PvP totals.
        /// </summary>
        private static void LeagueChanged()
        {
            var dict = new Dictionary<string, string>();
            var league = Share.ConfigCity.Raid.Leagues[Share.User.League].Name;
            AddTime(dict);
            AddHq(dict);
            AddNPvp(dict);
            AddRating(dict);
            Share.Statistic.SendRepeatingEvent("liga_" + league, dict, false, false);
        }

        /// <summary>
        /// Handles every resource change of the subscribed city: positive changes send
        /// &lt;resource&gt;_get, and negative gem changes also send gems_spent and add to the
        /// world-trip gem total.
        /// </summary>
        private static void ResourcesChanged(ResourceId res, int count, ResourceChangeReason reason)
        {
            var reas = reason.ToString();
            if (reas.StartsWith("Immediate"))
                reas = "I" + reas.Substring(9);
            if(count > 0)
            {
                var dict = new Dictionary<string, string>();
                // Gems are reported as the exact amount, other resources as a ResN bucket, so +500
                // gold is sent as 27.
                dict["num"] = res == ResourceId.Gems ? count.ToString() : ResN(count);
                dict["res"] = res.ToString();
                AddHq(dict);
                dict["source"] = reas;
                Share.Statistic.SendRepeatingEvent(res.ToString().ToLower() + "_get", dict, false, false);
            }
            if(res == ResourceId.Gems && count < 0)
            {
                // count is negative here, so negating it adds the spent amount; this total is
                // reset only by GotoWorld.
                _gemsOnMap += -count;
                var dict = new Dictionary<string, string>();
                dict["spent"] = (-count).ToString();
                AddHq(dict);
                AddTime(dict);
                dict["left"] = Share.City.Resources.Value[ResourceId.Gems].ToString();
                dict["source"] = reas;
                Share.Statistic.SendRepeatingEvent("gems_spent", dict, false, false);
            }
        }

        /// <summary>
        /// Handles a client payment; items not found in the shop config are dropped without an
        /// event. The same dictionary is sent under purchase and purchase_&lt;item&gt;, plus
        /// purchase_1st when the user's payment list holds one entry.
        /// </summary>
        public static void Payment(Payment payment)
        {
            var dict = new Dictionary<string, string>();
            var good = Share.ConfigCity.Shop.FindGood(payment.ItemId);
            if (!good.HasValue)
                return;
            AddHq(dict);
            AddTime(dict);
            var gems = Share.City.Resources.Value[ResourceId.Gems];
            // left subtracts the good's amount from the current gem balance and is keeps the
            // balance itself, so 500 gems and an 80-gem good give left 420 and is 500.
            dict["left"] = (gems - good.Value.Amount).ToString();
            dict["is"] = gems.ToString();
            dict["total"] = Share.User.Statistics[StatisticId.SpentGems].ToString();
            dict["league"] = Share.ConfigCity.Raid.Leagues[Share.User.League].Name;
            AddRating(dict);
            dict["name"] = payment.ItemId;
            AddPveLevel(dict);
            Share.Statistic.SendRepeatingEvent("purchase", dict, false, false);
            Share.Statistic.SendRepeatingEvent("purchase_" + payment.ItemId, dict, false, false);
            if(Share.User.Payments.Count == 1)
            {
                Share.Statistic.SendRepeatingEvent("purchase_1st", dict, false, false);
            }
            FirebaseAdapter.OnPayment(good.Value.Amount);
        }

        /// <summary>
        /// Sends the player's answer to the rating prompt along with level, rating and battle
        /// totals.
        /// </summary>
        public static void RateMe(string answer)
        {
            var dict = new Dictionary<string, string>();
            AddHq(dict);
            AddTime(dict);
            AddRating(dict);
            AddLevel(dict);
            AddNPvp(dict);
            AddNPve(dict);
            dict["answer"] = answer;
            Share.Statistic.SendRepeatingEvent("RateMe", dict, false, true);
        }

        /// <summary>
        /// Reports a town hall upgrade to the level after the current one, with the cost of that
        /// level and lifetime gold and steam received as ResN buckets; also forwards the new level
        /// to Firebase.
        /// </summary>
        public static void HqUpgrade(Building bld)
        {
            var level = bld.Level + 1;
            var dict = new Dictionary<string, string>();
            dict["cost"] = bld.Description.Level(bld.Level + 1).Cost.Value.ToString();
            AddTime(dict);
            dict["steam_get"] = ResN(Share.User.Statistics[StatisticId.ReceivedSteam]);
            dict["gold_get"] = ResN(Share.User.Statistics[StatisticId.ReceivedGold]);
            AddNPvp(dict);
            AddNPve(dict);
            Share.Statistic.SendEvent("HQ_" + level, dict, false);

            FirebaseAdapter.OnEvent("HqUpgrade", new Dictionary<string, string>() { { "level", level.ToString() } });
        }

        /// <summary>
        /// Skipped during the tutorial and in the editor; clan war battles (positive points) send
        /// clanwarbattle, other battles send the PvE or PvP start event with resource buckets and
        /// search wait times.
        /// </summary>
        public static void BattleStart(int maxSearch, int avgSearch, int clanWarPoints)
        {
            if(QuestsUtils.InTutorial() || Share.IsEditor)
                return;

            var dict = new Dictionary<string, string>();
            AddHq(dict);
            AddTime(dict);
            if (clanWarPoints > 0)
            {
                dict["level"] = Share.User.Level.ToString();
                dict["points"] = clanWarPoints.ToString();
                Share.Statistic.SendRepeatingEvent("clanwarbattle", dict, true, true);
            }
            else
            {
                dict["steam_left"] = ResN(Share.City.Resources.Value[ResourceId.Steam]);
                dict["gold_left"] = ResN(Share.City.Resources.Value[ResourceId.Gold]);
                AddNPvp(dict);
                AddNPve(dict);
                var bs = Share.PrimaryScenes.BattleScene;
                // The PvE level id is read from the battle scene, so this runs only while that
                // scene holds the battle being started.
                if (bs.Battle.Pve)
                    dict["pve_level"] = bs.PveLevel.Id.ToString();
                dict["maxWait"] = maxSearch.ToString();
                dict["avgWait"] = avgSearch.ToString();
                Share.Statistic.SendRepeatingEvent(bs.Battle.Pve ? "pve_batle_start" : "pvp_batle_start", dict, false, false);
                // The extra 1st_ event is sent when the battle scene marks this battle as its
                // first, using the same dictionary.
                if (bs.First)
                    Share.Statistic.SendEvent(bs.Battle.Pve ? "1st_pve_batle_start" : "1st_pvp_batle_start", dict, false);
            }
        }

        /// <summary>
        /// Mirrors BattleStart for the end of a battle, adding unit weights, damage, stars and the
        /// resources from the battle summary.
        /// </summary>
        public static void BattleEnd(Battle battle)
        {
            if (QuestsUtils.InTutorial() || Share.IsEditor)
                return;

            var dict = new Dictionary<string, string>();
            AddHq(dict);
            AddTime(dict);
            // Unit totals are weighted sums of count times ShareUtils.Weight, and a null list is
            // sent as 0; two units of weight 5 plus three of weight 1 give 13.
            dict["unitsused"] = battle.Summary.UsedUnits == null ? "0" : ("" + battle.Summary.UsedUnits.Sum(u => u.Count * ShareUtils.Weight(u)));
            dict["unitswas"] = battle.Attacker.Weapons == null ? "0" : ("" + battle.Attacker.Weapons.Sum(u => u.Count * ShareUtils.Weight(u)));
            dict["damage"] = battle.Summary.Damage.ToString();
            if (battle.ClanWarPoints > 0)
            {
                dict["level"] = Share.User.Level.ToString();
                dict["points"] = battle.ClanWarPoints.ToString();
                dict["n_stars"] = battle.Summary.Stars.ToString();
                Share.Statistic.SendRepeatingEvent("clanwarbattleend", dict, true, true);
            }
            else
            {
                dict["n_stars"] = battle.Summary.Stars.ToString();
                dict["d_steam"] = ResN(battle.Summary.Resources[ResourceId.Steam]);
                dict["d_gold"] = ResN(battle.Summary.Resources[ResourceId.Gold]);
                AddNPvp(dict);
                AddNPve(dict);
                var bs = Share.PrimaryScenes.BattleScene;
                // Chosen by the battle's own Pve flag, while the level id still comes from the
                // battle scene.
                if (battle.Pve)
                    dict["pve_level"] = bs.PveLevel.Id.ToString();
                Share.Statistic.SendRepeatingEvent(battle.Pve ? "pve_batle_end" : "pvp_batle_end", dict, false, false);
                if (bs.First)
                    Share.Statistic.SendEvent(battle.Pve ? "1st_pve_batle_end" : "1st_pvp_batle_end", dict, false);
            }
        }

        public static string UserId()
        {
            return Share.User.Id.ToString();
        }

        /// <summary>
        /// Sends one moved event per building index; dragging the same building repeatedly sends
        /// only the first.
        /// </summary>
        public static void Moved(BuildingDescription desc, int index)
        {
            if(index == _prevMoved)
                return;
            _prevMoved = index;
            var dict = new Dictionary<string, string>();
            AddHq(dict);
            AddTime(dict);
            dict["name"] = desc.Name;
            Share.Statistic.SendRepeatingEvent("moved", dict, true, true);
        }

        /// <summary>
        /// During the tutorial a single tutorial_build_&lt;name&gt;_start event with one move field
        /// is sent; otherwise build_&lt;name&gt; with the level 1 price and resource type.
        /// </summary>
        public static void Build(BuildingDescription desc, bool moved)
        {
            if (QuestsUtils.InTutorial())
                Share.Statistic.SendEvent("tutorial_build_" + desc.Name + "_start", "move", !moved ? "0" : "1", true);
            else
            {
                var dict = new Dictionary<string, string>();
                AddHq(dict);
                AddTime(dict);
                dict["price"] = desc.Level(1).Cost.Value.ToString();
                dict["price_type"] = desc.Level(1).Cost.Resource.ToString();
                dict["moved"] = !moved ? "0" : "1";
                Share.Statistic.SendRepeatingEvent("build_" + desc.Name, dict, false, false);
            }
        }
        /// <summary>
        /// Description id 1 is handled as the town hall: from level 2 up it goes to HqUpgrade,
        /// below that it sends the first-upgrade event and stamps _hqUpgrade. Walls are not
        /// reported; other buildings send upgrade_build with the next level's cost.
        /// </summary>
        public static void Upgrade(Building bld, int cnt)
        {
            if (bld.DescriptionId == 1)
            {
                if (bld.Level >= 2)
                    HqUpgrade(bld);
                else
                {
                    Share.Statistic.SendEvent("1st_improve_town_hall_buy", true);
                    _hqUpgrade = DateTime.UtcNow;
                }
            }
            else if (bld.Description.SpecialType != SpecialBuilding.Wall)
            {
                var dict = new Dictionary<string, string>();
                AddHq(dict);
                AddTime(dict);
                dict["name"] = bld.Description.Name;
                dict["n_level"] = (bld.Level + 1).ToString();
                var cost = bld.Description.Level(bld.Level + 1).Cost;
                dict["price"] = cost.Value.ToString();
                dict["price_type"] = cost.Resource.ToString();
                AddNPvp(dict);
                AddNPve(dict);

                // cnt is added only when more than one building is upgraded at once.
                if (cnt > 1)
                {
                    dict["cnt"] = cnt.ToString();
                }

                Share.Statistic.SendRepeatingEvent("upgrade_build", dict, false, false);
            }
        }

        /// <summary>
        /// Reports a research step for a unit or spell with its actual research cost, the level
        /// being reached (learned level plus one) and the level of the building found by
        /// description id 5.
        /// </summary>
        public static void Research(IWeaponDescription desc)
        {
            var dict = new Dictionary<string, string>();
            AddHq(dict);
            AddTime(dict);
            dict["name"] = desc.Name;
            var cost = ShareUtils.GetActualResearchInfo(desc).ResearchCost;
            dict["price"] = cost.Value.ToString();
            dict["n_level"] = (ShareUtils.LearnedLevel(desc) + 1).ToString();
            AddNPvp(dict);
            AddNPve(dict);
            AddPveLevel(dict);
            var lab = Share.City.Buildings.FindByDescripitionId(5);
            dict["lab_lvl"] = lab.Level.ToString();
            var evtName = desc.Type == WeaponType.Unit ? "troops_upgrade" : "spell_upgrade";
            Share.Statistic.SendRepeatingEvent(evtName, dict, false, false);
        }

        /// <summary>
        /// Sends one order event per weapon with a nonzero count, named order_troops_&lt;name&gt;
        /// or order_spells_&lt;name&gt;, priced at the currently learned level.
        /// </summary>
        public static void Ordered(Dictionary<IWeaponDescription, int> ordered)
        {
            foreach (var w in ordered.Keys)
            {
                var cnt = ordered[w];
                if (cnt == 0)
                    continue;
                var dict = new Dictionary<string, string>();
                AddHq(dict);
                AddTime(dict);
                dict["name"] = w.Name;
                var learned = ShareUtils.LearnedLevel(w);
                dict["price"] = w.WeaponLevel(learned).Cost.Value.ToString();
                AddNPvp(dict);
                AddNPve(dict);
                dict["n_ordered"] = cnt.ToString();
                dict["unit_lvl"] = learned.ToString();
                AddPveLevel(dict);

                var evtName = w.Type == WeaponType.Unit ? "order_troops_" : "order_spells_";
                Share.Statistic.SendRepeatingEvent(evtName + w.Name, dict, false, false);
            }
        }

        /// <summary>
        /// Counts every reveal for the world-trip total, but only sends an event when the position
        /// is within distance 9 of (13, 13).
        /// </summary>
        public static void Reveal(Vector pos)
        {
            _revealed++;
            if (pos.DistanceTo(new Vector(13, 13)) > 9)
                return;
            var dict = new Dictionary<string, string>();
            AddHq(dict);
            AddTime(dict);
            dict["pos"] = pos.ToString();
            Share.Statistic.SendRepeatingEvent("reveal", dict, false, true);
        }

        /// <summary>
        /// Sends the touch count since the previous reset, which this call also resets; while a
        /// quest dialog is active the dialog id itself is the event name, otherwise the generic
        /// dialog event is used.
        /// </summary>
        public static void Dialog(string statId)
        {
            var dict = new Dictionary<string, string>();
            AddHq(dict);
            AddTime(dict);
            dict["id"] = statId;
            dict["touches"] = Share.UiEngine.GetTouchesAndReset().ToString();
            if (QuestsUtils.InDialog())
                Share.Statistic.SendEvent(statId, dict, true);
            else
                Share.Statistic.SendRepeatingEvent("dialog", dict, false, false);
        }

        /// <summary>
        /// Reports a PvE map fight at the given position as win or loose.
        /// </summary>
        public static void PveFightResult(Vector pos, PveFightResult result)
        {
            var dict = new Dictionary<string, string>();
            AddHq(dict);
            AddTime(dict);
            dict["pos"] = pos.ToString();
            dict["result"] = !result.Win ? "loose" : "win";
            Share.Statistic.SendRepeatingEvent("fight", dict, false, true);
        }

        /// <summary>
        /// Army weight on the ship includes clan units, and so does the weight left at base.
        /// </summary>
        public static void FlyOut(Vector to)
        {
            var dict = new Dictionary<string, string>();
            AddHq(dict);
            AddTime(dict);
            dict["ArmyWeight"] = (Share.User.Pve.Map.Ship.UnitsWeight + Share.User.Pve.Map.Ship.ClanUnitsWeight).ToString();
            dict["ArmyOnBase"] = (Share.City.Weapons.ProducedWeight(WeaponType.Unit) + Share.City.Weapons.ClanUnits.Weight).ToString();
            dict["to"] = to.ToString();
            Share.Statistic.SendRepeatingEvent("flyout", dict, false, true);
        }

        /// <summary>
        /// Reports a sky-map move with ship army weight, total areas revealed, both positions and a
        /// gold bucket.
        /// </summary>
        public static void SkyGoto(Vector from, Vector to)
        {
            var dict = new Dictionary<string, string>();
            AddHq(dict);
            AddTime(dict);
            dict["num_units_chosen"] = (Share.User.Pve.Map.Ship.UnitsWeight + Share.User.Pve.Map.Ship.ClanUnitsWeight).ToString();
            dict["n_areas_explored"] = Share.User.Statistics[StatisticId.PveRevealed].ToString();
            dict["from"] = from.ToString();
            dict["to"] = to.ToString();
            dict["gold_left"] = ResN(Share.City.Resources.Value[ResourceId.Gold]);
            Share.Statistic.SendRepeatingEvent("sky_goto", dict, false, true);
        }

        /// <summary>
        /// Closes a world trip: minutes since GotoWorld plus the gems and reveals counted since
        /// then; outside the tutorial the one-time 1st_home_return event is also sent.
        /// </summary>
        public static void HomeFromWorld()
        {
            var dict = new Dictionary<string, string>();
            AddHq(dict);
            AddTime(dict);
            dict["t_campaign"] = ((int)(DateTime.UtcNow - _gotoWorld).TotalMinutes).ToString();
            dict["gems_spent"] = _gemsOnMap.ToString();
            dict["n_areas_explored_last"] = _revealed.ToString();
            dict["n_areas_explored"] = Share.User.Statistics[StatisticId.PveRevealed].ToString();
            Share.Statistic.SendRepeatingEvent("home_return", dict, false, true);
            if(!QuestsUtils.InTutorial())
                Share.Statistic.SendEvent("1st_home_return", dict, false);
        }

        /// <summary>
        /// Opens a world trip: stamps the start time and zeroes the gem and reveal counters before
        /// reporting; must run before HomeFromWorld for t_campaign and the counters to cover the
        /// trip.
        /// </summary>
        public static void GotoWorld()
        {
            _gotoWorld = DateTime.UtcNow;
            _gemsOnMap = 0;
            _revealed = 0;
            var dict = new Dictionary<string, string>();
            AddHq(dict);
            AddTime(dict);
            dict["t_HQ_upd"] = ((int)(DateTime.UtcNow - _hqUpgrade).TotalMinutes).ToString();
            Share.Statistic.SendRepeatingEvent("goto_world", dict, false, true);
            if (!QuestsUtils.InTutorial())
                Share.Statistic.SendEvent("1st_goto_world", dict, false);
        }

        /// <summary>
        /// Sends only the one-time first-exploration event, and only outside the tutorial.
        /// </summary>
        public static void ExploreSky()
        {
            if (QuestsUtils.InTutorial())
                return;

            var dict = new Dictionary<string, string>();
            AddHq(dict);
            AddTime(dict);
            dict["t_HQ_upd"] = ((int)(DateTime.UtcNow - _hqUpgrade).TotalMinutes).ToString();
            Share.Statistic.SendEvent("1st_explore_sky", dict, false);
        }

        /// <summary>
        /// Reports how the army pickup screen was left and how many units were taken out of those
        /// available.
        /// </summary>
        public static void ArmyPickupClose(int taken, int available, string exitWay)
        {
            var dict = new Dictionary<string, string>();
            AddHq(dict);
            AddTime(dict);
            dict["t_HQ_upd"] = ((int)(DateTime.UtcNow - _hqUpgrade).TotalMinutes).ToString();
            dict["num_units_chosen"] = taken.ToString();
            dict["num_units_available"] = available.ToString();
            dict["exit_way"] = exitWay;
            Share.Statistic.SendRepeatingEvent("explore_sky_pve", dict, false, true);
            Share.Statistic.SendEvent("1st_explore_sky_pve", dict, false);
        }

        /// <summary>
        /// The three tutorial tap events share one pattern: the tutorial battle level is built into
        /// the event name, for example battle_2_island_tap.
        /// </summary>
        public static void PlantTap()
        {
            var dict = new Dictionary<string, string>();
            AddTime(dict);
            var battleLevel = QuestsUtils.TutorialBattleLevel();
            Share.Statistic.SendEvent("battle_" + battleLevel + "_island_tap", dict, true);
        }
        public static void PlantBattleTap()
        {
            var dict = new Dictionary<string, string>();
            AddTime(dict);
            var battleLevel = QuestsUtils.TutorialBattleLevel();
            Share.Statistic.SendEvent("battle_" + battleLevel + "_to_battle", dict, true);
        }
        public static void PlantBattleFromBaseTap()
        {
            var dict = new Dictionary<string, string>();
            AddTime(dict);
            var battleLevel = QuestsUtils.TutorialBattleLevel();
            Share.Statistic.SendEvent("battle_" + battleLevel + "_from_base", dict, true);
        }

        /// <summary>
        /// Summarises defences since the last visit; the success and breakthrough events are sent
        /// only when their count is positive, the rank message event always, and max_ago is
        /// bucketed with Time.
        /// </summary>
        public static void Attacked(int wins, int looses, int total, TimeSpan maxAgo)
        {
            var dict = new Dictionary<string, string>();
            AddTime(dict);
            AddHq(dict);
            AddNPvp(dict);
            AddNPve(dict);
            AddRating(dict);
            dict["wins"] = wins.ToString();
            dict["looses"] = looses.ToString();
            dict["total_delta"] = total.ToString();
            dict["max_ago"] = Time(maxAgo.TotalSeconds).ToString();
            if(wins > 0)
                Share.Statistic.SendRepeatingEvent("defence_success_message", dict, false, false);
            if(looses > 0)
                Share.Statistic.SendRepeatingEvent("defence_breakthrough_message", dict, false, false);
            Share.Statistic.SendRepeatingEvent("delta_rank_message_show", dict, false, false);
        }

        public static void AttackedClose(int wins, int looses, int total)
        {
            // nop
        }

        public static void InShop()
        {
            var dict = new Dictionary<string, string>();
            Share.Statistic.SendRepeatingEvent("in_shop", dict, true, true);
        }

        /// <summary>
        /// Sends the number of messages currently held in the global and clan chats.
        /// </summary>
        public static void ChatOpen()
        {
            var dict = new Dictionary<string, string>();
            AddTime(dict);
            AddHq(dict);
            dict["global_cnt"] = Share.Client.Chat.Messages.Count.ToString();
            dict["clan_cnt"] = Share.Client.Clan.Chat.Count.ToString();
            Share.Statistic.SendRepeatingEvent("chat_open", dict, true, true);
        }

        /// <summary>
        /// Same counts as ChatOpen plus how many messages were sent in each chat during the
        /// session.
        /// </summary>
        public static void ChatClose(int sentGlobal, int sentClan)
        {
            var dict = new Dictionary<string, string>();
            AddTime(dict);
            AddHq(dict);
            dict["global_cnt"] = Share.Client.Chat.Messages.Count.ToString();
            dict["clan_cnt"] = Share.Client.Clan.Chat.Count.ToString();
            dict["global_sent"] = sentGlobal.ToString();
            dict["clan_sent"] = sentClan.ToString();
            Share.Statistic.SendRepeatingEvent("chat_close", dict, true, true);
        }

        /// <summary>
        /// A skipped tutorial sends only skip; otherwise whether the camera was rotated and tilted.
        /// </summary>
        public static void CameraTutorialFinished(bool rotated, bool tilted, bool skip)
        {
            var dict = new Dictionary<string, string>();
            if (skip)
            {
                dict["skip"] = "true";
            }
            else
            {
                dict["rotate"] = rotated.ToString();
                dict["tilt"] = tilted.ToString();
            }

            Share.Statistic.SendRepeatingEvent("camera_tutorial_finish", dict, true, true);
        }

        /// <summary>
        /// Seconds since the last and the first of the given times, each capped at 300, so a first
        /// time ten minutes ago is sent as 300.
        /// </summary>
        public static void Disconnect(DateTime last, DateTime first)
        {
            var dict = new Dictionary<string, string>();
            var lastSec = (int)(DateTime.UtcNow - last).TotalSeconds;
            if (lastSec > 300) lastSec = 300;
            var firstSec = (int)(DateTime.UtcNow - first).TotalSeconds;
            if (firstSec > 300) firstSec = 300;
            dict["last"] = lastSec.ToString();
            dict["first"] = firstSec.ToString();
            Share.Statistic.SendRepeatingEvent("disconnect", dict, true, true);
        }

        /// <summary>
        /// fight is True only when a summary is given, and stars is added only then.
        /// </summary>
        public static void PvpBattleClosed(int searches, BattleSummary summary)
        {
            var dict = new Dictionary<string, string>();
            AddTime(dict);
            AddHq(dict);
            dict["searches"] = searches.ToString();
            dict["fight"] = (summary != null).ToString();
            if(summary != null)
                dict["stars"] = summary.Stars.ToString();
            Share.Statistic.SendRepeatingEvent("pvp_closed", dict, true, true);
        }

        /// <summary>
        /// Sends the scene change and then flushes a pending notification click, so a click
        /// recorded by NotificationClicked is reported on the next scene change.
        /// </summary>
        public static void SceneChange(string name)
        {
            var dict = new Dictionary<string, string>();
            AddTime(dict);
            dict["scene"] = name;
            Share.Statistic.SendRepeatingEvent("scene_change", dict, true, true);
            if(_notificationClicked != -1)
                DoNotificationClicked();
        }

        /// <summary>
        /// Only stores the id; the event is sent later by SceneChange.
        /// </summary>
        public static void NotificationClicked(int id)
        {
            _notificationClicked = id;
        }

        private static void DoNotificationClicked()
        {
            var dict = new Dictionary<string, string>();
            AddTime(dict);
            AddHq(dict);
            // Only the top eight bits of the id are sent, so 0x05000123 is reported as 5.
            dict["id"] = (_notificationClicked >> 24).ToString();
            Share.Statistic.SendRepeatingEvent("notification_clicked", dict, true, true);
            _notificationClicked = -1;
        }

        /// <summary>
        /// The offer code is used in the event name with colons turned into underscores, so a:b
        /// becomes offer_a_b_1show; wid is added only for a positive weapon id.
        /// </summary>
        public static void OfferStart(SpecialOffer offer)
        {
            var dict = new Dictionary<string, string>();
            AddTime(dict);
            AddHq(dict);
            dict["type"] = offer.Type.ToString();
            dict["id"] = offer.StringCode;
            if (offer.WeaponId > 0)
                dict["wid"] = offer.WeaponId.ToString();
            Share.Statistic.SendRepeatingEvent("offer_" + offer.StringCode.Replace(':', '_') + "_1show", dict, true, true);
        }

        /// <summary>
        /// Purchases with a zero or negative cost send no event.
        /// </summary>
        public static void OfferBuy(SpecialOffer offer, int cost)
        {
            if (cost <= 0)
                return;
            var dict = new Dictionary<string, string>();
            AddTime(dict);
            AddHq(dict);
            dict["type"] = offer.Type.ToString();
            dict["id"] = offer.StringCode;
            dict["cost"] = cost.ToString();
            if (offer.WeaponId > 0)
                dict["wid"] = offer.WeaponId.ToString();
            Share.Statistic.SendRepeatingEvent("offer_buy", dict, true, true);
        }
        
        /// <summary>
        /// With no user or an invalid user id the exit event is still sent, but with an empty
        /// dictionary.
        /// </summary>
        public static void Exit()
        {
            var dict = new Dictionary<string, string>();
            if (Share.User != null)
            {
                if(Share.User.Id.Valid)
                {
                    AddTime(dict);
                    AddHq(dict);
                    // Shield time left is rounded down to whole hours plus one, so 90 minutes
                    // gives 2 and an expired shield gives 0.
                    dict["shield"] = Share.User.Shield <= Share.User.Now ? "0" : ((int)(Share.User.Shield - Share.User.Now).TotalHours + 1).ToString();
                    dict["workers"] = Share.City.Workers.Total.ToString();
                    dict["freeworkers"] = Share.City.Workers.Available.ToString();
                    // Minutes until the next worker frees up, capped at 500.
                    dict["willfree"] = Math.Min(500, (int)Share.City.Workers.NearestAvailable.TotalMinutes).ToString();
                    dict["gold"] = Share.City.Resources.Value[ResourceId.Gold].ToString();
                    dict["steam"] = Share.City.Resources.Value[ResourceId.Steam].ToString();
                    dict["gems"] = Share.City.Resources.Value[ResourceId.Gems].ToString();
                    dict["units"] = Share.City.Weapons.ProducedWeight(WeaponType.Unit).ToString();
                    dict["rotation"] = CameraUtilsEx.DeltaRotationAbs(10000).ToString();
                    dict["tilt"] = CameraUtilsEx.DeltaTiltAbs(10000).ToString();
                    dict["zoom"] = CameraUtilsEx.DeltaZoom(10000).ToString();
                }
            }
            Share.Statistic.SendRepeatingEvent("exit", dict, true, true);
        }

        /// <summary>
        /// Sends the new user id, with a leading 1. removed, so 1.42 is sent as 42.
        /// </summary>
        public static void Switched()
        {
            var dict = new Dictionary<string, string>();
            var userId = Share.User.Id.ToString();
            dict["newid"] = !userId.StartsWith("1.") ? userId : userId.Substring(2);
            Share.Statistic.SendRepeatingEvent("switch", dict, true, true);
        }

		public static void ShowAdIcon(int buttonId) {
			var dict = new Dictionary<string, string>();
			dict["buttonID"] = buttonId.ToString();
			// When there is no client the town hall level is sent as 0 instead of reading the
			// city.
			dict["HQ_lvl"] = Share.Client == null ? "0" : BuildingsUtils.HqLevel(Share.City.Buildings).ToString();
			Share.Statistic.SendRepeatingEvent("adButtonAppear", dict, true, true);
		}

		public static void ClickAdIcon(int buttonId) {
			var dict = new Dictionary<string, string>();
			dict["buttonID"] = buttonId.ToString();
			Share.Statistic.SendRepeatingEvent("adStarted", dict, true, true);
		}

        /// <summary>
        /// Adds the shared time fields to an existing dictionary in place.
        /// </summary>
        public static void PatchData(string eventName, Dictionary<string, string> data)
        {
            AddTime(data);
        }

        /// <summary>
        /// The price key is built from the lower-cased resource name, so a gold cost is stored
        /// under gold_price.
        /// </summary>
        public static void RemoveObstacle(Obstacle obs)
        {
            var dict = new Dictionary<string, string>();
            AddTime(dict);
            AddHq(dict);
            var cost = obs.Description.CollectCost;
            dict[cost.Resource.ToString().ToLowerInvariant() + "_price"] = cost.Value.ToString();
            Share.Statistic.SendRepeatingEvent("island_remove", dict, true, true);
        }

        /// <summary>
        /// Sends rotated=1 or returned=1, never both.
        /// </summary>
        public static void Camera(bool rotated)
        {
            var dict = new Dictionary<string, string>();
            AddTime(dict);
            if (rotated)
                dict["rotated"] = "1";
            else
                dict["returned"] = "1";
            Share.Statistic.SendRepeatingEvent("camera", dict, true, true);
        }

        /// <summary>
        /// Reports the given level and star count under the zorgs event.
        /// </summary>
        public static void ZorgsAttack(int fakeLevel, int stars)
        {
            var dict = new Dictionary<string, string>();
            AddTime(dict);
            AddHq(dict);
            dict["level"] = fakeLevel.ToString();
            dict["stars"] = stars.ToString();
            Share.Statistic.SendRepeatingEvent("zorgs", dict, true, true);
        }

        /// <summary>
        /// Reports a building that could not be placed, its cost and the ok flag as 0 or 1.
        /// </summary>
        public static void CantBuild(Description bld, int cost, bool ok)
        {
            var dict = new Dictionary<string, string>();
            AddTime(dict);
            AddHq(dict);
            dict["building"] = bld.Name;
            dict["cost"] = cost.ToString();
            dict["ok"] = !ok ? "0" : "1";
            Share.Statistic.SendRepeatingEvent("cantbuild", dict, true, true);
        }

        /// <summary>
        /// Consecutive clicks on the same tip send only one event.
        /// </summary>
        public static void TipClick(int tipQuestId)
        {
            if (_prevClick == tipQuestId)
                return;
            _prevClick = tipQuestId;
            var dict = new Dictionary<string, string>();
            AddTime(dict);
            dict["quest"] = tipQuestId.ToString();
            Share.Statistic.SendRepeatingEvent("tipClick", dict, true, true);
        }

        /// <summary>
        /// Sends the achievement both by enum name and by its numeric value.
        /// </summary>
        public static void Achievement(AchievementId id)
        {
            var dict = new Dictionary<string, string>();
            AddTime(dict);
            AddHq(dict);
            dict["name"] = id.ToString();
            dict["id"] = ((int)id).ToString();
            Share.Statistic.SendRepeatingEvent("achievement", dict, true, true);
        }

        public static void ShopCategory(string category)
        {
            var dict = new Dictionary<string, string>();
            AddTime(dict);
            dict["name"] = category;
            Share.Statistic.SendRepeatingEvent("shopcat", dict, true, true);
        }

        /// <summary>
        /// percent uses integer division of weight over capacity, so 45 of 60 gives 75; the
        /// capacity is the ship's room for the ship army and the city's unit capacity otherwise.
        /// </summary>
        public static void PveStartBattle(bool shipArmy)
        {
            var dict = new Dictionary<string, string>();
            AddTime(dict);
            dict["ship"] = !shipArmy ? "0" : "1";
            int weight, percent;
            if (shipArmy)
            {
                weight = Share.User.Pve.Map.Ship.UnitsWeight;
                percent = 100 * weight / PveScene.GetMyShipConfig().Room;
            }
            else
            {
                weight = Share.City.Weapons.ProducedWeight(WeaponType.Unit);
                percent = 100 * weight / Share.City.Buildings.WeaponCapacity(WeaponType.Unit);
            }
            dict["weight"] = weight.ToString();
            dict["percent"] = percent.ToString();
            Share.Statistic.SendRepeatingEvent("pvestart", dict, true, true);
        }

        public static void Replay(bool isDefence, int stars, int damage)
        {
            var dict = new Dictionary<string, string>();
            AddTime(dict);
            AddHq(dict);
            dict["defence"] = !isDefence ? "0" : "1";
            dict["stars"] = stars.ToString();
            dict["damage"] = damage.ToString();
            Share.Statistic.SendRepeatingEvent("watch_replay", dict, true, true);
        }

        /// <summary>
        /// Reports a lag with seconds since login and the current reachability; inetChanged is 1
        /// only when reachability differs from the previous call, never on the first call.
        /// </summary>
        public static void Lag(TimeSpan fromLogin)
        {
            var dict = new Dictionary<string, string>();
            AddTime(dict);
            AddHq(dict);
            dict["fromLogin"] = ((int)fromLogin.TotalSeconds).ToString();
            var inet = (int)Application.internetReachability;
            var inetChanged = false;
            if (inet != _prevInet)
            {
                if (_prevInet != -1)
                    inetChanged = true;
                _prevInet = inet;
            }
            dict["inetChanged"] = !inetChanged ? "0" : "1";
            dict["inet"] = inet.ToString();
            Share.Statistic.SendRepeatingEvent("netlag", dict, true, true);
        }

        /// <summary>
        /// Sent at load start, once as a plain event and once as a repeating one, with version,
        /// platform, reachability and the HD flag.
        /// </summary>
        public static void Start(string appVersion)
        {
            var dict = new Dictionary<string, string>();
            dict["version"] = appVersion;
            dict["platform"] = Application.platform.ToString();
            dict["inet"] = ((int)Application.internetReachability).ToString();
            dict["hd"] = !HdManager.Hd ? "0" : "1";
            Share.Statistic.SendEvent("load_start", dict, false);
            Share.Statistic.SendRepeatingEvent("load_start_rep", dict, false, true);
        }
        /// <summary>
        /// Reports an HD mode change and whether it was made by hand.
        /// </summary>
        public static void SdHdChange(bool hd, bool manual)
        {
            var dict = new Dictionary<string, string>();
            AddTime(dict);
            AddHq(dict);
            dict["hd"] = !hd ? "0" : "1";
            dict["manual"] = !manual ? "0" : "1";
            Share.Statistic.SendRepeatingEvent("watch_replay", dict, true, true);
        }

        /// <summary>
        /// Reports opening a building's info window with its name, description id and the given
        /// code.
        /// </summary>
        public static void BuildingInfoWindow(Building bld, int code)
        {
            var dict = new Dictionary<string, string>();
            AddTime(dict);
            AddHq(dict);
            dict["name"] = bld.Description.Name;
            dict["id"] = bld.DescriptionId.ToString();
            dict["code"] = code.ToString();
            Share.Statistic.SendRepeatingEvent("buildinginfo", dict, true, true);
        }

        /// <summary>
        /// Tutorial battle summary: t_sec multiplies ticks by 0.05, so 200 ticks gives 10.
        /// </summary>
        public static void BattleEndTutorial(Battle battle, int taps, int level)
        {
            var dict = new Dictionary<string, string>();
            dict.Add("t_sec", ((int)(battle.CurrentTick * 0.05f)).ToString());
            // Difference between the first weapon slot's count on the attacker and in the battle,
            // for example 10 and 3 give 7.
            var cnt = battle.Attacker.Weapons[0].Count - battle.Weapons[0].Count;
            dict.Add("n_desant", cnt.ToString());
            // n_killed subtracts the attackers still counted on the battlefield from that
            // difference, so 7 with 2 still counted gives 5.
            dict.Add("n_killed", (cnt - battle.Objs.CountAttackers()).ToString());
            dict.Add("n_taps", taps.ToString());
            Share.Statistic.SendEvent("finish_battle_" + level, dict, false);
        }
    }
}
