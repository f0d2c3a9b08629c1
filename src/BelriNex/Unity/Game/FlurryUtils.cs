/*
 * Turns game events into analytics events: each handler fills a string-keyed dictionary and sends
 * it through Share.Statistic, mostly as repeating events, with "1st_" events sent through
 * SendEvent. Subscribe hooks city resource changes and the current user's quest completion on
 * every call. On its first call only, it also hooks payments and league changes and schedules four
 * FPS reports. Game code calls the public methods directly, and static fields carry timestamps and
 * per-campaign counters between GotoWorld, Upgrade, Reveal, ResourcesChanged and HomeFromWorld.
 * Many numbers are bucketed on logarithmic scales (ResN, AddRating, OnlineLog) instead of being
 * sent raw.
 */
using System;
using System.Collections.Generic;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Model.Pve;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Ui;

namespace BelriNex.Unity.Game {

  public static class FlurryUtils {

    /// <summary>
    /// Makes the client-wide subscriptions and FPS scheduling happen once, so repeated Subscribe
    /// calls do not stack duplicate Payment and LeagueChanged handlers or extra timers.
    /// </summary>
    private static bool _subscribed;
    /// <summary>
    /// Unsubscribe detaches the quest handler from this stored user, not from Share.Client.User, so
    /// it stays paired with the object Subscribe hooked.
    /// </summary>
    private static User _lastUser;

    /// <summary>
    /// Index into the schedule in Fps; each run advances it, so the four enqueued runs get the
    /// labels 3, 10, 30 and 60 in order.
    /// </summary>
    private static int _fps;
    /// <summary>
    /// Set only when an HQ upgrade is bought at level below 2; until then it holds
    /// default(DateTime), so the t_HQ_upd minutes come out very large.
    /// </summary>
    private static DateTime _hqUpgrade;
    private static DateTime _gotoWorld;
    /// <summary>
    /// Counts every gem spend reported by ResourcesChanged since the last GotoWorld, not only
    /// spends made on the map.
    /// </summary>
    private static int _gemsOnMap;
    /// <summary>
    /// Counts every Reveal call since GotoWorld, including positions too far out to be reported.
    /// </summary>
    private static int _revealed;

    /// <summary>
    /// Call once per city; pair each call with Unsubscribe for the same city before subscribing
    /// again, or resource handlers accumulate.
    /// </summary>
    public static void Subscribe(City city) {
      city.Resources.Changed += ResourcesChanged;
      _lastUser = Share.Client.User;
      _lastUser.Pve.Quests.QuestComplete += QuestComplete;

      if (!_subscribed) {
        Share.Client.Payment += Payment;
        Share.Client.LeagueChanged += LeagueChanged;

        // Four delayed runs of the same callback; Fps labels each run from _fps, so the labels
        // assume the runs fire in this order.
        Share.ClientContext.Enqueue(Fps, TimeSpan.FromMinutes(3));
        Share.ClientContext.Enqueue(Fps, TimeSpan.FromMinutes(10));
        Share.ClientContext.Enqueue(Fps, TimeSpan.FromMinutes(30));
        Share.ClientContext.Enqueue(Fps, TimeSpan.FromMinutes(60));

        _subscribed = true;
      }
    }

    /// <summary>
    /// Reports one snapshot for source 0 as fps_home and one for source 1 as fps_battle, skipping a
    /// source whose data is null; both share the timestamp label of this run.
    /// </summary>
    private static void Fps() {
      var cases = new[] {3, 10, 30, 60};
      var timestamp = cases[_fps++].ToString();
      var homeData = Share.Graphics.Fps.Data(0);
      if (homeData != null) {
        var dict = new Dictionary<string, string>();
        AddTime(dict);
        dict["timestamp"] = timestamp;
        dict["fps"] = ((int)homeData.Fps).ToString();
        // Lag figures are scaled by 600, truncated and capped at 500; e.g. Lag1s 0.5 gives 300,
        // while 1.0 would give 600 and is sent as 500.
        dict["lag1"] = ((int)Math.Min(500, homeData.Lag1s*600)).ToString();
        dict["lag05"] = ((int)Math.Min(500, homeData.Lag05s*600)).ToString();
        dict["lag02"] = ((int)Math.Min(500, homeData.Lag02s*600)).ToString();
        Share.Statistic.SendRepeatingEvent("fps_home", dict);
      }

      var battleData = Share.Graphics.Fps.Data(1);
      if (battleData != null) {
        var dict = new Dictionary<string, string>();
        AddTime(dict);
        dict["timestamp"] = timestamp;
        dict["fps"] = ((int)battleData.Fps).ToString();
        dict["lag1"] = ((int)Math.Min(500, battleData.Lag1s*600)).ToString();
        dict["lag05"] = ((int)Math.Min(500, battleData.Lag05s*600)).ToString();
        dict["lag02"] = ((int)Math.Min(500, battleData.Lag02s*600)).ToString();
        Share.Statistic.SendRepeatingEvent("fps_battle", dict);
      }
    }

