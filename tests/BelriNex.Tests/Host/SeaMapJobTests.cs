using System.Linq;
using BelriNex.GameServer;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Home;
using BelriNex.Unity.Game.Ui.Pve;
using Common.Geometry;
using Common.Nexus;
using Unity.GameEngine;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace BelriNex.Tests.Host
{
    public class SeaMapJobTests : HostJobs
    {
        /// <summary>Home's battle button, then the explore choice: the sea map with the ship at home.</summary>
        private PveScene OpenMap()
        {
            Start();
            Object.FindObjectOfType<HomeSceneLayer>().OnBattle();
            RunFrames(2);
            Object.FindObjectOfType<PveSelectLayer>().OnPve();
            RunUntil(() => !Share.Graphics.Camera3D.Moving);
            RunFrames(2);
            return Assert.IsType<PveScene>(Share.Scenes.TopScene);
        }

        private static Vector2 CellOnScreen(Vector cell)
        {
            return Share.Graphics.Camera3D.CameraRaw.WorldToScreenPoint(ViewPve.CellCenter2View(cell));
        }

        /// <summary>A finger drawn from the first cell through the others.</summary>
        private static void Drag(params Vector[] cells)
        {
            Touch(CellOnScreen(cells[0]), TouchPhase.Began);
            foreach (var cell in cells.Skip(1))
                Touch(CellOnScreen(cell), TouchPhase.Moved);
            Touch(CellOnScreen(cells.Last()), TouchPhase.Ended);
        }

        /// <summary>Barracks built and warriors trained at once, paid in gems.</summary>
        private static void TrainWarriors(int count)
        {
            var city = Share.CityService;
            Assert.Equal(ChangeCityReply.Success, city.Build(Share.ConfigCity.Building[StarterConfig.Barracks], new FVector(8.5f, 30.5f), Rotation.R0, true));
            Assert.Equal(ChangeCityReply.Success, city.ImmediateBuild(0, true));
            var barracks = Share.City.Buildings.Count - 1;
            Assert.Equal(ChangeCityReply.Success, city.Produce(barracks, Share.ConfigCity.Unit[StarterConfig.Warrior], count, true));
            Assert.Equal(ChangeCityReply.Success, city.ImmediateComplete(barracks, true));
        }

        /// <summary>
        /// Back to the city through the map's home button. A test that ends elsewhere leaves its home
        /// scene in Share, and the next test's Start would stop on it.
        /// </summary>
        private static void GoHome()
        {
            while (!(Share.Scenes.TopScene is PveScene))
                Share.Scenes.TopScene.Close();
            Layer<PveSceneLayer>().OnClickButtonGoHome();
            RunFrames(2);
            Assert.IsType<HomeScene>(Share.Scenes.TopScene);
        }

        private static T Layer<T>() where T : UiLayerBase
        {
            return Object.FindObjectOfType<T>();
        }

        [Fact]
        public void EmptyShipIsRefusedAndTheArmyPickerOpens()
        {
            OpenMap();
            Drag(Share.User.Pve.Map.Path.Position, new Vector(1, 2));
            Layer<PveSceneLayer>().OnClickButtonStart();
            RunFrames(2);

            Assert.True(Share.User.Pve.Map.Path.AtHome);
            Assert.IsType<LayeredScene<PveArmyPickerLayer>>(Share.Scenes.TopScene);
            Assert.True(Errors.Count == 0, string.Join("\n---\n", Errors));
            GoHome();
        }
    }
}
