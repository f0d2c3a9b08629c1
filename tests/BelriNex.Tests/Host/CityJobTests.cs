/*
 * Plays the home screen's city jobs as taps, drags and button presses: shop purchases and
 * placement, selection, moving buildings and wall lines, upgrades and their costs, mine
 * collection, obstacles, traps, info windows, gem purchases and camera reset. The helpers at the
 * end turn model positions into screen touches through View.Model2View and the main camera. Each
 * of them runs a couple of frames so the UI reacts before the next look-up. Resource numbers are
 * checked after each step. Tests then call Start() again to check that the server kept the city as
 * it was left.
 */
using System.Linq;
using BelriNex.GameServer;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Home;
using Common.Geometry;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace BelriNex.Tests.Host
{
    /// <summary>
    /// The city jobs on the home screen: taps on the map and on the selection's action buttons.
    /// </summary>
    public class CityJobTests : HostJobs
    {
        [Fact]
        public void BuildingsBoughtInTheShopArePlacedWhereDraggedUntilTheLimitOrABusyBuilder()
        {
            Start();

            BuyInShop("defence", StarterConfig.Wall);
            // The purchase starts a placement preview at the selected position; dragging it moves
            // the preview before the build is confirmed.
            Drag(Home.SelectedObjectPosition.Value, new FVector(30.5f, 30.5f));
            Press(Selection.BuildButton);
            // The second press places another wall, which gives two walls in all.
            Press(Selection.BuildButton);
            BuyInShop("defence", StarterConfig.Mortar);
            Press(Selection.BuildButton);

            var walls = Share.City.Buildings.Where(b => b.DescriptionId == StarterConfig.Wall).ToArray();
            Assert.Equal(2, walls.Length);
            Assert.Equal(new FVector(30.5f, 30.5f), walls[0].Position);
            Assert.True(Find(StarterConfig.Mortar).UnderConstruction);
            // Gold starts at 1000: two walls at 50 each and a mortar at 500 leave 400.
            Assert.Equal(1000 - 2 * 50 - 500, Res(ResourceId.Gold));
            Assert.False(ShopItem("defence", StarterConfig.Mortar).Enabled);

            BuyInShop("army", StarterConfig.Barracks);
            // The mortar is still under construction, so the barracks is refused with the
            // all-workers-busy box and no gold is charged.
            Press(Selection.BuildButton);

            Assert.Equal("MessageBox.AllWorkersBusy.Header", HeaderText(Box));
            Assert.DoesNotContain(Share.City.Buildings, b => b.DescriptionId == StarterConfig.Barracks);
            Assert.Equal(400, Res(ResourceId.Gold));
            Assert.Empty(Errors);
        }

        [Fact]
        public void ATapSelectsABuildingWithTheActionsOfItsKindAndATapOnTheGroundDeselects()
        {
            Start();
            var barracks = BuildNow(StarterConfig.Barracks);
            var lab = BuildNow(StarterConfig.Laboratory);

            TapOn(Find(StarterConfig.Hq));
            // The tests expect localization keys rather than translated text in labels.
            Assert.Equal("Building.hq (Lvl 1)", Selection.TitleText.text);
            Assert.True(Selection.UpgradeButton.gameObject.activeSelf);
            // A tap on empty ground clears the selection and its action buttons.
            TapAt(Ground);
            Assert.Null(Home.SelectedCityObject);
            Assert.False(Selection.HasActions());

            TapOn(barracks);
            Assert.True(Selection.ProduceButton.gameObject.activeSelf);
            TapOn(lab);
            Assert.True(Selection.ResearchButton.gameObject.activeSelf);
            TapOn(Find(StarterConfig.ShipDock));
            Assert.True(Selection.GotoPveButton.gameObject.activeSelf);
            TapOn(Find(StarterConfig.ClanBunker));
            // The bunker's upgrade button is labelled Repair instead of Upgrade.
            Assert.Equal("Selection.Repair", Selection.UpgradeButton.Label.text);
            Assert.Empty(Errors);
        }

        [Fact]
        public void ADraggedBuildingMovesUnlessOntoAnotherAndAWallLineTurnsAsOne()
        {
            Start();
            var hq = Find(StarterConfig.Hq);
            TapOn(hq);
            Drag(hq.Position, new FVector(10, 30));
            Assert.Equal(new FVector(10, 30), hq.Position);

            // Dropping the HQ onto the army camp marks the position as invalid by changing the
            // name colour from white; a tap on the ground then drops the move, and the HQ stays
            // where the first drag put it.
            Drag(hq.Position, Find(StarterConfig.ArmyCamp).Position);
            Assert.NotEqual(Color.white, Object.FindObjectOfType<SelectedBuildingNameAnimator>().BuildingName.color);
            TapAt(Ground);
            Assert.Equal(new FVector(10, 30), hq.Position);

            Home.OnBeginBuild(Share.ConfigCity.Building[StarterConfig.Wall]);
            RunFrames(2);
            Drag(Home.SelectedObjectPosition.Value, new FVector(30.5f, 30.5f));
            // Three builds place three walls in a line starting at (30.5, 30.5); Cancel ends the
            // placement.
            for (var i = 0; i < 3; i++)
                Press(Selection.BuildButton);
            Press(Selection.CancelButton);
            TapAt(new FVector(30.5f, 30.5f));
            // Selecting the line from its first wall picks up all three walls, and rotating turns
            // them together onto the same X.
            Press(Selection.SelectLineButton);
            Assert.Equal(3, Home.SelectedCount());
            Press(Selection.RotateLineButton);
            var line = Share.City.Buildings.Where(b => b.DescriptionId == StarterConfig.Wall).Select(b => b.Position).ToArray();
            Assert.All(line, p => Assert.Equal(30.5f, p.X.ToFloat()));

            Start();

            Assert.Equal(new FVector(10, 30), Find(StarterConfig.Hq).Position);
            // After a restart the moved HQ and the turned wall line must come back at the same
            // positions.
            Assert.Equal(line, Share.City.Buildings.Where(b => b.DescriptionId == StarterConfig.Wall).Select(b => b.Position));
            Assert.Empty(Errors);
        }

        [Fact]
        public void UpgradesCancelHalfRefundedBuyTheMissingGoldFinishWithGemsAndBoostTheBarracks()
        {
            Start();
            BuildNow(StarterConfig.Barracks);
            Press(Selection.BoostButton);
            // The barracks boost costs 10 gems and cannot be bought again while it runs.
            Assert.Equal(490, Res(ResourceId.Gems));
            Assert.False(Selection.BoostButton.Button.interactable);

            var hq = Find(StarterConfig.Hq);
            TapOn(hq);
            Upgrade();
            Assert.Equal("MessageBox.NotEnoughGold.Header", HeaderText(Box));
            // The not-enough-gold box buys the missing gold, which spends all gold and starts the
            // upgrade.
            Box.CostButton.OnClick();
            RunFrames(2);
            Assert.Equal(0, Res(ResourceId.Gold));
            Assert.True(hq.UnderConstruction);
            Press(Selection.ImmediateButton);
            Assert.Equal(2, hq.Level);

            var mine = Find(StarterConfig.GoldMine);
            TapOn(mine);
            Upgrade();
            // The mine upgrade is paid in steam; cancelling gives 150 of it back, from 700 to 850.
            Assert.Equal(700, Res(ResourceId.Steam));
            Press(Selection.CancelButton);
            Box.OnAction();
            RunFrames(2);
            Assert.Equal(850, Res(ResourceId.Steam));
            Assert.False(mine.UnderConstruction);
            Upgrade();
            var gems = Res(ResourceId.Gems);
            Press(Selection.ImmediateButton);
            // Finishing the second upgrade at once now asks for gems in a box, so gems drop by at
            // least one.
            Box.CostButton.OnClick();
            RunFrames(2);

            Assert.Equal(2, mine.Level);
            Assert.InRange(Res(ResourceId.Gems), 0, gems - 1);

            Start();

            Assert.Equal(2, Find(StarterConfig.Hq).Level);
            Assert.Equal(2, Find(StarterConfig.GoldMine).Level);
            Assert.Empty(Errors);
        }

        [Fact]
        public void ANewMineStartsEmptyAndItsCollectButtonTakesWhatTheBoostedMineMade()
        {
            Start();
            TapOn(Find(StarterConfig.GoldMine));
            // A new mine has nothing to collect until the boost has run for some frames.
            Assert.False(Selection.CollectButton.Button.interactable);
            Press(Selection.BoostButton);
            Assert.Equal(495, Res(ResourceId.Gems));

            Assert.True(RunUntil(() => Selection.CollectButton.Button.interactable));
            Press(Selection.CollectButton);

            var gold = Res(ResourceId.Gold);
            // The collected gold is between 1 and 10 on top of the starting 1000.
            Assert.InRange(gold, 1001, 1010);
            Assert.False(Selection.CollectButton.Button.interactable);

            Start();

            Assert.Equal(gold, Res(ResourceId.Gold));
            Assert.Empty(Errors);
        }

        [Fact]
        public void AnObstacleIsRemovedForItsRewardAndDisarmedTrapsReloadOneOrAllForGood()
        {
            Start();
            TapAt(Share.City.Obstacles[0].Position);
            Press(Selection.RemoveObstacle);
            // Removing the obstacle costs 100 gold.
            Assert.Equal(900, Res(ResourceId.Gold));
            Press(Selection.ImmediateButton);
            Box.CostButton.OnClick();
            RunFrames(2);
            Assert.Empty(Share.City.Obstacles);
            // Finishing the removal at once costs 1 gem, and the obstacle's reward is 2 gems.
            Assert.Equal(500 - 1 + 2, Res(ResourceId.Gems));

            Home.OnBeginBuild(Share.ConfigCity.Building[StarterConfig.Trap]);
            RunFrames(2);
            Press(Selection.BuildButton);
            Press(Selection.BuildButton);
            var traps = Share.City.Buildings.Where(b => b.DescriptionId == StarterConfig.Trap).ToArray();
            Assert.Equal(2, traps.Length);
            // The 100 gold spent on the obstacle stays spent, and each trap costs 100, which
            // leaves 700.
            Assert.Equal(1000 - 100 - 2 * 100, Res(ResourceId.Gold));
            DisarmTraps();
            TapOn(traps[0]);
            Press(Selection.ReloadButton);
            // Reloading one disarmed trap costs 50.
            Assert.Equal(650, Res(ResourceId.Gold));
            DisarmTraps();
            TapOn(traps[1]);
            Press(Selection.ReloadAllButton);
            // After disarming again, Reload All pays 50 for each of the two traps.
            Assert.Equal(550, Res(ResourceId.Gold));

            Start();

            TapOn(Find(StarterConfig.Trap));
            // After a restart the traps are still armed, so no reload is offered and the gold is
            // unchanged.
            Assert.False(Selection.ReloadButton.gameObject.activeSelf);
            Assert.Equal(550, Res(ResourceId.Gold));
            Assert.Empty(Errors);
        }

        [Fact]
        public void TheSelectionsInfoAndTheShopItemsInfoButtonShowTheBuildingsNumbers()
        {
            Start();
            TapOn(Find(StarterConfig.Hq));
            Press(Selection.InfoButton);

            var layer = Object.FindObjectOfType<BuildingInfoLayer>();
            var info = layer.GetComponentInChildren<BuildingInfoScript>();
            Assert.Equal("Building.hq (level 1)", HeaderText(layer));
            Assert.Equal("Hitpoints: 100", Text(info.Bars[0], "Label"));
            layer.Close();
            RunFrames(2);
            ShopItem("defence", StarterConfig.Mortar).InfoButton.OnPointerClick(null);
            RunFrames(2);

            Assert.IsType<BuildingInfoScene>(Share.Scenes.TopScene);
            // The layer and info found for the HQ are reused here, so the shop's info button must
            // open the same objects with the mortar's numbers.
            Assert.Equal("Building.t_-_mortir", HeaderText(layer));
            Assert.Equal("Damage per second: 1", Text(info.Bars[1], "Label"));
            Assert.True(info.Parameters.activeInHierarchy);
            layer.Close();
            RunFrames(2);
            ShopItem("defence", StarterConfig.Wall).InfoButton.OnPointerClick(null);
            RunFrames(2);
            Assert.Equal("Building.wall", HeaderText(layer));
            Assert.Empty(Errors);
        }

        [Fact]
        public void GemsBuySteamAndAShieldInTheShopOpenedFromTheirCounters()
        {
            Start();
            Home.Layer.SteamController.OnClick();
            RunFrames(2);
            Object.FindObjectsOfType<ShopButton>().Single(b => b.TreasureCount.Resource == ResourceId.Steam).OnClick();
            RunFrames(2);
            // Steam is bought with 3 gems and brings steam to 1500.
            Assert.Equal(1500, Res(ResourceId.Steam));
            Assert.Equal(497, Res(ResourceId.Gems));
            Home.Layer.ShieldController.OnClick();
            RunFrames(2);
            Object.FindObjectsOfType<ShopButton>().Single().OnClick();
            RunFrames(2);
            // The shield costs 100 gems and, after a restart, still lasts more than 23 hours from
            // now.
            Assert.Equal(397, Res(ResourceId.Gems));

            Start();

            Assert.Equal(1500, Res(ResourceId.Steam));
            Assert.True(Share.User.Shield > System.DateTime.UtcNow.AddHours(23));
            Assert.Empty(Errors);
        }

        [Fact]
        public void TheCameraTurnedByTwoFingersResetsToItsStart()
        {
            Start();
            var start = Camera.main.transform.rotation;
            var center = Screen(Ground);
            for (var i = 0; i <= 10; i++)
            {
                // Two fingers on opposite sides of the ground point turn 6 degrees a frame, 60
                // degrees over the 11 touches, with Began first and Ended last.
                var turn = Quaternion.Euler(0, 0, 6 * i) * new Vector3(100, 0, 0);
                var phase = i == 0 ? TouchPhase.Began : i == 10 ? TouchPhase.Ended : TouchPhase.Moved;
                UnityEngine.Input.InjectTouches(true,
                    new UnityEngine.Touch {fingerId = 0, position = center + (Vector2)turn, phase = phase},
                    new UnityEngine.Touch {fingerId = 1, position = center - (Vector2)turn, phase = phase});
                RunFrames(1);
            }
            RunFrames(10);
            // The third argument is the number of decimal places compared: the yaw must no longer
            // be 45.
            Assert.NotEqual(45, Camera.main.transform.rotation.eulerAngles.y, 1);
            Assert.True(Home.Layer.ResetCamera.activeSelf);
            Home.Layer.OnResetCamera();
            // 60 frames give the reset time to turn the camera back to its starting yaw and hide
            // the reset button.
            RunFrames(60);

            Assert.Equal(start.eulerAngles.y, Camera.main.transform.rotation.eulerAngles.y, 1);
            Assert.False(Home.Layer.ResetCamera.activeSelf);
            Assert.Empty(Errors);
        }

        // Helpers: what the player taps and sees.

        /// <summary>Empty ground, off every building the jobs place.</summary>
        private static readonly FVector Ground = new FVector(35, 35);

        /// <summary>
        /// The home scene, read through Share each time.
        /// </summary>
        private static HomeScene Home
        {
            get { return Share.PrimaryScenes.HomeScene; }
        }

        private static SelectionLayer Selection
        {
            // Looked up again on each use, so it finds the selection layer that is current after
            // scene changes.
            get { return Object.FindObjectOfType<SelectionLayer>(); }
        }

        /// <summary>The message box while it shows, else null.</summary>
        private static MessageBoxLayer Box
        {
            // Several message boxes may exist, but only the active one is returned.
            get { return Object.FindObjectsOfType<MessageBoxLayer>().FirstOrDefault(b => b.Active); }
        }

        private static Building Find(int description)
        {
            // The last building with that description, which is the newest one where builds
            // append.
            return Share.City.Buildings.Last(b => b.DescriptionId == description);
        }

        private static string HeaderText(UiLayerWithFrame layer)
        {
            return Text(layer.Header, "Text");
        }

        private static string Text(Component owner, string name)
        {
            // Searches inactive children too and picks the first text object with the given name.
            return owner.GetComponentsInChildren<TextMeshProUGUI>(true).First(t => t.name == name).text;
        }

        private static void Press(SelectionButtonScript button)
        {
            // The click is sent with no event data, and two frames let the UI react.
            button.Button.OnPointerClick(null);
            RunFrames(2);
        }

        /// <summary>A tap on the building, after one on the ground when something is selected (a tap on
        /// the selection or next to it deselects).</summary>
        private static void TapOn(Building building)
        {
            if (Home.SelectedCityObject != null)
                TapAt(Ground);
            TapAt(building.Position);
        }

        private static void TapAt(FVector position)
        {
            TapWorld(View.Model2View(position));
            RunFrames(2);
        }

        private static Vector2 Screen(FVector position)
        {
            return Camera.main.WorldToScreenPoint(View.Model2View(position));
        }

        private static void Drag(FVector from, FVector to)
        {
            // The drag is one Began touch, four Moved touches at quarter steps along the screen
            // line, and one Ended touch.
            Touch(Screen(from), TouchPhase.Began);
            for (var i = 1; i <= 4; i++)
                Touch(Vector2.Lerp(Screen(from), Screen(to), i / 4f), TouchPhase.Moved);
            Touch(Screen(to), TouchPhase.Ended);
            RunFrames(2);
        }

        /// <summary>Opens the shop's category and returns the item of the building.</summary>
        private static ShopButton ShopItem(string category, int building)
        {
            Home.Layer.OnShop();
            RunFrames(2);
            Object.FindObjectsOfType<ShopCategoryButton>().First(c => c.CategoryName == category).OnClick();
            RunFrames(2);
            // Shop buttons are matched by the building's display name, so two buildings with the
            // same name would be ambiguous.
            var title = Share.ConfigCity.Building[building].DisplayName();
            return Object.FindObjectsOfType<ShopButton>().First(b => b.SimpleTitleText.text == title);
        }

        /// <summary>
        /// Places the building where the preview starts and finishes it at once (free while the
        /// headquarters is at level 1).
        /// </summary>
        private static Building BuildNow(int building)
        {
            Home.OnBeginBuild(Share.ConfigCity.Building[building]);
            RunFrames(2);
            Press(Selection.BuildButton);
            // Build places the building, and Immediate finishes it.
            Press(Selection.ImmediateButton);
            return Find(building);
        }

        /// <summary>Taps Upgrade on the selection, then the info window's upgrade button.</summary>
        private static void Upgrade()
        {
            Press(Selection.UpgradeButton);
            Assert.IsType<BuildingInfoScene>(Share.Scenes.TopScene);
            Object.FindObjectOfType<BuildingInfoScript>().UpgradeButton.OnClick();
            RunFrames(2);
        }

        /// <summary>The debug settings' first button disarms every trap, as a defence would.</summary>
        private static void DisarmTraps()
        {
            Home.Layer.OnSettings();
            RunFrames(2);
            var settings = Object.FindObjectOfType<SettingsLayer>();
            // Closing through the header returns to the home screen before the next tap.
            settings.OnDebug1();
            settings.Header.OnClose();
            RunFrames(2);
        }

        private static void BuyInShop(string category, int building)
        {
            // Buying starts the placement preview; the caller still presses Build to place it.
            ShopItem(category, building).OnClick();
            RunFrames(2);
        }
    }
}