    /// <summary>
    /// Removes only the city and quest handlers; the once-only payment and league handlers stay
    /// attached.
    /// </summary>
    public static void Unsubscribe(City city) {
      city.Resources.Changed -= ResourcesChanged;
      _lastUser.Pve.Quests.QuestComplete -= QuestComplete;
    }

    /// <summary>
    /// Tutorial quests are filtered here but not in QuestRewardCollected; the quest is reported by
    /// its config name.
    /// </summary>
    private static void QuestComplete(int q) {
      if (Quest.IsTutorial(q)) {
        return;
      }

      var dict = new Dictionary<string, string>();
      AddTime(dict);
      dict["quest"] = Share.ConfigCity.Quest[q].Name;
      Share.Statistic.SendRepeatingEvent("quest_complete", dict);
    }

    public static void QuestRewardCollected(int q) {
      var dict = new Dictionary<string, string>();
      AddTime(dict);
      dict["quest"] = Share.ConfigCity.Quest[q].Name;
      Share.Statistic.SendRepeatingEvent("quest_reward", dict);
    }

    private static DateTime NextOnlineLog() {
      return DateTime.UtcNow;
    }

    private static void LogOnline() {
      var dict = new Dictionary<string, string>();
      AddTime(dict);
      Share.Statistic.SendRepeatingEvent("t_log_play_N", dict);
    }

    private static void AddHq(Dictionary<string, string> dict) {
      dict["hq_lvl"] = BuildingsUtils.HqLevel(Share.City.Buildings).ToString();
    }

    private static void AddLevel(Dictionary<string, string> dict) {
      dict["level"] = Share.User.Level.ToString();
    }

    private static void AddNPvp(Dictionary<string, string> dict) {
      // Total PvP attacks, wins plus losses.
      dict["n_pvp"] = (Share.User.Statistics[StatisticId.AttackVictories] + Share.User.Statistics[StatisticId.AttackLooses]).ToString();
    }

    private static void AddNPve(Dictionary<string, string> dict) {
      dict["n_pve"] = (Share.User.Statistics[StatisticId.PveAttackVictories] + Share.User.Statistics[StatisticId.PveAttackLooses]).ToString();
    }

    /// <summary>
    /// Adds the two time fields that nearly every event carries: day number and online-time bucket.
    /// </summary>
    private static void AddTime(Dictionary<string, string> dict) {
      dict["n_day"] = NDay().ToString();
      dict["t_log_play"] = OnlineLog();
    }

    private static void AddRating(Dictionary<string, string> dict) {
      // Rating bucket is ten times its base-10 log, truncated; rating 1000 gives 30, rating 50
      // gives 16.
      dict["rating"] = ((int)(10 * Math.Log10(Share.User.Rating))).ToString();
    }

    private static void AddPveLevel(Dictionary<string, string> dict) {
      dict["pve"] = Share.User.Statistics[StatisticId.PveStars].ToString();
    }


    public static string OnlineLog() {
      // Stored online seconds plus this session's seconds, then natural log times 24, truncated;
      // e.g. 3600 s gives ln 3600 ≈ 8.19, times 24 ≈ 196.5, sent as "196".
      return ((int)(Math.Log(Share.User.Statistics[StatisticId.Online] + (DateTime.UtcNow - Share.StartTime).TotalSeconds) * 24)).ToString();
    }

