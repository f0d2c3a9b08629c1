/*
 * Drives the army screens of a freshly started host game through their UI handlers and checks the
 * city model after each step: training units, brewing spells, refunds, finishing with gems, the
 * unit card, the army overview and laboratory research. Each test buys its buildings through the
 * shop with StartWithArmyBuildings, opens a producer's screen with OpenArmy, and acts through
 * Press, which sends pointer events and runs frames so the game's handlers react. Steam, queue
 * counts and gems are read straight from the shared city model. A second Start call checks what a
 * restart keeps, and every test requires that no errors were logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BelriNex.GameServer;
using BelriNex.Model;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Home;
using TMPro;
using Unity.Localization;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UTNotifications;
using Xunit;
using Object = UnityEngine.Object;

namespace BelriNex.Tests.Host
{
    public class ArmyJobTests : HostJobs
    {
        [Fact]
        public void TrainUnitsByTapAndHoldUntilTheSteamRunsOut()
        {
            // Buying the three buildings leaves 500 steam, which the upgrade below brings down to
            // 200.
            var barracks = StartWithArmyBuildings();
            // The gold mine's upgrade takes 300 of the 500 steam left.
            Assert.Equal(ChangeCityReply.Success, Share.CityService.Upgrade(Share.City.Buildings.First(b => b.DescriptionId == StarterConfig.GoldMine).Index, true));
            var army = OpenArmy(barracks);

            // A warrior and an archer cost 25 steam each here (the archer's card reads 25): 200 -
            // 25 - 25 = 150.
            Press(Panel(army, StarterConfig.Warrior), 1);
            Press(Panel(army, StarterConfig.Archer), 1);
            // One slot per unit kind, in the order they were added: warriors first, then archers.
            Assert.Equal(new[] {1, 1}, Queued(barracks));
            Assert.Equal(150, Steam);
            // The last slot holds archers, so the held warrior press opens a third slot. How many
            // warriors 20 frames of holding add depends on the button's repeat timing, so only a
            // range is checked.
            Press(Panel(army, StarterConfig.Warrior), 20);
            Assert.InRange(Queued(barracks)[2], 3, 8);
            // Holding archers for 40 frames keeps adding until steam runs short; with less than 25
            // left, not even one more unit can be paid for.
            Press(Panel(army, StarterConfig.Archer), 40);
            Assert.True(Steam < 25);
            // A snapshot of the queue, so the refused press below can be shown to change no slot.
            var queued = Queued(barracks);
            Press(Panel(army, StarterConfig.Warrior), 1);
            Assert.Equal(queued, Queued(barracks));
            Assert.True(Shows(LangUtils.Lang("MessageBox.NotEnoughSteam.Header")));

            // Closing the army screen returns to the city, where the barracks' timer must show its
            // normal container because training is still under way.
            army.Header.OnClose();
            RunFrames(1);
            Assert.Contains(Object.FindObjectsOfType<BarracksTimer>(), t => t.NormalContainer.activeSelf);
            Assert.Empty(Errors);
        }

        [Fact]
        public void RemoveUnitsFromTheQueueRefundsThem()
        {
            var barracks = StartWithArmyBuildings();
            var army = OpenArmy(barracks);
            // Three units cost 75 steam, leaving 425 of the 500, in two slots: one warrior and two
            // archers.
            Press(Panel(army, StarterConfig.Warrior), 1);
            Press(Panel(army, StarterConfig.Archer), 1);
            Press(Panel(army, StarterConfig.Archer), 1);
            Assert.Equal(new[] {1, 2}, Queued(barracks));

            // A tap on the first panel of the queue view takes one unit back; the archer slot
            // drops from 2 to 1.
            Press(army.ProducerView.Queue.GetChild(0).GetComponent<WeaponPanelScript>().ThisButton, 1);
            Assert.Equal(new[] {1, 1}, Queued(barracks));
            // The big minus takes another unit, which empties the archer slot and removes it.
            Press(army.ProducerView.BigMinus, 1);
            Assert.Equal(new[] {1}, Queued(barracks));
            // Two 25-steam units were refunded: 500 - 75 + 50 = 475.
            Assert.Equal(475, Steam);
            Assert.Empty(Errors);

            // A restart loads the city again, so the shortened queue and the refunded steam must
            // have been kept, not only shown.
            Start();
            Assert.Equal(new[] {1}, Queued(Share.City.Buildings.OfType<ProducerBuilding>().First()));
            Assert.Equal(475, Steam);
        }

        [Fact]
        public void FinishTrainingNowWithGems()
        {
            var army = OpenArmy(StartWithArmyBuildings());
            Press(Panel(army, StarterConfig.Warrior), 1);
            Press(Panel(army, StarterConfig.Archer), 1);
            var gems = Share.City.Resources.Value[ResourceId.Gems];

            // Finishing now pays in gems and ends the whole queue in one step.
            army.ProducerView.NowButton.OnClick();
            RunFrames(1);

            Assert.True(Share.City.Resources.Value[ResourceId.Gems] < gems);
            // The produced weight adds the warrior's 1 (see the overview test, where one warrior
            // left weighs 1) and the archer's 2: 1 + 2 = 3.
            Assert.Equal(3, Share.City.Weapons.ProducedWeight(WeaponType.Unit));
            Assert.False(army.ProducerView.ButtonBlock.activeSelf);
            Assert.Empty(Errors);
        }

        [Fact]
        public void BrewSpellsOnTheSpellTabUntilTheQueueIsFull()
        {
            var barracks = StartWithArmyBuildings();
            // The spell factory is the second producer bought; the cast holds because it is looked
            // up by its description id.
            var factory = (ProducerBuilding)Share.City.Buildings.First(b => b.DescriptionId == StarterConfig.SpellFactory);
            var army = OpenArmy(factory);

            // Each lightning costs 150 steam: two of them take 300 of the 500, leaving 200.
            Press(Panel(army, StarterConfig.Lightning), 1);
            Press(Panel(army, StarterConfig.Lightning), 1);
            Assert.Equal(new[] {2}, Queued(factory));
            // A third lightning is refused because the queue is full, and it costs nothing, so
            // steam stays at 200.
            Press(Panel(army, StarterConfig.Lightning), 1);
            Assert.Equal(new[] {2}, Queued(factory));
            Assert.True(Shows("The queue is full"));
            Assert.Equal(200, Steam);
            // Reads the notification manager's private schedule by reflection, so the test can see
            // the local notification planned for the spells.
            var scheduled = (Dictionary<int, DateTime>)typeof(Manager).GetField("_scheduled", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Manager.Instance);
            // The key holds the notification type shifted left by 16 bits, OR-ed with the weapon
            // type. The scheduled time is converted to UTC and must be within a second of the
            // factory's finish time.
            Assert.Equal(factory.FinishTime, scheduled[(int)NotificationType.WeaponReady << 16 | (int)WeaponType.Spell].ToUniversalTime(), TimeSpan.FromSeconds(1));

            // Goes back to the previous producer, the barracks, where a thief is queued in its own
            // queue, apart from the factory's.
            army.OnPrev();
            RunFrames(1);
            Press(Panel(army, StarterConfig.Thief), 1);
            Assert.Equal(new[] {1}, Queued(barracks));
            // A pointer-down on the first spells tab button must bring up a screen that names the
            // spell factory.
            army.SpellsTabButtons[0].GetComponent<TouchToggle>().OnPointerDown(new PointerEventData(EventSystem.current));
            RunFrames(1);
            Assert.True(Shows(Share.ConfigCity.Building[StarterConfig.SpellFactory].DisplayName()));
            Assert.Empty(Errors);
        }

        [Fact]
        public void UnitInfoCardAndBack()
        {
            var army = OpenArmy(StartWithArmyBuildings());

            // The info button swaps the production panel for the unit card; the card's training
            // cost is the 25 steam the other tests rely on.
            Panel(army, StarterConfig.Archer).OnInfo();
            RunFrames(1);
            Assert.True(army.UnitInfoPanel.gameObject.activeSelf);
            Assert.False(army.ProductionPanel.activeSelf);
            Assert.Equal("25", army.UnitInfoPanel.TrainingCost.text);

            // Back, not close: the card hides and the production panel returns inside the same
            // army screen.
            army.Header.OnBack();
            RunFrames(1);
            Assert.False(army.UnitInfoPanel.gameObject.activeSelf);
            Assert.True(army.ProductionPanel.activeSelf);
            Assert.Empty(Errors);
        }

        [Fact]
        public void ArmyOverviewDisbandsUnitsAndAsksNoClanForTroops()
        {
            var army = OpenArmy(StartWithArmyBuildings());
            Press(Panel(army, StarterConfig.Warrior), 1);
            Press(Panel(army, StarterConfig.Warrior), 1);
            // Both warriors finish at once, so the overview below finds them among the produced
            // troops.
            army.ProducerView.NowButton.OnClick();
            army.Header.OnClose();
            RunFrames(1);

            Share.PrimaryScenes.HomeScene.Layer.OnArmyOverview();
            RunFrames(1);
            var overview = army.ArmyOverviewPanel;
            Assert.True(overview.gameObject.activeSelf);
            // Single asserts that the two warriors share one panel, which then counts 2.
            var warriors = overview.Troops.GetComponentsInChildren<WeaponPanelScript>().Single();
            Assert.Equal(2, warriors.GetCount());
            // Edit mode is switched on the way a tap on the toggle would: its value first, then
            // the handler.
            overview.EditArmyToggle.isOn = true;
            overview.OnEditArmyButtonValueChanged(true);
            // In edit mode a tap on a troop panel marks one unit for disbanding. The confirm
            // applies it, leaving one warrior of weight 1.
            Press(warriors.ThisButton, 1);
            overview.OnConfirmEditButtonClick();
            RunFrames(1);
            Assert.Equal(1, Share.City.Weapons.ProducedWeight(WeaponType.Unit));

            // A new player has no clan, so a troop request only shows the no-clan message.
            overview.OnRequestTroopsButtonClick();
            RunFrames(1);
            Assert.True(Shows(LangUtils.Lang("MessageBox.ClanHelp.NoClan")));
            Assert.Empty(Errors);
        }

        [Fact]
        public void ArmyOverviewClanTroopsTimerShowsAtMostAHundredPercent()
        {
            var army = OpenArmy(StartWithArmyBuildings());
            army.Header.OnClose();
            RunFrames(1);

            Share.PrimaryScenes.HomeScene.Layer.OnArmyOverview();
            RunFrames(1);
            // The clan-troops timer was never set (no request made), so its span is zero.
            var percents = army.ArmyOverviewPanel.RequestTimeLeft.Percents.text;
            // The text is parsed after dropping the percent sign, so any value outside 0 to 100
            // fails here.
            Assert.InRange(int.Parse(percents.TrimEnd('%')), 0, 100);
            Assert.Empty(Errors);
        }

        [Fact]
        public void ResearchInTheLaboratoryBuysMissingSteamAndFinishesNow()
        {
            StartWithArmyBuildings();
            // This upgrade leaves 200 steam before the research below.
            Assert.Equal(ChangeCityReply.Success, Share.CityService.Upgrade(Share.City.Buildings.First(b => b.DescriptionId == StarterConfig.GoldMine).Index, true));
            var laboratory = Share.City.Buildings.OfType<LaboratoryBuilding>().Single();
            // The lab screen is reached through the building's Research button, not the army
            // screen.
            Act(laboratory, true);
            var lab = Object.FindObjectOfType<LabLayer>();

            // The first research costs all 200 steam left, which brings steam to exactly 0.
            Research(lab, 0);
            Assert.Equal(0, Steam);
            var gems = Share.City.Resources.Value[ResourceId.Gems];
            // Finishing with gems completes the research at once, so the warrior's learned level
            // goes from 1 to 2.
            lab.FinishButton.OnClick();
            RunFrames(1);
            Assert.True(Share.City.Resources.Value[ResourceId.Gems] < gems);
            Assert.Equal(2, Share.City.Research.LearnedLevel(WeaponType.Unit, StarterConfig.Warrior));

            // With no steam left, the second research brings up the not-enough-steam box. Its cost
            // button buys the missing steam, and the research then starts, so the laboratory is
            // busy.
            Research(lab, 1);
            Assert.True(Shows(LangUtils.Lang("MessageBox.NotEnoughSteam.Header")));
            Object.FindObjectOfType<MessageBoxLayer>().CostButton.OnClick();
            RunFrames(1);
            Assert.True(laboratory.Busy);
            Assert.True(lab.CurrentResearch.activeSelf);
            Assert.Empty(Errors);

            // After the restart, the finished level and the research still running must both have
            // been kept.
            Start();
            Assert.Equal(2, Share.City.Research.LearnedLevel(WeaponType.Unit, StarterConfig.Warrior));
            Assert.True(Share.City.Buildings.OfType<LaboratoryBuilding>().Single().Busy);
        }

        /// <summary>
        /// Picks the unit at the given place of the laboratory's list and presses Research.
        /// </summary>
        private static void Research(LabLayer lab, int index)
        {
            // In the lab list a panel's Index is its place in the list, unlike Panel below, where
            // Index is the unit's id.
            lab.WeaponList.GetComponentsInChildren<WeaponPanelScript>().First(p => p.Index == index).OnButton();
            RunFrames(1);
            lab.UnitInfo.ResearchButton.OnClick();
            RunFrames(1);
        }

        /// <summary>
        /// Steam read live from the city model, so each use sees the value after the last action.
        /// </summary>
        private static int Steam
        {
            get { return Share.City.Resources.Value[ResourceId.Steam]; }
        }

        /// <summary>
        /// Start checks for the home scene before the first frame, so after a client that ran
        /// before in this process it returns at once: one frame starts the new client, which then
        /// runs until home.
        /// </summary>
        /// <summary>
        /// A new player's city (with its army camp) with the barracks, the spell factory and the
        /// laboratory bought in the shop, which leaves 300 gold and 500 steam; returns the barracks.
        /// </summary>
        private ProducerBuilding StartWithArmyBuildings()
        {
            // The shop places each building where it chooses, and Build finishes it at once, so
            // the three buildings are ready before the method returns.
            Start();
            var barracks = Build(StarterConfig.Barracks);
            Build(StarterConfig.SpellFactory);
            Build(StarterConfig.Laboratory);
            return (ProducerBuilding)barracks;
        }

        /// <summary>
        /// A building bought in the shop's army category, placed where the shop puts it and
        /// finished at once (a minute's work costs no gems).
        /// </summary>
        private static Building Build(int id)
        {
            // Every purchase opens the shop again from the home screen, because buying closes it.
            Share.PrimaryScenes.HomeScene.Layer.OnShop();
            RunFrames(1);
            Object.FindObjectsOfType<ShopCategoryButton>().First(b => b.CategoryName == "army").OnClick();
            var content = Object.FindObjectOfType<ShopLayer>().CategoryContent.content;
            // The button is found by the building's place in the configured army category, so this
            // relies on the shop listing its buttons in that order.
            content.GetChild(System.Array.IndexOf(Share.ConfigCity.Shop.Categories["army"], id)).GetComponent<ShopButton>().OnClick();
            RunFrames(1);
            var selection = Object.FindObjectOfType<SelectionLayer>();
            // Placing the building starts its construction, and the immediate button finishes it;
            // the newest building in the city list is the one just built.
            Click(selection.BuildButton.Button);
            Click(selection.ImmediateButton.Button);
            var building = Share.City.Buildings.Last();
            Assert.False(building.UnderConstruction);
            return building;
        }

        /// <summary>
        /// Selects the building by a tap (unless it is selected already: a tap would then deselect
        /// it) and presses Research or Produce.
        /// </summary>
        private static void Act(Building building, bool research)
        {
            var selection = Object.FindObjectOfType<SelectionLayer>();
            var button = research ? selection.ResearchButton : selection.ProduceButton;
            if (!button.gameObject.activeSelf)
                TapWorld(View.Model2View(building.Rect().Center));
            Click(button.Button);
        }

        private static ArmyLayer OpenArmy(ProducerBuilding producer)
        {
            Act(producer, false);
            // Fails at once if the produce button opened something other than the army screen.
            Assert.IsType<ArmyScene>(Share.Scenes.TopScene);
            return Share.PrimaryScenes.ArmyScene.Layer;
        }

        private static void Click(Button button)
        {
            // A click alone, without down and up, is enough for a plain button; one frame lets its
            // handler's effects appear.
            button.OnPointerClick(new PointerEventData(EventSystem.current));
            RunFrames(1);
        }

        private static WeaponPanelScript Panel(ArmyLayer army, int id)
        {
            // Finds the production panel whose Index equals the unit or spell id.
            return army.ProducerView.ProductionList.GetComponentsInChildren<WeaponPanelScript>().First(p => p.Index == id);
        }

        /// <summary>
        /// The counts in the producer's queue, slot by slot.
        /// </summary>
        private static int[] Queued(ProducerBuilding producer)
        {
            return producer.Queue.Select(q => q.Count).ToArray();
        }

        private static void Press(WeaponPanelScript panel, int frames)
        {
            Press(panel.ThisButton, frames);
        }

        /// <summary>
        /// A finger on the button for the given frames, then lifted.
        /// </summary>
        private static void Press(PressAndHoldButton button, int frames)
        {
            // Down, held frames, up and then the click that ends a real tap, in that order; the
            // final frame lets the queue and resources update before the caller reads them.
            var data = new PointerEventData(EventSystem.current);
            button.OnPointerDown(data);
            RunFrames(frames);
            button.OnPointerUp(data);
            button.OnPointerClick(data);
            RunFrames(1);
        }
    }
}
