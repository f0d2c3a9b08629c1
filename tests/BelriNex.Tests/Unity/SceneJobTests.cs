/*
 * Runs the home, battle replay and sea map scenes on the engine with the client never connected.
 * The constructor builds the start scene against a port nothing listens on. It then feeds the
 * client's own event interface the starter config and a new user's city. Each test then shows a
 * scene, runs frames, and inspects objects under the scene root or the shared state. Dispose
 * resets the engine and removes the temp data folder.
 */
using System;
using System.IO;
using System.Reflection;
using BelriNex.Common.Net;
using BelriNex.GameServer;
using BelriNex.Host;
using BelriNex.Model.Battle;
using BelriNex.Model.Types;
using BelriNex.Tests.Model;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Components.Pve;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Battle;
using BelriNex.Unity.Game.Ui.Home;
using BelriNex.Unity.Game.Ui.Pve;
using Client.Net;
using Common.Geometry;
using Common.Nexus;
using Unity.GameEngine;
using Unity.Net;
using UnityEngine;
using Xunit;

namespace BelriNex.Tests.Unity
{
    /// <summary>
    /// The scenes on the start scene's setup with no server: the client holds the starter config and
    /// a new account's city, as the server's config items and City event would leave them.
    /// </summary>
    [Collection("Engine")]
    public class SceneJobTests : IDisposable
    {
        /// <summary>
        /// Temp folder for this instance's client data, deleted in Dispose.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "belrinex-" + Guid.NewGuid().ToString("N"));

        public SceneJobTests()
        {
            UnityEngine.Engine.Reset();
            ClientContextBase.DataRoot = _root;
            PlayerPrefs.UseFile(null);
            // Nothing listens on port 1: the client stays offline.
            StartScene.Build("127.0.0.1:1");
            // One frame runs before Enter, so the start scene's first update has happened by the
            // time events are fed in.
            UnityEngine.Engine.RunFrames(1);
            Enter();
        }

        /// <summary>
        /// Plays the server's part of entering, through the client's own event handlers: every
        /// starter config item, then the city of a new account (User.MakeDefault) block by block.
        /// </summary>
        private static void Enter()
        {
            // Reads the client's private so field to reach its IUserEvents handler, so the test
            // runs the same handlers that incoming server events would.
            var events = (IUserEvents)typeof(ClientBase).GetField("so", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Share.Client);
            foreach (var item in StarterConfig.Create(ModelFixture.Log))
                events.ConfigItem(item.Id, item.DataSource);
            var user = ModelFixture.NewUser();
            var serialization = ModelFixture.Serialization();
            var view = new ByteWriter(4096, int.MaxValue);
            // Each block is written as an id byte, then a 32-bit length, then the bytes. Blocks
            // that WriteBlock declines are skipped entirely, so the view holds only blocks that
            // were written.
            foreach (var id in serialization.Blocks)
            {
                // A fresh writer per block lets its Position serve as that block's length.
                var block = new ByteWriter(1024, int.MaxValue);
                if (!serialization.WriteBlock(user, id, block))
                    continue;
                view.WriteUInt8(id);
                view.WriteUInt32((uint)block.Position);
                view.WriteBytes(block.MakeData(0, block.Position), 0, block.Position);
            }
            events.City(DateTime.UtcNow, TimeSpan.Zero, 1, new ByteView(view));
        }

        public void Dispose()
        {
            UnityEngine.Engine.Reset();
            if (Directory.Exists(_root))
                Directory.Delete(_root, true);
        }

        [Fact]
        public void HomeSceneShowsOneObjectPerBuilding()
        {
            Share.StartGame();
            UnityEngine.Engine.RunFrames(5);

            var home = Assert.IsType<HomeScene>(Share.Scenes.TopScene);
            var buildings = home.Root.transform.Find("Buildings");
            // The Buildings object holds one child per city building plus two other children.
            Assert.Equal(Share.City.Buildings.Count, buildings.childCount - 2);
        }

        [Fact]
        public void RecordedBattleReplaysInTheBattleSceneToItsEnd()
        {
            var recorded = RecordBattle();
            var writer = new ByteWriter(4096, int.MaxValue);
            // The battle is written with the same serialization settings it was recorded with.
            new BattleSerialization(ModelFixture.Log, true).WriteAll(recorded, writer);
            var battleId = new ObjectId(3, 1L);

            // The battle scene is put into replay mode for this id before the battle data arrives
            // through the informer events.
            Share.PrimaryScenes.ShowBattleScene().Replay(battleId);
            ((IInformerEvents)Share.Client.Info).BattleData(battleId, new ByteView(writer));
            // Four frames per recorded tick give the replay time to reach its end and show the
            // completion layer.
            UnityEngine.Engine.RunFrames(recorded.CurrentTick * 4);

            var replay = Share.BattleService.Battle;
            Assert.True(replay.Stopped);
            // Stopping at the same tick with the same damage shows the replay ran the recorded
            // battle through.
            Assert.Equal(recorded.CurrentTick, replay.CurrentTick);
            Assert.Equal(recorded.Summary.Damage, replay.Summary.Damage);
            Assert.IsType<LayeredScene<ReplayBattleCompleteLayer>>(Share.Scenes.TopScene);
        }

        /// <summary>
        /// A new account's six warriors and two archers landed west of another new account's city,
        /// fought out.
        /// </summary>
        private static Battle RecordBattle()
        {
            var attacker = ModelFixture.NewUser();
            // TrainArmy(6, 2) gives the attacker the six warriors and two archers.
            attacker.TrainArmy(6, 2);
            var defender = ModelFixture.NewUser();
            var battle = new Battle(new BattleSerialization(ModelFixture.Log, true), attacker.Config, ModelFixture.Log, BattleMode.Battle)
            {
                Attacker = new Attacker(attacker.Id, false, 1, ObjectId.None, 0, attacker.Rating, attacker.City.Weapons, attacker.City.Research, new Weapon[0], null),
                Defender = DefenderUtils.Make(new ObjectId(1, 9L), 1, 1, 0, defender.Rating, defender.City, new Weapon[0]),
            };
            battle.Init();
            battle.Start();
            // Every weapon is used until its count reaches 0, all dropped at (10, 20).
            for (var i = 0; i != battle.Weapons.Length; ++i)
                while (battle.Weapons[i].Count > 0)
                    battle.UseWeapon(i, new FVector(10, 20), true);
            // Tick runs until it returns false, at which point the battle is fought out.
            while (battle.Tick())
            {
            }
            // The server keeps a battle with the hashes of the config it was fought on.
            battle.UpdateConfig(attacker.Config);
            return battle;
        }

        [Fact]
        public void SeaMapSceneBuildsItsFogFromTheMap()
        {
            var scene = Share.PrimaryScenes.ShowPveScene(true);
            UnityEngine.Engine.RunFrames(2);

            var map = Share.User.Pve.Map;
            var closed = 0;
            // Counts the cells that are neither revealed nor explored; these are the cells under
            // fog.
            for (var r = 0; r != map.Rows; ++r)
                for (var c = 0; c != map.Cols; ++c)
                    if (!map.Revealed(new Vector(c, r)) && !map.Explored(new Vector(c, r)))
                        ++closed;
            var fog = scene.Root.transform.Find("PveFogWar/fog").GetComponent<MeshFilter>().mesh;
            Assert.InRange(closed, 1, map.Rows * map.Cols - 1);
            // The range check makes sure the map has both fogged and open cells, so the vertex
            // count is a real test. The fog mesh must then have four vertices per fogged cell.
            Assert.Equal(closed * 4, fog.vertexCount);
        }
    }
}