    public static int NDay() {
      // Registration time is converted from server to client time before subtracting; whole days
      // are truncated and 1 is added, so the first day is 1.
      return (int)(DateTime.UtcNow - Share.Client.ServerToClientTime(Share.User.Registered)).TotalDays + 1;
    }

    private static string ResN(long cnt) {
      // Bucket of ten times log10(cnt + 1), truncated; 0 gives 0, 9 gives 10, 99 gives 20, 999
      // gives 30.
      return ((int)(10*Math.Log10(cnt+1))).ToString();
    }

    private static void LeagueChanged() {
      // The event name carries the new league's config name, e.g. "liga_" plus that name, looked
      // up by the user's current league index.
      var dict = new Dictionary<string, string>();
      var league = Share.ConfigCity.Raid.Leagues[Share.User.League].Name;
      AddTime(dict);
      AddHq(dict);
      AddNPvp(dict);
      AddRating(dict);
      Share.Statistic.SendRepeatingEvent("liga_" + league, dict);
    }

    /// <summary>
    /// Gains send "&lt;resource in lower case&gt;_get" with the change reason; gem losses send
    /// gems_spent and add to the campaign counter; a zero change sends nothing. E.g. +50 gems sends
    /// gems_get with num 17.
    /// </summary>
    private static void ResourcesChanged(ResourceId res, int count, ResourceChangeReason reason) {
      if (count > 0) {
        var dict = new Dictionary<string, string>();
        dict["num"] = ResN(count);
        AddHq(dict);
        dict["source"] = reason.ToString();
        Share.Statistic.SendRepeatingEvent(res.ToString().ToLower() + "_get", dict);
      }
      if (res == ResourceId.Gems && count < 0) {
        _gemsOnMap += -count;
        var dict = new Dictionary<string, string>();
        dict["spent"] = ResN(-count);
        AddHq(dict);
        AddTime(dict);
        // Reads the city's gem value at the moment the handler runs.
        dict["left"] = ResN(Share.City.Resources.Value[ResourceId.Gems]);
        dict["source"] = reason.ToString();
        Share.Statistic.SendRepeatingEvent("gems_spent", dict);
      }
    }

    /// <summary>
    /// Payments for items not found in the shop config are ignored; the same dictionary is then
    /// sent as "purchase", "purchase_&lt;item id&gt;" and, when the user has exactly one payment,
    /// "purchase_1st".
    /// </summary>
    public static void Payment(Payment payment) {
      var dict = new Dictionary<string, string>();
      var good = Share.ConfigCity.Shop.FindGood(payment.ItemId);
      if (!good.HasValue) {
        return;
      }
      AddHq(dict);
      AddTime(dict);
      var gems = Share.City.Resources.Value[ResourceId.Gems];
      // Estimated gems left after subtracting the good's amount, clamped at zero before bucketing.
      dict["left"] = ResN(MathUtils.Clamp(gems - good.Value.Amount, 0, int.MaxValue));
      dict["is"] = ResN(gems);
      dict["total"] = ResN((int)Share.User.Statistics[StatisticId.SpentGems]);
      dict["league"] = Share.ConfigCity.Raid.Leagues[Share.User.League].Name;
      AddRating(dict);
      dict["name"] = payment.ItemId;
      AddPveLevel(dict);
      Share.Statistic.SendRepeatingEvent("purchase", dict);
      Share.Statistic.SendRepeatingEvent("purchase_" + payment.ItemId, dict);
      if (Share.User.Payments.Count == 1) {
        Share.Statistic.SendRepeatingEvent("purchase_1st", dict);
      }
    }

