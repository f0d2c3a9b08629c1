/*
 * Exercises the debug battle helpers against a game server started on a loopback port. The army
 * split and the player info parsing need no connection. The bot and replay tests first enter a
 * client through Entered, which points the client data root at a per-instance temp folder and
 * pumps the context until the Entered event fires or ten seconds pass. Entered then sets
 * Share.Client by reflection, so code that reads the shared client sees this one. Dispose clears
 * that property, stops the server and removes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using BelriNex.Client.Net;
using BelriNex.GameServer;
using BelriNex.Model.Battle;
using BelriNex.Model.Types;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Common;
using Client.Net;
using Unity.Net;
using Common.Geometry;
using Common.Nexus;
using Xunit;
using Battle = BelriNex.Model.Battle.Battle;
using GameClient = BelriNex.Client.Net.Client;

namespace BelriNex.Tests.Unity
{
    /// <summary>
    /// The debug battle harness: its army rules offline, its bot battles and the replay of the
    /// last battle with a client entered on the stand-in server.
    /// </summary>
    [Collection("Engine")]
    public class DebugBattleTests : IDisposable
    {
        /// <summary>
        /// Logger factory passed to both the server and the client context; it names each logger by
        /// the given name and passes null as the first argument.
        /// </summary>
        static readonly LogMaker.Factory Log = name => LogMaker.GetClassLogger(null, name);

        /// <summary>
        /// Port 0 lets the system pick a free port, and Entered reads the chosen one back from
        /// EndPoint.
        /// </summary>
        readonly Server _server = Server.Start(IPAddress.Loopback, 0, Log);
        /// <summary>
        /// A unique folder per test instance keeps stored client data from leaking between tests.
        /// </summary>
        readonly string _root = Path.Combine(Path.GetTempPath(), "belrinex-" + Guid.NewGuid().ToString("N"));
        GameContext _context;

        public void Dispose()
        {
            // Share.Client is set through reflection in Entered, so it is cleared the same way to
            // leave no client behind for the next test.
            typeof(Share).GetProperty("Client").SetValue(null, null);
            _server.Dispose();
            if (Directory.Exists(_root))
                Directory.Delete(_root, true);
        }

        [Fact]
        public void ArmyPresetFillsTheCapacityWithWholeUnits()
        {
            // 72/5 gives 14 giants and 8 thieves; the 2 left over go to the thieves.
            var army = new DebugBattle.ArmyUnits(80, new[] {0f, 0f, 0.9f, 0.1f, 0f, 0f, 0f, 0f, 0f});

            // Only indexes 2 and 3 have nonzero shares, so every other slot stays 0.
            Assert.Equal(new[] {0, 0, 14, 10, 0, 0, 0, 0, 0}, army.ToArray());
        }

        [Fact]
        public void PlayerInfoReadsBackWhatItWritesAndNeedsATier()
        {
            var info = new DebugBattle.PlayerInfo(new ObjectId(7), 4);

            // A round trip through ToString and Parse must give back an equal value. A string
            // carrying only an Id parses, but the result is not Valid.
            Assert.Equal(info, DebugBattle.PlayerInfo.Parse(info.ToString()));
            Assert.False(DebugBattle.PlayerInfo.Parse("Id: 7").Valid);
        }

        [Fact]
        public void BotFightsTheCityOfflineUntilTheBattleEnds()
        {
            var client = Entered();
            // Builds one Destroyer wrapper for the entered user, with a single weapon of 30
            // warriors.
            var bot = DebugBotWrapper.CreateWrappers(DebugBattle.ArmyType.Destroyer, 1,
                new[] {new Weapon(WeaponType.Unit, StarterConfig.Warrior, 1, 30)}, client.User)[0];

            bot.Init();
            Assert.True(bot.Active);
            // The loop is capped at 1000 updates, so a bot that never finishes fails the test
            // instead of hanging it.
            for (var i = 0; i < 1000 && bot.Active; i++)
                bot.Update();

            Assert.False(bot.Active);
            Assert.True(bot.Summary.Damage > 0);
            Assert.False(client.Battle.Fighting);
        }

        [Fact]
        public void LastTestBattleReplaysToTheSameResult()
        {
            var client = Entered();
            var user = client.User;
            // The entered user attacks with one weapon of 10 warriors and nothing else. The
            // defender is built from the user's own city.
            var attacker = new Attacker(user.Id, false, 1, ObjectId.None, 0, 0, null, null, Weapon.EmptyWeapons,
                new[] {new Weapon(WeaponType.Unit, StarterConfig.Warrior, 1, 10)});
            var defender = DefenderUtils.Make(user.Id, 1, 1, 0, 0, user.City, Weapon.EmptyWeapons);
            client.Battle.Test(attacker, defender, false);
            var fought = client.Battle.Battle;
            fought.Start();
            for (var i = 0; i < 10; i++)
                Assert.Equal(BattleActionResult.Success, fought.UseWeapon(0, new FVector(2 + 4 * i, 1), true));
            // Ticks until Tick returns false, so the battle has ended before it is closed.
            while (client.Battle.Tick()) { }
            client.Battle.Close();

            Battle replay = null;
            // The handler is attached before the request, and the assert right after expects the
            // replay to have arrived during ReplayLastBattle.
            client.Battle.ReplayReceived += battle => replay = battle;
            client.Battle.ReplayLastBattle();
            Assert.Equal(BattleMode.Replay, replay.Mode);
            replay.Start();
            while (replay.Tick()) { }

            Assert.True(fought.Summary.Damage > 0);
            // Equal damage and stars show the replay reproduced the fought battle's result; the
            // damage check above rules out a trivial match of zero.
            Assert.Equal(fought.Summary.Damage, replay.Summary.Damage);
            Assert.Equal(fought.Summary.Stars, replay.Summary.Stars);
        }

        GameClient Entered()
        {
            ClientContextBase.DataRoot = _root;
            _context = new GameContext(_server.EndPoint.Port);
            _context.CreateStorage();
            var client = new GameClient(_context);
            var entered = false;
            client.Entered += () => entered = true;
            client.Enter();
            // Polls for up to ten seconds, updating the context every 2 ms so network events are
            // processed. If entering never completes, the assert fails.
            var until = DateTime.UtcNow.AddSeconds(10);
            while (!entered && DateTime.UtcNow < until)
            {
                _context.Update();
                Thread.Sleep(2);
            }
            Assert.True(entered);
            typeof(Share).GetProperty("Client").SetValue(null, client);
            return client;
        }

        /// <summary>
        /// Client context for these tests: local, debug, not the editor, with one loopback address.
        /// Its notification methods do nothing or return empty results.
        /// </summary>
        sealed class GameContext : ClientContextBase, IClientContext
        {
            public GameContext(int port) : base(Log, new[] {"127.0.0.1"}, port, false) { }

            public bool IsEditor => false;
            public bool IsDebug => true;
            public string RootKey => "";
            public override bool Local => true;
            public override string Add(int id, DateTime when, string text) => string.Empty;
            public override void Remove(int id) { }
            public override string Render(global::Common.Objects.INotification notification) => null;
        }
    }
}
