using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using BelriNex.GameServer;
using Client.Net;
using Common.Net;
using Common.Net.RPC;
using Common.Nexus;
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
        public void NewDeviceLogsInAgainWithTheTokenItWasGiven()
        {
            GameContext.DataRoot = _root;
            var context = new GameContext(_server.EndPoint.Port);
            var mediator = new TestMediator(context);
            var users = new List<KeyValuePair<AuthResult, ObjectId>>();
            mediator.Auth.Authed += result => users.Add(new KeyValuePair<AuthResult, ObjectId>(result, mediator.Auth.User));

            // The device id makes a new user, whose token comes as Switched; MediatorBase stores it
            // and logs in again with it.
            mediator.Session.Connect();
            var until = DateTime.UtcNow.AddSeconds(10);
            while (users.Count < 2 && DateTime.UtcNow < until)
            {
                context.Update();
                Thread.Sleep(5);
            }

            Assert.Equal(2, users.Count);
            Assert.Equal(AuthResult.Success, users[0].Key);
            Assert.True(users[0].Value.Valid);
            Assert.Equal(users[0], users[1]);
        }

        sealed class GameContext : global::Unity.Net.ClientContextBase
        {
            public GameContext(int port) : base(Log, new[] {"127.0.0.1"}, port, false) { }

            public override bool Local => true;
            public override string Add(int id, DateTime when, string text) => string.Empty;
            public override void Remove(int id) { }
            public override string Render(global::Common.Objects.INotification notification) => null;
        }

        sealed class TestMediator : MediatorBase
        {
            public TestMediator(IClientContextBase context)
                : base(context, 52, session => new AuthenticationProxy(session, ObjectId.None), "", (log, type, reader) => null)
            {
                Session.ListenHandler(3, new AuthenticationEventsHandler(Auth, Log("auth")));
            }

            public override IInfoService InfoService => null;
            public override IUserBase UserBaseProxy => null;
            public override void Muted(DateTime muteEnd) { }
        }
    }
}