    /// <summary>
    /// The answer string is passed through unchanged.
    /// </summary>
    public static void RateMe(string answer) {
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
    /// Uses the next level's cost and number; a building at level 2 produces the one-off event
    /// "HQ_3".
    /// </summary>
    public static void HqUpgrade(Building bld) {
      var dict = new Dictionary<string, string>();
      dict["cost"] = bld.Description.Level(bld.Level + 1).Cost.Value.ToString();
      AddTime(dict);
      dict["steam_get"] = ResN(Share.User.Statistics[StatisticId.ReceivedSteam]) ;
      dict["gold_get"] = ResN(Share.User.Statistics[StatisticId.ReceivedGold]) ;
      AddNPvp(dict);
      AddNPve(dict);
      Share.Statistic.SendEvent("HQ_" + (bld.Level + 1), dict, false);
    }

    /// <summary>
    /// Skipped in the tutorial and the editor; PvE and PvP are told apart by the battle scene's
    /// battle, and the "1st_" event reuses the same dictionary when the scene's First flag is set.
    /// </summary>
    public static void BattleStart() {
      if (QuestsUtils.InTutorial() || Share.IsEditor) {
        return;
      }
      var dict = new Dictionary<string, string>();
      AddHq(dict);
      AddTime(dict);
      dict["steam_left"] = ResN(Share.City.Resources.Value[ResourceId.Steam]);
      dict["gold_left"] = ResN(Share.City.Resources.Value[ResourceId.Gold]);
      AddNPvp(dict);
      AddNPve(dict);
      var batleScene = Share.PrimaryScenes.BattleScene;
      if (batleScene.Battle.Pve) {
        dict["pve_level"] = batleScene.PveLevel.Id.ToString();
      }
      Share.Statistic.SendRepeatingEvent(batleScene.Battle.Pve ? "pve_batle_start" : "pvp_batle_start", dict);
      if (batleScene.First) {
        Share.Statistic.SendEvent(batleScene.Battle.Pve ? "1st_pve_batle_start" : "1st_pvp_batle_start", dict, false);
      }
    }

    /// <summary>
    /// Takes PvE and the summary from the battle argument, but the PvE level and the First flag
    /// from the current battle scene.
    /// </summary>
    public static void BattleEnd(Battle battle) {
      if (QuestsUtils.InTutorial() || Share.IsEditor) {
        return;
      }
      var dict = new Dictionary<string, string>();
      AddHq(dict);
      AddTime(dict);
      dict["n_stars"] = battle.Summary.Stars.ToString();
      dict["d_steam"] = ResN(battle.Summary.Resources[ResourceId.Steam]);
      dict["d_gold"] = ResN(battle.Summary.Resources[ResourceId.Gold]);
      AddNPvp(dict);
      AddNPve(dict);
      var batleScene = Share.PrimaryScenes.BattleScene;
      if (battle.Pve) {
        dict["pve_level"] = batleScene.PveLevel.Id.ToString();
      }
      Share.Statistic.SendRepeatingEvent(battle.Pve ? "pve_batle_end" : "pvp_batle_end", dict);
      if (batleScene.First) {
        Share.Statistic.SendEvent(battle.Pve ? "1st_pve_batle_end" : "1st_pvp_batle_end", dict, false);
      }
    }

    /// <summary>
    /// The social network id wins when a social network is present; otherwise the numeric user id
    /// is used.
    /// </summary>
    public static string UserId() {
      if (Share.Socnet != null) {
        return Share.Socnet.MySocialId;
      }
      return Share.User.Id.ToString();
    }

    /// <summary>
    /// In the tutorial only a per-building start event with a 0/1 move flag is sent; otherwise the
    /// level 1 price is reported.
    /// </summary>
    public static void Build(BuildingDescription desc, bool moved) {
      if (QuestsUtils.InTutorial()) {
        Share.Statistic.SendEvent("tutorial_build_" + desc.Name + "_start", "move", moved ? "1" : "0", true);
      } else {
        var dict = new Dictionary<string, string>();
        AddHq(dict);
        AddTime(dict);
        dict["price"] = desc.Level(1).Cost.Value.ToString();
        Share.Statistic.SendRepeatingEvent("build_" + desc.Name, dict);
      }
    }

    /// <summary>
    /// Description id 1 is routed to HQ events: from level 2 up it goes to HqUpgrade; below that it
    /// sends the one-off event and records the time for later t_HQ_upd values. Walls send nothing;
    /// other buildings report the next level and its price.
    /// </summary>
    public static void Upgrade(Building bld) {
      if (bld.DescriptionId == 1) {
        if (bld.Level >= 2) {
          HqUpgrade(bld);
        } else {
          Share.Statistic.SendEvent("1st_improve_town_hall_buy", true);
          _hqUpgrade = DateTime.UtcNow;
        }
      } else if (bld.Description.SpecialType != SpecialBuilding.Wall) {
        var dict = new Dictionary<string, string>();
        AddHq(dict);
        AddTime(dict);
        dict["name"] = bld.Description.Name;
        dict["n_level"] = (bld.Level + 1).ToString();
        var cost = bld.Description.Level(bld.Level + 1).Cost;
        dict["price"] = cost.Value.ToString();
        AddNPvp(dict);
        AddNPve(dict);
        AddPveLevel(dict);
        Share.Statistic.SendRepeatingEvent("upgrade_build", dict);
      }
    }

    /// <summary>
    /// Price comes from the current research info, n_level is the learned level plus one, and
    /// lab_lvl is the level of the building found by description id 5. Units map to troops_upgrade;
    /// every other weapon type maps to spell_upgrade.
    /// </summary>
    public static void Research(IWeaponDescription desc) {
      var dict = new Dictionary<string, string>();
      AddHq(dict);
      AddTime(dict);
      dict["name"] = desc.Name;
      var cost = ShareUtils.GetActualResearchInfo(desc).ResearchCost;
      dict["price"] = cost.Value.ToString();
      dict["n_level"] = (ShareUtils.LearnedLevel(desc)+1).ToString();
      AddNPvp(dict);
      AddNPve(dict);
      AddPveLevel(dict);
      var bld = Share.City.Buildings.FindByDescripitionId(5);
      dict["lab_lvl"] = bld.Level.ToString();
      var evType = desc.Type == WeaponType.Unit ? "troops_upgrade" : "spell_upgrade";
      Share.Statistic.SendRepeatingEvent(evType, dict);
    }

    /// <summary>
    /// Sends one event per weapon with a non-zero count, named by type prefix plus weapon name,
    /// priced at the learned level's cost.
    /// </summary>
    public static void Ordered(Dictionary<IWeaponDescription, int> ordered) {
      foreach (var desc in ordered.Keys) {
        var cnt = ordered[desc];
        if (cnt == 0) continue;
        var dict = new Dictionary<string, string>();
        AddHq(dict);
        AddTime(dict);
        dict["name"] = desc.Name;
        var lvl = ShareUtils.LearnedLevel(desc);
        var cost = desc.WeaponLevel(lvl).Cost;
        dict["price"] = cost.Value.ToString();
        AddNPvp(dict);
        AddNPve(dict);
        dict["n_ordered"] = cnt.ToString();
        dict["unit_lvl"] = lvl.ToString();
        AddPveLevel(dict);
        var evType = desc.Type == WeaponType.Unit ? "order_troops_" : "order_spells_";
        Share.Statistic.SendRepeatingEvent(evType + desc.Name, dict);
      }
    }

    /// <summary>
    /// The counter grows on every call, but an event is sent only within distance 9 of (13,13);
    /// e.g. (20,13) at distance 7 is sent, (23,13) at distance 10 is only counted.
    /// </summary>
    public static void Reveal(Vector pos) {
      _revealed++;
      if (pos.DistanceTo(new Vector(13, 13)) > 9) {
        return;
      }
      var dict = new Dictionary<string, string>();
      AddHq(dict);
      AddTime(dict);
      dict["pos"] = pos.ToString();
      Share.Statistic.SendRepeatingEvent("reveal", dict, false, true);
    }

    /// <summary>
    /// Inside a dialog the id itself becomes the event name; outside, it goes as a parameter of a
    /// generic "dialog" event.
    /// </summary>
    public static void Dialog(string statId) {
      if (QuestsUtils.InDialog()) {
        Share.Statistic.SendEvent(statId, true);
      } else {
        var dict = new Dictionary<string, string>();
        AddHq(dict);
        AddTime(dict);
        dict["id"] = statId;
        Share.Statistic.SendRepeatingEvent("dialog", dict);
      }
    }

    public static void PveFightResult(Vector pos, PveFightResult result) {
      var dict = new Dictionary<string, string>();
      AddHq(dict);
      AddTime(dict);
      dict["pos"] = pos.ToString();
      dict["result"] = result.Win ? "win" : "loose";
      Share.Statistic.SendRepeatingEvent("fight", dict, false, true);
    }

    public static void FlyOut(Vector to) {
      var dict = new Dictionary<string, string>();
      AddHq(dict);
      AddTime(dict);
      // Weight of the army on the ship, own units plus clan units.
      dict["ArmyWeight"] = (Share.User.Pve.Map.Ship.UnitsWeight + Share.User.Pve.Map.Ship.ClanUnitsWeight).ToString();
      // Weight of produced units and clan units still at the base.
      dict["ArmyOnBase"] = (Share.City.Weapons.ProducedWeight(WeaponType.Unit) + Share.City.Weapons.ClanUnits.Weight).ToString();
      dict["to"] = to.ToString();
      Share.Statistic.SendRepeatingEvent("flyout", dict, false, true);
    }

    /// <summary>
    /// Reports the move endpoints with the ship's army weight, the lifetime count of revealed areas
    /// and bucketed gold.
    /// </summary>
    public static void SkyGoto(Vector from, Vector to) {
      var dict = new Dictionary<string, string>();
      AddHq(dict);
      AddTime(dict);
      dict["num_units_chosen"] = (Share.User.Pve.Map.Ship.UnitsWeight + Share.User.Pve.Map.Ship.ClanUnitsWeight).ToString();
      dict["n_areas_explored"] = Share.User.Statistics[StatisticId.PveRevealed].ToString();
      dict["from"] = from.ToString();
      dict["to"] = to.ToString();
      dict["to"] = to.ToString();
      dict["gold_left"] = ResN(Share.City.Resources.Value[ResourceId.Gold]);
      Share.Statistic.SendRepeatingEvent("sky_goto", dict, false, true);
    }

    /// <summary>
    /// Campaign length is minutes since GotoWorld, and the spend and reveal counts are those
    /// gathered since then; without an earlier GotoWorld the minutes are measured from
    /// default(DateTime).
    /// </summary>
    public static void HomeFromWorld() {
      var dict = new Dictionary<string, string>();
      AddHq(dict);
      AddTime(dict);
      dict["t_campaign"] = ((int)(DateTime.UtcNow - _gotoWorld).TotalMinutes).ToString();
      dict["gems_spent"] = _gemsOnMap.ToString();
      dict["n_areas_explored_last"] = _revealed.ToString();
      dict["n_areas_explored"] = Share.User.Statistics[StatisticId.PveRevealed].ToString();
      Share.Statistic.SendRepeatingEvent("home_return", dict, false, true);
      if (!QuestsUtils.InTutorial()) {
        Share.Statistic.SendEvent("1st_home_return", dict, false);
      }
    }

    /// <summary>
    /// The counters are reset before the event is built, so every later spend and reveal belongs to
    /// this campaign.
    /// </summary>
    public static void GotoWorld() {
      _gotoWorld = DateTime.UtcNow;
      _gemsOnMap = 0;
      _revealed = 0;
      var dict = new Dictionary<string, string>();
      AddHq(dict);
      AddTime(dict);
      dict["t_HQ_upd"] = ((int)(DateTime.UtcNow - _hqUpgrade).TotalMinutes).ToString();
      Share.Statistic.SendRepeatingEvent("goto_world", dict, false, true);
      if (!QuestsUtils.InTutorial()) {
        Share.Statistic.SendEvent("1st_goto_world", dict, false);
      }
    }

    /// <summary>
    /// Sent only outside the tutorial, with minutes since the recorded HQ upgrade.
    /// </summary>
    public static void ExploreSky() {
      if (QuestsUtils.InTutorial()) {
        return;
      }
      var dict = new Dictionary<string, string>();
      AddHq(dict);
      AddTime(dict);
      dict["t_HQ_upd"] = ((int)(DateTime.UtcNow - _hqUpgrade).TotalMinutes).ToString();
      Share.Statistic.SendEvent("1st_explore_sky", dict, false);
    }

    /// <summary>
    /// Sends both the repeating event and the "1st_" event, with no tutorial check.
    /// </summary>
    public static void ArmyPickupClose(int taken, int available, string exitWay) {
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


  }

}
