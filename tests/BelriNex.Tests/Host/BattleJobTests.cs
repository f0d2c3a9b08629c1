using System.Linq;
using BelriNex.GameServer;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Battle;
using BelriNex.Unity.Game.Ui.Home;
using Common.Geometry;
using TMPro;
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
            Start();

            Pvp();

            Assert.Equal(LangUtils.Lang("MessageBox.ZeroUnits.Message"), Object.FindObjectOfType<MessageBoxLayer>().MessageText.text);
            Assert.False(Share.BattleService.HasRequest);
            Assert.IsType<HomeScene>(Share.Scenes.TopScene);
        }

        [Fact]
        public void SearchShowsAnotherPlayerThenTheNextVictimAndLeavesOrCancels()
        {
            Start("b");
            var other = Share.Client.Auth.User;
            Start();
            Train();
            var gold = Share.City.Resources.Value.Gold;

            var layer = Attack();
            Assert.Equal(other, Share.BattleService.Battle.Defender.Id);
            Assert.True(layer.NextVictimButton.activeSelf);
            Assert.True(gold > Share.City.Resources.Value.Gold);
            gold = Share.City.Resources.Value.Gold;
            layer.OnNextVictim();
            RunUntil(() => Share.BattleService.Battle != null && Share.BattleService.Battle.Defender.Id != other);
            Assert.NotEqual(other, Share.BattleService.Battle.Defender.Id);
            Assert.True(gold > Share.City.Resources.Value.Gold);
            layer.OnEndBattle();
            RunUntil(() => Share.Scenes.TopScene is HomeScene);
            Assert.IsType<HomeScene>(Share.Scenes.TopScene);

            Pvp();
            Object.FindObjectOfType<SearchingVictimLayer>().CancelButton.onClick.Invoke();
            RunFrames(30);
            Assert.IsType<HomeScene>(Share.Scenes.TopScene);
            Assert.False(Share.BattleService.HasRequest);
            Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors));
        }

        [Fact]
        public void AttackDropsUnitsByTapsFightsToTheEndAndBringsLootAndRatingHome()
        {
            Start();
            Train();
            var layer = Attack();
            var gold = Share.City.Resources.Value.Gold;
            var rating = Share.User.Rating;

            TapWorld(View.Model2View(new FVector(20, 20)));
            Assert.Equal(LangUtils.Lang("Battle.ErrorInsideRedZone"), layer.RedAlert.Label.text);
            Assert.False(Share.BattleService.Fighting);
            for (var i = 0; i < Landings.Length; i++)
            {
                layer.WeaponSlots[i < 2 ? 1 : 0].GetComponentInChildren<Toggle>().OnPointerClick(null);
                TapWorld(View.Model2View(Landings[i]));
            }
            Assert.Equal(new[] {5, 0}, Share.BattleService.Battle.Weapons.Select(w => w.Count));
            var complete = FightToEnd(layer);
            var summary = Share.BattleService.Battle.Summary;
            Assert.True(summary.Resources.Gold > 0 && summary.AttackerRatingChange != 0);
            Assert.Equal(summary.Stars > 0, complete.Victory.activeSelf);
            Assert.Equal(summary.Resources.Gold.ToString(), complete.GainGold.text);
            complete.OnCloseClick();
            RunUntil(() => Share.Scenes.TopScene is HomeScene);

            Assert.Equal(gold + summary.Resources.Gold, Share.City.Resources.Value.Gold);
            Assert.Equal(rating + summary.AttackerRatingChange, Share.User.Rating);
            Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors));
            Start();
            Assert.Equal(gold + summary.Resources.Gold, Share.City.Resources.Value.Gold);
            Assert.Equal(rating + summary.AttackerRatingChange, Share.User.Rating);
        }

        /// <summary>
        /// Holds the fast button and runs the fight to its end; returns the results screen once the
        /// server has released the battle.
        /// </summary>
        private static BattleCompleteLayer FightToEnd(BattleLayer layer)
        {
            layer.OnFastDown();
            for (var i = 0; i < 20000 && Share.BattleService.Fighting; i++)
                UnityEngine.Engine.RunFrames(1);
            RunUntil(() => Share.Scenes.TopScene is LayeredScene<BattleCompleteLayer> && !Share.BattleService.WaitingForFinish);
            RunFrames(100);
            return Object.FindObjectOfType<BattleCompleteLayer>();
        }

        /// <summary>Builds barracks and trains six warriors and two archers at once, for gems.</summary>
        private void Train()
        {
            var city = Share.Client.City;
            city.Build(Share.ConfigCity.Building[StarterConfig.Barracks], new FVector(8.5f, 30.5f), Rotation.R0, true);
            var barracks = Share.City.Buildings.FindBarracks();
            city.ImmediateBuild(barracks.Worker().Owner.FindIndex(barracks), true);
            city.Produce(barracks.Index, Share.ConfigCity.Unit[StarterConfig.Warrior], 6, true);
            city.Produce(barracks.Index, Share.ConfigCity.Unit[StarterConfig.Archer], 2, true);
            city.ImmediateComplete(barracks.Index, true);
            RunFrames(5);
            Errors.Clear();
        }

        /// <summary>The PvP choice of the sea map scene that the home screen's battle button opens.</summary>
        private static void Pvp()
        {
            StartPvp.StartPvpBattle();
            RunFrames(2);
        }

        /// <summary>Searches a victim and returns the victim screen.</summary>
        private static BattleLayer Attack()
        {
            Pvp();
            RunUntil(() => Share.BattleService.Battle != null && Share.Scenes.TopScene is BattleScene);
            return Object.FindObjectOfType<BattleLayer>();
        }
    }
}
