/*
 * Drives whole PvP flows through the UI on top of the HostJobs fixture, which provides Start,
 * Train, frame running, taps and the error list. Start("b") and Start() switch between two
 * players, so one can be the other's victim, and a second Start() checks that results survive a
 * restart. The private helpers chain as Pvp → Attack to reach the battle screen, and Raid,
 * Journal, FightToEnd and WatchReplay wrap the longer waits. Tests poll Share.BattleService
 * (Battle, Fighting, WaitingForFinish) and Share.Scenes.TopScene to know when the server and the
 * scene changes have caught up.
 */
using System.Linq;
using BelriNex.GameServer;
using BelriNex.Model.Battle;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Battle;
using BelriNex.Unity.Game.Ui.Home;
using BelriNex.Unity.Game.Ui.Pve;
using Common.Geometry;
using Common.Nexus;
using Unity.GameEngine;
using Unity.Localization;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace BelriNex.Tests.Host
{
    /// <summary>
    /// PvP battles from the host's start scene: the attack, the journal, replays, revenge and the
    /// summary of defences while away.
    /// </summary>
    public class BattleJobTests : HostJobs
    {
        /// <summary>Landing points west, south and east of the starter city.</summary>
        private static readonly FVector[] Landings = {new FVector(3, 20), new FVector(20, 3), new FVector(37, 20)};

        [Fact]
        public void AttackWithoutArmyShowsTheZeroUnitsBox()
        {
            // No Train call, so the player has no units and the attack must be refused before any
            // search request.
            Start();

            Pvp();

            Assert.Equal(LangUtils.Lang("MessageBox.ZeroUnits.Message"), Object.FindObjectOfType<MessageBoxLayer>().MessageText.text);
            Assert.False(Share.BattleService.HasRequest);
            Assert.IsType<PveScene>(Share.Scenes.TopScene);
        }

        [Fact]
        public void SearchShowsAnotherPlayerThenTheNextVictimAndLeavesOrCancels()
        {
            // Player b is entered first so the search has someone to find.
            Start("b");
            var other = Share.Client.Auth.User;
            Start();
            Train(6, 2);
            var gold = Share.City.Resources.Value.Gold;

            var layer = Attack();
            Assert.Equal(other, layer.Victim.GetUserId());
            Assert.True(layer.RatingBlock.activeSelf && layer.DefeatRatingBlock.activeSelf && layer.NextVictimButton.activeSelf);
            Assert.Equal(LangUtils.Lang("Battle.StartsIn"), layer.TimeLeftTitle.text);
            // Starting the search costs gold, and so does each next victim.
            Assert.True(gold > Share.City.Resources.Value.Gold);
            gold = Share.City.Resources.Value.Gold;
            layer.OnNextVictim();
            RunUntil(() => layer.Victim.GetUserId() != other);
            Assert.NotEqual(other, layer.Victim.GetUserId());
            Assert.True(gold > Share.City.Resources.Value.Gold);
            // Ending before the countdown runs out leaves the battle and returns to the home
            // scene.
            layer.OnEndBattle();
            RunUntil(() => Share.Scenes.TopScene is HomeScene);
            Assert.IsType<HomeScene>(Share.Scenes.TopScene);

            Pvp();
            // The second search is cancelled from the searching screen and must leave no request
            // pending.
            Object.FindObjectOfType<SearchingVictimLayer>().CancelButton.onClick.Invoke();
            RunFrames(30);
            Assert.IsType<HomeScene>(Share.Scenes.TopScene);
            Assert.False(Share.BattleService.HasRequest);
            NoErrors();
        }

        [Fact]
        public void AttackDropsUnitsByTapsFightsToTheEndAndBringsLootAndRatingHome()
        {
            Start();
            Train(6, 2);
            // Builds a spell factory, finishes it at once, then produces and completes one
            // Lightning, so the battle gets a spell slot next to the two unit slots.
            Assert.Equal(ChangeCityReply.Success, Share.CityService.Build(Share.ConfigCity.Building[StarterConfig.SpellFactory], new FVector(12.5f, 30.5f), Rotation.R0, true));
            var factory = Share.City.Buildings.Last();
            Assert.Equal(ChangeCityReply.Success, Share.CityService.ImmediateBuild(factory.Worker().Owner.FindIndex(factory), true));
            Assert.Equal(ChangeCityReply.Success, Share.CityService.Produce(factory.Index, Share.ConfigCity.Spell[StarterConfig.Lightning], 1, true));
            Assert.Equal(ChangeCityReply.Success, Share.CityService.ImmediateComplete(factory.Index, true));
            var layer = Attack();
            // Gold and rating are read after the search has charged its cost, so the later checks
            // compare only against the loot and rating change.
            var gold = Share.City.Resources.Value.Gold;
            var rating = Share.User.Rating;

            // The centre of the starter city lies in the red zone: the tap shows the error and
            // does not start the fight.
            TapWorld(View.Model2View(new FVector(20, 20)));
            Assert.Equal(LangUtils.Lang("Battle.ErrorInsideRedZone"), layer.RedAlert.Label.text);
            Assert.False(Share.BattleService.Fighting);
            for (var i = 0; i < Landings.Length; i++)
            {
                // The first two landings use slot 1 and the third uses slot 0. Afterwards slot 1
                // is empty and slot 0 has lost one unit, so each tap drops one unit.
                layer.WeaponSlots[i < 2 ? 1 : 0].GetComponentInChildren<Toggle>().OnPointerClick(null);
                TapWorld(View.Model2View(Landings[i]));
            }
            Assert.Equal(new[] {5, 0, 1}, Share.BattleService.Battle.Weapons.Select(w => w.Count));
            var held = Camera.main.WorldToScreenPoint(View.Model2View(Landings[2]));
            // Holding a finger at a landing point keeps dropping units, so 60 stationary frames
            // take slot 0 from 5 to fewer than 4.
            Touch(held, TouchPhase.Began);
            for (var f = 0; f < 60; f++)
                Touch(held, TouchPhase.Stationary);
            Touch(held, TouchPhase.Ended);
            Assert.True(Share.BattleService.Battle.Weapons[0].Count < 4);
            layer.WeaponSlots[2].GetComponentInChildren<Toggle>().OnPointerClick(null);
            // The spell slot may be used inside the red zone: the same tap that was refused for
            // units uses up the one Lightning.
            TapWorld(View.Model2View(new FVector(20, 20)));
            Assert.Equal(0, Share.BattleService.Battle.Weapons[2].Count);
            var complete = FightToEnd();
            var summary = Share.BattleService.Battle.Summary;
            Assert.True(summary.Resources.Gold > 0 && summary.AttackerRatingChange != 0);
            Assert.Equal(summary.Stars > 0, complete.Victory.activeSelf);
            // The results screen must show one active star child per star earned.
            Assert.Equal(summary.Stars, complete.Stars.transform.Cast<Transform>().Count(s => s.gameObject.activeSelf));
            Assert.Equal(summary.Resources.Gold.ToString(), complete.GainGold.text);
            complete.OnCloseClick();
            RunUntil(() => Share.Scenes.TopScene is HomeScene);

            Assert.Equal(gold + summary.Resources.Gold, Share.City.Resources.Value.Gold);
            Assert.Equal(rating + summary.AttackerRatingChange, Share.User.Rating);
            NoErrors();
            // After a restart the loot and rating must come back from the server as they were.
            Start();
            Assert.Equal(gold + summary.Resources.Gold, Share.City.Resources.Value.Gold);
            Assert.Equal(rating + summary.AttackerRatingChange, Share.User.Rating);
        }

        [Fact]
        public void JournalTabsListThePlayersAttacksAndDefences()
        {
            var victim = Raid();

            // Player a's attack tab lists exactly the raid on b.
            var rows = Journal(layer => layer.OnAttack(true));
            Assert.Equal(victim, Assert.Single(rows).UserLabel.GetUserId());
            Object.FindObjectOfType<JournalLayer>().OnCloseClick();
            Start("b");
            rows = Journal(layer => layer.OnDefence(true));
            // Player b's defence tab lists the same raid and offers revenge.
            Assert.Single(rows);
            Assert.True(rows[0].RevengeButton.gameObject.activeSelf);
            NoErrors();
            Object.FindObjectOfType<JournalLayer>().OnCloseClick();
            RunFrames(5);
        }

        [Fact]
        public void ReplayFromTheJournalPlaysToItsEndAndAgainThenGoesBackToTheJournal()
        {
            Raid();
            var row = Journal(layer => layer.OnAttack(true))[0];
            Assert.True(row.ReplayButton.gameObject.activeSelf);

            row.OnReplay();
            Assert.IsType<LayeredScene<LoadingReplayLayer>>(Share.Scenes.TopScene);
            var complete = WatchReplay();
            // Replaying resets the battle to tick 0 and plays it through a second time.
            complete.OnReplayClick();
            Assert.Equal(0, Share.BattleService.Battle.CurrentTick);
            complete = WatchReplay();
            complete.OnCloseClick();
            RunFrames(5);

            // Closing the replay's results returns to the journal it was started from.
            Assert.IsType<JournalScene>(Share.Scenes.TopScene);
            NoErrors();
            Object.FindObjectOfType<JournalLayer>().OnCloseClick();
            RunFrames(5);
        }

        [Fact]
        public void RevengeFromADefenceAttacksTheAttackerAndIsNotOfferedAgainAfterARestart()
        {
            Raid();
            var attacker = Share.Client.Auth.User;
            Start("b");
            // Player b sees the attack greeting at start and must close it before using the home
            // screen.
            Object.FindObjectOfType<AttackedGreetingsLayer>().Close();
            Train(6, 2);

            Journal(layer => layer.OnDefence(true))[0].OnRevenge();
            RunUntil(() => Share.BattleService.Battle != null && Share.Scenes.TopScene is BattleScene);

            var layer = Object.FindObjectOfType<BattleLayer>();
            Assert.Equal(attacker, layer.Victim.GetUserId());
            // A revenge attack is marked on the battle and offers no next victim.
            Assert.True(Share.BattleService.Battle.Attacker.Revenge);
            Assert.False(layer.NextVictimButton.activeSelf);
            // The battle has to be fighting before OnEndBattle turns it into a finished attack.
            while (!Share.BattleService.Fighting)
                UnityEngine.Engine.RunFrames(1);
            layer.OnEndBattle();
            RunFrames(5);
            Start("b");
            // Once used, revenge is no longer offered for that defence, even after a restart.
            Assert.False(Journal(j => j.OnDefence(true))[0].RevengeButton.gameObject.activeSelf);
        }

        [Fact]
        public void AttackedPlayerSeesTheDefencesAtTheNextStart()
        {
            Raid();
            var attacker = Share.Client.Auth.User;
            // The rating change b should see is read from a's mail about the attack.
            var change = ((BattleSummaryEx)Share.Client.Mail.Attacks[0].Body).Summary.DefenderRatingChange;

            Start("b");
            var greetings = Object.FindObjectOfType<AttackedGreetingsLayer>();
            Assert.True(greetings.Active);
            // The format puts a plus sign on gains, a minus sign on losses and shows 0 for no
            // change.
            Assert.Equal(change.ToString("+#;-#;0"), greetings.RatingChange.text);
            Assert.Equal(attacker, Assert.Single(greetings.List.GetComponentsInChildren<UserLabelScript>()).GetUserId());
            NoErrors();
            greetings.Close();
            RunFrames(5);
        }

        private void NoErrors()
        {
            // The message lists every logged error, so a failure shows what went wrong.
            Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors));
        }

        /// <summary>Runs the replay in view to its end; returns its results screen.</summary>
        private static ReplayBattleCompleteLayer WatchReplay()
        {
            // Waits for the replay to load into the battle scene and start fighting, then runs
            // frames one at a time until it stops.
            RunUntil(() => Share.Scenes.TopScene is BattleScene && Share.BattleService.Fighting);
            while (Share.BattleService.Fighting)
                UnityEngine.Engine.RunFrames(1);
            RunFrames(5);
            return Assert.IsType<LayeredScene<ReplayBattleCompleteLayer>>(Share.Scenes.TopScene).Layer;
        }

        /// <summary>
        /// Player b enters once; player a trains, attacks b, lets the countdown run out, gives up
        /// after its first unit and goes back home once its attack mail is in. Returns b's id.
        /// </summary>
        private ObjectId Raid()
        {
            Start("b");
            var victim = Share.Client.Auth.User;
            Start();
            Train(6, 2);
            var layer = Attack();
            // Runs the countdown out frame by frame until the fight starts, then drops one unit at
            // the west landing before giving up.
            while (!Share.BattleService.Fighting)
                UnityEngine.Engine.RunFrames(1);
            TapWorld(View.Model2View(Landings[0]));
            layer.OnEndBattle();
            RunUntil(() => Share.Scenes.TopScene is LayeredScene<BattleCompleteLayer> && !Share.BattleService.WaitingForFinish);
            Object.FindObjectOfType<BattleCompleteLayer>().OnCloseClick();
            // Waits for a's attack mail as well, so callers can read it or open the journal at
            // once.
            RunUntil(() => Share.Scenes.TopScene is HomeScene && Share.Client.Mail.Attacks.Count == 1);
            return victim;
        }

        /// <summary>Opens the journal from the home screen on a tab; returns its battle rows.</summary>
        private static JournalBattlePanelElements[] Journal(System.Action<JournalLayer> tab)
        {
            Share.PrimaryScenes.HomeScene.Layer.OnJournal();
            RunFrames(2);
            tab(Object.FindObjectOfType<JournalLayer>());
            RunFrames(30);
            // Only rows in the active hierarchy count, which leaves out hidden rows.
            return Object.FindObjectsOfType<JournalBattlePanelElements>().Where(r => r.gameObject.activeInHierarchy).ToArray();
        }

        /// <summary>
        /// Runs the fight to its end; returns the results screen once the server has released the
        /// battle.
        /// </summary>
        private static BattleCompleteLayer FightToEnd()
        {
            // The frame cap keeps a fight that never ends from hanging the test; the server's
            // finish is then awaited and 100 more frames let the results screen settle.
            for (var i = 0; i < 20000 && Share.BattleService.Fighting; i++)
                UnityEngine.Engine.RunFrames(1);
            RunUntil(() => Share.Scenes.TopScene is LayeredScene<BattleCompleteLayer> && !Share.BattleService.WaitingForFinish);
            RunFrames(100);
            return Object.FindObjectOfType<BattleCompleteLayer>();
        }


        /// <summary>The PvP choice of the sea map scene that the home screen's battle button opens.</summary>
        private static void Pvp()
        {
            Share.PrimaryScenes.HomeScene.Layer.OnBattle();
            RunFrames(2);
            // The sea map's PvP choice starts the victim search.
            Object.FindObjectOfType<PveSelectLayer>().OnPvp();
            RunFrames(2);
        }

        /// <summary>Searches a victim and returns the victim screen.</summary>
        private static BattleLayer Attack()
        {
            Pvp();
            // Waits until the search has produced a battle and the battle scene is on top.
            RunUntil(() => Share.BattleService.Battle != null && Share.Scenes.TopScene is BattleScene);
            return Object.FindObjectOfType<BattleLayer>();
        }
    }
}
