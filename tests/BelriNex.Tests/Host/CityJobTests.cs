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
            Drag(Home.SelectedObjectPosition.Value, new FVector(30.5f, 30.5f));
            Press(Selection.BuildButton);
            Press(Selection.BuildButton);
            BuyInShop("defence", StarterConfig.Mortar);
            Press(Selection.BuildButton);

            var walls = Share.City.Buildings.Where(b => b.DescriptionId == StarterConfig.Wall).ToArray();
            Assert.Equal(2, walls.Length);
            Assert.Equal(new FVector(30.5f, 30.5f), walls[0].Position);
            Assert.True(Find(StarterConfig.Mortar).UnderConstruction);
            Assert.Equal(1000 - 2 * 50 - 500, Res(ResourceId.Gold));
            Assert.False(ShopButton("defence", StarterConfig.Mortar).Enabled);

            BuyInShop("army", StarterConfig.Barracks);
            Press(Selection.BuildButton);

            Assert.Equal("MessageBox.AllWorkersBusy.Header", HeaderText(Box));
            Assert.DoesNotContain(Share.City.Buildings, b => b.DescriptionId == StarterConfig.Barracks);
            Assert.Equal(400, Res(ResourceId.Gold));
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void ATapSelectsABuildingWithTheActionsOfItsKindAndATapOnTheGroundDeselects()
        {
            Start();
            var barracks = BuildNow(StarterConfig.Barracks);
            var lab = BuildNow(StarterConfig.Laboratory);

            TapAt(Find(StarterConfig.Hq).Position);
            Assert.Equal("Building.hq (Lvl 1)", Selection.TitleText.text);
            Assert.True(Selection.UpgradeButton.gameObject.activeSelf);
            TapAt(new FVector(35, 35));
            Assert.Null(Home.SelectedCityObject);
            Assert.False(Selection.HasActions());

            TapAt(barracks.Position);
            Assert.True(Selection.ProduceButton.gameObject.activeSelf);
            TapAt(lab.Position);
            Assert.True(Selection.ResearchButton.gameObject.activeSelf);
            TapAt(Find(StarterConfig.ShipDock).Position);
            Assert.True(Selection.GotoPveButton.gameObject.activeSelf);
            TapAt(Find(StarterConfig.ClanBunker).Position);
            Assert.Equal("Selection.Repair", Selection.UpgradeButton.Label.text);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void ADraggedBuildingMovesUnlessOntoAnotherAndAWallLineTurnsAsOne()
        {
            Start();
            var hq = Find(StarterConfig.Hq);
            TapAt(hq.Position);
            Drag(hq.Position, new FVector(10, 30));
            Assert.Equal(new FVector(10, 30), hq.Position);

            Drag(hq.Position, Find(StarterConfig.ArmyCamp).Position);
            Assert.NotEqual(Color.white, Object.FindObjectOfType<SelectedBuildingNameAnimator>().BuildingName.color);
            TapAt(new FVector(35, 35));
            Assert.Equal(new FVector(10, 30), hq.Position);

            Home.OnBeginBuild(Share.ConfigCity.Building[StarterConfig.Wall]);
            RunFrames(2);
            Drag(Home.SelectedObjectPosition.Value, new FVector(30.5f, 30.5f));
            for (var i = 0; i < 3; i++)
                Press(Selection.BuildButton);
            Press(Selection.CancelButton);
            TapAt(new FVector(30.5f, 30.5f));
            Press(Selection.SelectLineButton);
            Assert.Equal(3, Home.SelectedCount());
            Press(Selection.RotateLineButton);
            var line = Share.City.Buildings.Where(b => b.DescriptionId == StarterConfig.Wall).Select(b => b.Position).ToArray();
            Assert.All(line, p => Assert.Equal(30.5f, p.X.ToFloat()));
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));

            Start();

            Assert.Equal(new FVector(10, 30), Find(StarterConfig.Hq).Position);
            Assert.Equal(line, Share.City.Buildings.Where(b => b.DescriptionId == StarterConfig.Wall).Select(b => b.Position));
        }

        [Fact]
        public void UpgradesCancelHalfRefundedBuyTheMissingGoldFinishWithGemsAndBoostTheBarracks()
        {
            Start();
            BuildNow(StarterConfig.Barracks);
            Press(Selection.BoostButton);
            Assert.Equal(490, Res(ResourceId.Gems));
            Assert.False(Selection.BoostButton.Button.interactable);

            var hq = Find(StarterConfig.Hq);
            TapAt(hq.Position);
            Upgrade();
            Assert.Equal("MessageBox.NotEnoughGold.Header", HeaderText(Box));
            Box.CostButton.OnClick();
            RunFrames(2);
            Assert.Equal(0, Res(ResourceId.Gold));
            Assert.True(hq.UnderConstruction);
            Press(Selection.ImmediateButton);
            Assert.Equal(2, hq.Level);

            var mine = Find(StarterConfig.GoldMine);
            TapAt(mine.Position);
            Upgrade();
            Assert.Equal(700, Res(ResourceId.Steam));
            Press(Selection.CancelButton);
            Box.OnAction();
            RunFrames(2);
            Assert.Equal(850, Res(ResourceId.Steam));
            Assert.False(mine.UnderConstruction);
            Upgrade();
            var gems = Res(ResourceId.Gems);
            Press(Selection.ImmediateButton);
            Box.CostButton.OnClick();
            RunFrames(2);

            Assert.Equal(2, mine.Level);
            Assert.InRange(Res(ResourceId.Gems), 0, gems - 1);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        // Helpers: what the player taps and sees.

        private static HomeScene Home
        {
            get { return Share.PrimaryScenes.HomeScene; }
        }

        private static SelectionLayer Selection
        {
            get { return Object.FindObjectOfType<SelectionLayer>(); }
        }

        /// <summary>The message box while it shows, else null.</summary>
        private static MessageBoxLayer Box
        {
            get { return Object.FindObjectsOfType<MessageBoxLayer>().FirstOrDefault(b => b.Active); }
        }

        private static int Res(ResourceId resource)
        {
            return Share.City.Resources.Value[resource];
        }

        private static Building Find(int description)
        {
            return Share.City.Buildings.Last(b => b.DescriptionId == description);
        }

        private static string HeaderText(UiLayerWithFrame layer)
        {
            return layer.Header.GetComponentsInChildren<TextMeshProUGUI>(true).First(t => t.name == "Text").text;
        }

        private static void Press(SelectionButtonScript button)
        {
            button.Button.OnPointerClick(null);
            RunFrames(2);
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
            Touch(Screen(from), TouchPhase.Began);
            for (var i = 1; i <= 4; i++)
                Touch(Vector2.Lerp(Screen(from), Screen(to), i / 4f), TouchPhase.Moved);
            Touch(Screen(to), TouchPhase.Ended);
            RunFrames(2);
        }

        /// <summary>Opens the shop's category and returns the item of the building.</summary>
        private static ShopButton ShopButton(string category, int building)
        {
            Home.Layer.OnShop();
            RunFrames(2);
            Object.FindObjectsOfType<ShopCategoryButton>().First(c => c.CategoryName == category).OnClick();
            RunFrames(2);
            var title = Share.ConfigCity.Building[building].DisplayName();
            return Object.FindObjectsOfType<ShopButton>().First(b => b.SimpleTitleText.text == title);
        }

        /// <summary>
        /// Places the building where the preview starts and finishes it at once (free for a
        /// one-minute build).
        /// </summary>
        private static Building BuildNow(int building)
        {
            Home.OnBeginBuild(Share.ConfigCity.Building[building]);
            RunFrames(2);
            Press(Selection.BuildButton);
            Press(Selection.ImmediateButton);
            RunFrames(2);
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

        private static void BuyInShop(string category, int building)
        {
            ShopButton(category, building).OnClick();
            RunFrames(2);
        }
    }
}
