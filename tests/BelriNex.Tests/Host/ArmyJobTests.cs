using System.Linq;
using Common.Geometry;
using BelriNex.GameServer;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Home;
using TMPro;
using Unity.Localization;
using UnityEngine.EventSystems;
using Xunit;
using Object = UnityEngine.Object;

namespace BelriNex.Tests.Host
{
    public class ArmyJobTests : HostJobs
    {
        [Fact]
        public void TrainUnitsByTapAndHoldUntilTheSteamRunsOut()
        {
            var barracks = StartWithArmyBuildings();
            // The gold mine's upgrade takes 300 of the 500 steam left.
            Assert.Equal(ChangeCityReply.Success, Share.CityService.Upgrade(Share.City.Buildings.First(b => b.DescriptionId == StarterConfig.GoldMine).Index, true));
            var army = OpenArmy(barracks);

            Press(Panel(army, StarterConfig.Warrior), 1);
            Press(Panel(army, StarterConfig.Archer), 1);
            Assert.Equal(new[] {1, 1}, Queued(barracks));
            Assert.Equal(150, Share.City.Resources.Value[ResourceId.Steam]);
            Press(Panel(army, StarterConfig.Warrior), 20);
            Assert.InRange(Queued(barracks)[2], 3, 8);
            Press(Panel(army, StarterConfig.Archer), 120);
            Assert.True(Share.City.Resources.Value[ResourceId.Steam] < 25);
            var queued = Queued(barracks);
            Press(Panel(army, StarterConfig.Warrior), 1);
            Assert.Equal(queued, Queued(barracks));
            Assert.True(Shown(LangUtils.Lang("MessageBox.NotEnoughSteam.Header")));
            Assert.Empty(Errors);
        }

        /// <summary>
        /// A new player's city (with its army camp) with the barracks, the spell factory and the
        /// laboratory built and finished at once, which leaves 300 gold and 500 steam; returns the
        /// barracks.
        /// </summary>
        private ProducerBuilding StartWithArmyBuildings()
        {
            Start();
            var barracks = Build(StarterConfig.Barracks);
            Build(StarterConfig.SpellFactory);
            Build(StarterConfig.Laboratory);
            Errors.Clear();
            return (ProducerBuilding)barracks;
        }

        /// <summary>
        /// A building placed and finished at once with gems, through the client's city calls as
        /// the shop's Build and finish-now buttons make them.
        /// </summary>
        private static Building Build(int id)
        {
            var description = Share.ConfigCity.Building[id];
            var place = BuildingsUtils.FindRandomFreePlace(Share.City, description, Rotation.R0).Value;
            Assert.Equal(ChangeCityReply.Success, Share.CityService.Build(description, place, Rotation.R0, true));
            var building = Share.City.Buildings.Last();
            Assert.Equal(ChangeCityReply.Success, Share.CityService.ImmediateBuild(BuildingUtils.Worker(building).Owner.FindIndex(building), true));
            RunFrames(1);
            return building;
        }

        private static ArmyLayer OpenArmy(ProducerBuilding producer)
        {
            Share.PrimaryScenes.ShowArmy(producer);
            RunFrames(2);
            return Share.PrimaryScenes.ArmyScene.Layer;
        }

        private static WeaponPanelScript Panel(ArmyLayer army, int id)
        {
            return army.ProducerView.ProductionList.GetComponentsInChildren<WeaponPanelScript>().First(p => p.Index == id);
        }

        /// <summary>
        /// The counts in the producer's queue, slot by slot.
        /// </summary>
        private static int[] Queued(ProducerBuilding producer)
        {
            return producer.Queue.Select(q => q.Count).ToArray();
        }

        /// <summary>
        /// A finger on the panel's button for the given frames, then lifted.
        /// </summary>
        private static void Press(WeaponPanelScript panel, int frames)
        {
            var data = new PointerEventData(EventSystem.current);
            panel.ThisButton.OnPointerDown(data);
            RunFrames(frames);
            panel.ThisButton.OnPointerUp(data);
            panel.ThisButton.OnPointerClick(data);
            RunFrames(1);
        }

        private static bool Shown(string text)
        {
            return Object.FindObjectsOfType<TextMeshProUGUI>().Any(t => t.text == text);
        }
    }
}
