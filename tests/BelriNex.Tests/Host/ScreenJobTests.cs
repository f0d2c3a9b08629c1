/*
 * Drives the parts shared by every screen on a client started as player "a", through layer
 * handlers, injected keys and taps, and frames run after each step so client updates and server
 * replies land before the asserts. The message-box test covers the back-key quit question, a plain
 * warning and the not-enough dialog whose cost button buys the shortfall with gems. The selection
 * test taps the headquarters through the main camera. The shop test walks each category and then
 * buys from the treasure list. Each test ends by requiring that no error, exception or assert was
 * logged.
 */
using System.Linq;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Home;
using TMPro;
using Unity.Localization;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace BelriNex.Tests.Host
{
    /// <summary>
    /// The parts every screen shares: the message box, the selected building, the shop.
    /// </summary>
    public class ScreenJobTests : HostJobs
    {
        [Fact]
        public void MessageBoxShowsWarningsYesNoQuestionsAndCostDialogs()
        {
            Start();
            // The box is taken up front so the question it shows can be read straight off its
            // fields.
            var box = MessageBoxLayer.Instantiate();

            // The back key on the home screen asks whether to quit; No keeps playing.
            UnityEngine.Input.InjectKey(KeyCode.Escape, true);
            RunFrames(1);
            // The key is held for one frame and released in the next, so the press spans two
            // frames.
            UnityEngine.Input.InjectKey(KeyCode.Escape, false);
            RunFrames(1);
            Assert.True(box.gameObject.activeSelf);
            Assert.Equal(LangUtils.Lang("MessageBox.QuitGame.Question"), box.MessageText.text);
            Assert.Equal(LangUtils.Lang("No"), box.CancelButton.GetComponentInChildren<TextMeshProUGUI>().text);
            // OnClose answers No; the test then waits until the box has hidden rather than
            // trusting one frame.
            box.OnClose();
            RunUntil(() => !box.gameObject.activeSelf);
            Assert.False(box.gameObject.activeSelf);
            // HasQuit stays false, so answering No did not quit.
            Assert.False(UnityEngine.Engine.HasQuit);

            MessageBoxLayer.Warning("Warning text");
            RunFrames(1);
            Assert.Contains(Object.FindObjectsOfType<TextMeshProUGUI>(), t => t.text == "Warning text" && t.gameObject.activeInHierarchy);

            // Short of 500 gold: the dialog offers them for gems, and its cost button buys them.
            var gold = Res(ResourceId.Gold);
            var gems = Res(ResourceId.Gems);
            var price = Share.ConfigCity.Shop.ResourcePrice(500, ResourceId.Gold);
            // The cost is the balance plus 500, so the gap is exactly 500; with 1200 gold on hand
            // the cost is 1700.
            MessageBoxLayer.ShowNotEnough(new Cost(ResourceId.Gold, gold + 500));
            RunFrames(1);
            Assert.True(box.CostButton.gameObject.activeInHierarchy);
            Assert.Equal(price.ToString(), box.CostButton.transform.Find("Cost").GetComponent<TextMeshProUGUI>().text);
            box.CostButton.OnClick();
            // Two frames are given for the purchase to take effect before the resources are read.
            RunFrames(2);
            // Gold rises by the gap and gems fall by the price shown on the cost button.
            Assert.Equal(gold + 500, Res(ResourceId.Gold));
            Assert.Equal(gems - price, Res(ResourceId.Gems));
            Assert.Empty(Errors);
        }

        [Fact]
        public void TapOnABuildingSelectsItAndShowsItsName()
        {
            Start();
            // The headquarters is found by its special type in the city model.
            var hq = Share.City.Buildings.First(b => b.Description.SpecialType == SpecialBuilding.Hq);

            // Model2View turns the building's model centre into a world point, and TapWorld
            // projects that through the main camera into a screen tap.
            TapWorld(View.Model2View(hq.Rect().Center));
            RunFrames(30);

            // Assert.Same requires the very building object, not an equal copy.
            Assert.Same(hq, Share.PrimaryScenes.HomeScene.SelectedCityObject);
            Assert.Equal(hq.Description.DisplayName(), Object.FindObjectOfType<SelectedBuildingNameAnimator>().BuildingName.text);
            // The selection's sound is played on the UI source that the sound engine adds to the listener.
            Assert.NotNull(Camera.main.GetComponent<AudioSource>());
            // The home scene's music is the host's placeholder track.
            Assert.Contains(Object.FindObjectsOfType<AudioSource>(), s => s.clip != null && s.clip.name == "home_music");
            Assert.Empty(Errors);
        }

        [Fact]
        public void ShopCategoriesShowTheirItemsAndOneTapBuysOneLotWhileAnUnpaidGemPackGrantsNothing()
        {
            Start();
            // The shop is opened through the home layer's handler rather than by a tap.
            Share.PrimaryScenes.HomeScene.Layer.OnShop();
            RunFrames(2);
            var shop = Object.FindObjectOfType<ShopLayer>();
            var categories = shop.Categories.GetComponentsInChildren<ShopCategoryButton>();
            var config = Share.ConfigCity.Shop;
            // The buttons must follow GetShopCategories in order, since categories[0] is later
            // opened as the treasure.
            Assert.Equal(config.GetShopCategories(), categories.Select(c => c.CategoryName));

            foreach (var category in categories)
            {
                category.OnClick();
                RunFrames(2);
                // Treasure lists real-money goods and treasure lots together, shield counts
                // config.Shield, and any other category reads its own array; 2 real goods and 3
                // lots give 5 items.
                var expected = category.CategoryName == "treasure" ? config.RealGoods.Length + config.Treasure.Length
                    : category.CategoryName == "shield" ? config.Shield.Count : config.Categories[category.CategoryName].Length;
                Assert.Equal(expected, Items(shop).Length);
                // Back to the category list before the next button is clicked.
                shop.ShowCategories();
            }

            // After every other category, the treasure: the gem pack goes unpaid, the gold lot
            // buys its gold and nothing else.
            categories[0].OnClick();
            RunFrames(2);
            var gold = Res(ResourceId.Gold);
            var gems = Res(ResourceId.Gems);
            // Item 0 is taken as the gem pack and item 1 as the gold lot.
            Items(shop)[0].OnClick();
            RunFrames(2);
            Assert.Equal(gems, Res(ResourceId.Gems));
            var lot = Items(shop)[1];
            // The shown amount may hold spaces between digit groups, so they are removed before
            // parsing; "10 000" parses to 10000.
            var amount = int.Parse(lot.TreasureCount.transform.Find("Amount").GetComponent<TextMeshProUGUI>().text.Replace(" ", ""));
            lot.OnClick();
            RunFrames(2);

            Assert.Equal(gold + amount, Res(ResourceId.Gold));
            Assert.Equal(gems - config.ResourcePrice(amount, ResourceId.Gold), Res(ResourceId.Gems));
            Assert.IsType<HomeScene>(Share.Scenes.TopScene);
            // After the purchase the player is still at home with no new building being placed.
            Assert.False(Share.PrimaryScenes.HomeScene.SelectedNewBuilding());
            Assert.Empty(Errors);
        }

        /// <summary>
        /// Only the open category's buttons count, since they are read from the scroll view's
        /// content.
        /// </summary>
        private static ShopButton[] Items(ShopLayer shop)
        {
            return shop.CategoryContent.content.GetComponentsInChildren<ShopButton>();
        }
    }
}
