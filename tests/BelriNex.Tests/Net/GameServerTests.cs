using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using BelriNex.Client.Net;
using BelriNex.GameServer;
using Client.Net;
using Common.Net;
using Common.Net.RPC;
using Common.Nexus;
using BelriNex.Model.User;
using Xunit;

namespace BelriNex.Tests.Net
{
    public class GameServerTests : IDisposable
    {
        static readonly LogMaker.Factory Log = name => LogMaker.GetClassLogger(null, name);

        readonly Server _server = Server.Start(IPAddress.Loopback, 0, Log);
        readonly string _root = Path.Combine(Path.GetTempPath(), "belrinex-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            _server.Dispose();
            if (Directory.Exists(_root))
                Directory.Delete(_root, true);
        }

        [Fact]
        public void ScratchEnter()
        {
            GameContext.DataRoot = _root;
            var context = new GameContext(_server.EndPoint.Port);
            var client = new BelriNex.Client.Net.Client(context);
            var entered = 0;
            client.Entered += () => entered++;
            client.Enter();
            Pump(context, () => entered > 0);
            Assert.Equal(1, entered);
            Assert.Equal(ChangeCityReply.Ok, client.City.Rename("Tester", true));
            client.Chat.Enter(1);
            Pump(context, () => false, 300);
            client.Chat.Message("hello");
            var league = false;
            client.League.LeagueReceived += (t, id, l) => league = l.Count == 1;
            client.League.RequestTop();
            BelriNex.Model.User.UserInfo info = default;
            client.Info.User.Fetch(client.Auth.User, i => info = i);
            Pump(context, () => league && info.Name == "Tester" && client.Chat.Messages.Count == 1);
            Assert.True(league);
            Assert.Equal("Tester", info.Name);
            Assert.Equal(1, client.Chat.Messages.Count);
            string city = null;
            client.City.ServerCity(false, false, s => city = s);
            Pump(context, () => city != null);
            Assert.Contains("Buildings", city);
            Assert.True(client.SessionActive);
        }

        static void Pump(GameContext context, Func<bool> done, int ms = 10000)
        {
            var until = DateTime.UtcNow.AddMilliseconds(ms);
            while (!done() && DateTime.UtcNow < until)
            {
                context.Update();
                Thread.Sleep(5);
            }
        }

        sealed class GameContext : Unity.Net.ClientContextBase, IClientContext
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
