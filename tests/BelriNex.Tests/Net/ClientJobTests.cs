/*
 * Runs the game client end to end against a real server on loopback: tests enter through a fresh
 * device folder, then build, train, attack, chat, look up users, read league and mail, link
 * devices, and check how login failures and disconnects are handled. Work the client queues is
 * handled only when the engine runs frames, so every wait goes through Until, which runs frames
 * until a condition holds or ten seconds pass. Each test instance gets its own server, temporary
 * data folder and UI, and Dispose clears the shared client and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using BelriNex.Client.Net;
using BelriNex.Common.Net;
using BelriNex.GameServer;
using BelriNex.Model;
using BelriNex.Model.Battle;
using BelriNex.Model.Clan;
using BelriNex.Model.Messages;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Tests.Engine;
using BelriNex.Unity.Game;
using Client.Net;
using Common.Geometry;
using Common.Net;
using Common.Net.RPC;
using Common.Nexus;
using Model.Messages;
using Unity.GameEngine;
using Unity.Net;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Battle = BelriNex.Model.Battle.Battle;
using GameClient = BelriNex.Client.Net.Client;

namespace BelriNex.Tests.Net
{
    /// <summary>
    /// The network jobs through BelriNex.Client.Net.Client and the game's ClientContext, driven by
    /// the engine's frames, against the stand-in game server.
    /// </summary>
    /// <remarks>
    /// "Engine" holds every test class that touches static state: the engine stand-in, Share and
    /// ClientContextBase.DataRoot.
    /// </remarks>
    [Collection("Engine")]
    public class ClientJobTests : IDisposable
    {
        /// <summary>
        /// One logger factory shared by the server and every client context these tests create.
        /// </summary>
        static readonly LogMaker.Factory Log = name => LogMaker.GetClassLogger(null, name);

        /// <summary>
        /// Port 0 lets the system pick a free port, read back through EndPoint when each context is
        /// created.
        /// </summary>
        readonly Server _server = Server.Start(IPAddress.Loopback, 0, Log);
        /// <summary>
        /// A fresh folder per test instance under the temp path; each device gets a subfolder, and
        /// Dispose deletes the whole tree.
        /// </summary>
        readonly string _root = Path.Combine(Path.GetTempPath(), "belrinex-" + Guid.NewGuid().ToString("N"));
        readonly UiEngine _ui;

        /// <summary>
        /// The UiEngine the game's ClientContext updates on, run each frame as Main does.
        /// </summary>
        public ClientJobTests()
        {
            // The engine state is static, so it is reset before this test's objects are created.
            UnityEngine.Engine.Reset();
            var freezer = PlaceholderPrefab.Create<FreezeLayer>(true);
            var root = UnityEngine.Object.Instantiate(PlaceholderPrefab.Create<UiCanvas>(true)).GetComponent<UiCanvas>();
            new GameObject("Canvas").AddComponent<Canvas>().transform.SetParent(root.transform, false);
            // The freezer lookup returns the same layer whatever name is asked for.
            _ui = new UiEngine(Log, root, new GameObject("EventSystem").AddComponent<EventSystem>(), name => freezer, false);
            // Attaching the driver to a Main object is what makes the engine's frames update this
            // UiEngine.
            new GameObject("Main").AddComponent<ScenesTests.UiDriver>().Ui = _ui;
        }

        public void Dispose()
        {
            // Share.Client is static, so it is cleared first to keep this test's client from
            // reaching the next test.
            SetShareClient(null);
            _server.Dispose();
            if (Directory.Exists(_root))
                Directory.Delete(_root, true);
        }

        [Fact]
        public void NewDeviceThenStoredCredentials()
        {
            var first = Entered(NewDevice("a"));
            var user = first.Auth.User;
            Build(first, StarterConfig.Barracks);
            var buildings = first.User.City.Buildings.Count;
            first.Disconnect();

            // A new device id, the same storage: only the token stored after Switched can bring the
            // user back, and the city kept in storage (the server's lacks the barracks) stays.
            File.Delete(Path.Combine(_root, "a", "device-id"));
            // NewClient without a name leaves DataRoot at folder a, so this client sees the same
            // storage but no longer has the deleted device id.
            var again = Entered(NewClient());
            Assert.True(user.Valid);
            Assert.Equal(user, again.Auth.User);
            Assert.Equal(buildings, again.User.City.Buildings.Count);
        }

        [Fact]
        public void EnterReceivesConfigAndCity()
        {
            var client = Entered(NewDevice("a"));

            // A new account starts with its headquarters at level 1, and the user sent with the
            // city is the one that authenticated.
            Assert.Equal(1, client.User.City.Buildings.HqLevel());
            Assert.Equal(client.Auth.User, client.User.Id);
        }

        [Fact]
        public void BuildIsProcessed()
        {
            var client = Entered(NewDevice("a"));

            Build(client, StarterConfig.Barracks);

            // The session still being active after Processed shows the client and server agreed on
            // the command serial.
            Assert.True(client.SessionActive);
        }

        [Fact]
        public void ClanCreateIsAnswered()
        {
            var client = Entered(NewDevice("a"));
            var gold = client.User.City.Resources.Value[ResourceId.Gold];
            ClanReply? reply = null;

            client.Clan.Create(new ClanOptions {Name = "Crew", Description = ""}, r => reply = r);

            // Waits for both the reply and the user's clan turning valid, so the gold is read only
            // after the clan state has been applied.
            Until(() => reply != null && client.User.Clan.Valid);
            Assert.Equal(ClanReply.Success, reply);
            // Creating the clan costs exactly the configured ClanCost in gold.
            Assert.Equal(gold - client.Config.Config.Misc.ClanCost.Value, client.User.City.Resources.Value[ResourceId.Gold]);
        }

        [Fact]
        public void AttackFindsVictimAndFinishes()
        {
            var client = Entered(NewDevice("a"));
            // Five warriors give the attack an army; TrainWarriors skips the build and training
            // time.
            TrainWarriors(client, 5);
            Battle found = null;
            var released = false;
            // Both handlers are attached before Attack so an answer handled in a later frame isn't
            // missed.
            client.Battle.VictimFound += (battle, revenge) => found = battle;
            client.BattleReleased += () => released = true;

            Assert.Equal(AttackResult.Ok, client.Battle.Attack(true, ObjectId.None));
            Until(() => found != null);
            client.Battle.Start();
            client.Battle.Stop();
            // Tick returns true while the stopped battle still has steps to run; once it returns
            // false the client waits for the server to finish the battle.
            while (client.Battle.Tick()) { }

            Assert.True(client.Battle.WaitingForFinish);
            Until(() => released);
            // BattleReleased is raised once the finish arrives, and from then on the client no
            // longer waits.
            Assert.False(client.Battle.WaitingForFinish);
        }

        [Fact]
        public void ChatMessageComesBack()
        {
            var client = Entered(NewDevice("a"));
            // Chat is used only after the server's options have arrived, which set MaxMessageLen
            // above 0.
            Until(() => client.Chat.MaxMessageLen > 0);
            client.Chat.Enter(1);

            client.Chat.Message("hello");

            // The client's own message is expected back in the channel's list, matched by header
            // text.
            Until(() => client.Chat.Messages.Any(m => m.Header.Text == "hello"));
        }

        [Fact]
        public void InfoLookupOfAnotherUser()
        {
            var other = Entered(NewDevice("b"));
            other.City.Rename("Other", true);
            var client = Entered(NewDevice("a"));

            UserInfo? info = null;
            client.Info.User.Fetch(other.Auth.User, i => info = i);

            Until(() => info != null);
            Assert.Equal(other.Auth.User, info.Value.Id);

            var answered = false;
            // An id no account has; the answered flag is needed because info is already set from
            // the first lookup.
            client.Info.User.Fetch(new ObjectId(999999), i => { answered = true; info = i; });

            Until(() => answered);
            // An unknown id still gets an answer, carrying info that is not Valid.
            Assert.False(info.Value.Valid());
        }

        [Fact]
        public void LeagueTopArrives()
        {
            var client = Entered(NewDevice("a"));
            League league = null;
            client.League.LeagueReceived += (type, id, l) => league = l;

            client.League.RequestTop();

            Until(() => league != null);
            // The league passed to the event is the same object the service keeps as League.
            Assert.Equal(league, client.League.League);
        }

        [Fact]
        public void MailPacketAddsAndRemoves()
        {
            var client = Entered(NewDevice("a"));
            Peer peer;
            // The server's peer list is read under its Sync lock, since its own threads change it;
            // the peer wanted is the one logged in as this client's user.
            lock (_server.Sync)
                peer = _server.Peers.Single(p => p.Account != null && p.Account.Id == client.Auth.User);
            var body = new ByteWriter(256, 1 << 16);
            var me = client.Auth.User;
            body.WriteBattleSummaryEx(new BattleSummaryEx {Id = new ObjectId(5), Attacker = me, Defender = me, Summary = new BattleSummary()});
            // A defence mail whose body is a serialized battle summary with this user on both
            // sides; id 77 is what the later removal names.
            var mail = new StoredMessage {Id = 77, Time = DateTime.UtcNow, Type = (int)MessageType.MailDefence, From = me, Text = "", Body = body.MakeData(0, body.Position)};

            // The first packet starts with 0 and carries the message; the client is expected to
            // add it to Defences.
            peer.Packet(S2CCode.Mail, w => { w.Write7BitEncodedLong(0); w.WriteStoredMessage(mail); });
            Until(() => client.Mail.Defences.IndexOf(77) >= 0);
            // The second packet names 77 where the first had 0 and carries no message; it is
            // expected to remove the mail.
            peer.Packet(S2CCode.Mail, w => { w.Write7BitEncodedLong(77); w.Write7BitEncodedLong(0); });

            Until(() => client.Mail.Defences.IndexOf(77) < 0);
            // A MailDefence message lands only in Defences, so the other two lists stay empty.
            Assert.Equal(0, client.Mail.Generic.Count + client.Mail.Attacks.Count);
        }

        [Fact]
        public void LinkCodeMovesAnotherDeviceToTheUser()
        {
            var owner = Entered(NewDevice("a"));
            string code = null;
            owner.Auth.RequestLink((c, expires) => code = c);
            Until(() => code != null);
            // The code the server hands out passes the client-side format check.
            Assert.True(AuthService.CheckCode(code));

            var device = Entered(NewDevice("b"));
            // Device b first enters with an account of its own.
            Assert.NotEqual(owner.Auth.User, device.Auth.User);
            device.Auth.ApplyLink(code);

            // After ApplyLink both the auth id and the loaded user must switch to the owner's
            // account.
            Until(() => device.Auth.User == owner.Auth.User && device.User.Id == owner.Auth.User);
        }

        [Fact]
        public void UnknownStoredCredentialsAreSetAside()
        {
            var context = NewContext("a");
            var storage = context.CreateStorage();
            var stored = new ByteWriter(16, 64);
            stored.WriteInt64(999999);
            stored.WriteBytesWithLen(new byte[] {1});
            // A credentials record for an id the server doesn't know: the id as 64 bits, then a
            // one-byte payload with its length.
            storage.Store("Credentials", stored.Data, 0, stored.Position);
            var client = NewClient(context);
            var results = new List<AuthResult>();
            client.Auth.Authed += r => results.Add(r);

            client.Enter();

            Until(() => results.Count > 0);
            Assert.Equal(AuthResult.UnknownCredentials, results[0]);
            Assert.False(client.SessionActive);
            // The rejected record is kept under a name suffixed with its id rather than deleted.
            Assert.NotNull(storage.Load("Credentials_" + new ObjectId(999999)));
            // The emptied record no longer counts: the next try logs in by the device id.
            Entered(client);
        }

        [Fact]
        public void OldProtocolVersionIsRefused()
        {
            var context = NewContext("a");
            // OldMediator announces version 51, and the server is expected to answer OldClient
            // instead of Success.
            var mediator = new OldMediator(context);
            AuthResult? result = null;
            mediator.Auth.Authed += r => result = r;

            mediator.Session.Connect();

            Until(() => result != null);
            Assert.Equal(AuthResult.OldClient, result);
        }

        [Fact]
        public void DisconnectWhileEnteringEntersAgain()
        {
            var client = NewDevice("a");
            var logins = 0;
            var entered = false;
            client.Entered += () => entered = true;
            // Client's own handler, subscribed first, has sent Enter when this one runs.
            client.Auth.Authed += r =>
            {
                if (r == AuthResult.Success && ++logins == 1)
                    client.Disconnect();
            };

            client.Enter();

            Until(() => entered);
            // The handler disconnects after the first successful login, so entering needs at least
            // one more login.
            Assert.True(logins >= 2);
            Assert.True(client.SessionActive);
        }

        /// <summary>
        /// Builds at a free spot and waits for the server's Processed, which is what gives the
        /// ping its sample; a wrong serial would have ended the session.
        /// </summary>
        void Build(GameClient client, int descriptionId)
        {
            var description = client.Config.Config.Building[descriptionId];
            Assert.Equal(ChangeCityReply.Ok, client.City.Build(description, new FVector(8.5f, 30.5f), Rotation.R0, true));
            Until(() => client.Ping.Lag > TimeSpan.Zero);
        }

        void TrainWarriors(GameClient client, int count)
        {
            Build(client, StarterConfig.Barracks);
            // An hour of skipped time finishes the barracks before it is asked to train.
            client.SkipTime(TimeSpan.FromHours(1));
            // The barracks just built is the last building in the list.
            var index = client.User.City.Buildings.Count - 1;
            Assert.Equal(ChangeCityReply.Ok, client.City.Produce(index, client.Config.Config.Unit[StarterConfig.Warrior], count, true));
            // A second hour finishes the training queue.
            client.SkipTime(TimeSpan.FromHours(1));
        }

        /// <summary>
        /// A client on a device of its own: its id and storage live in their own folder.
        /// </summary>
        GameClient NewDevice(string name)
        {
            return NewClient(NewContext(name));
        }

        GameClient NewClient()
        {
            return NewClient(NewContext(null));
        }

        /// <summary>
        /// The newest client is the game's: ClientContext times and renders notifications through
        /// Share.Client, which only Share.Init sets.
        /// </summary>
        static GameClient NewClient(ClientContext context)
        {
            var client = new GameClient(context);
            SetShareClient(client);
            return client;
        }

        static void SetShareClient(GameClient client)
        {
            // Reflection reaches the property without going through Share.Init; passing null
            // clears it.
            typeof(Share).GetProperty("Client").SetValue(null, client);
        }

        /// <summary>
        /// DataRoot is read once per context, for the device id and the storage folder, so each is
        /// fixed here before the next context changes it. A null name reuses the last folder.
        /// </summary>
        ClientContext NewContext(string name)
        {
            if (name != null)
                ClientContextBase.DataRoot = Path.Combine(_root, name);
            // The context is pointed at the loopback server on the port it chose.
            var context = new ClientContext(_ui, Log, new[] {"127.0.0.1"}, false, true, "", _server.EndPoint.Port, false);
            // DeviceId and CreateStorage are used now, while DataRoot still points at this
            // device's folder.
            Assert.NotNull(context.DeviceId);
            context.CreateStorage();
            return context;
        }

        GameClient Entered(GameClient client)
        {
            var entered = false;
            // Subscribed before Enter so an Entered raised during the first frames isn't missed.
            client.Entered += () => entered = true;
            client.Enter();
            Until(() => entered);
            return client;
        }

        /// <summary>
        /// Runs frames, in which every context handles its queued work, until done holds.
        /// </summary>
        static void Until(Func<bool> done)
        {
            // Gives up after ten seconds; the 2 ms sleep yields to the network threads between
            // frames.
            var until = DateTime.UtcNow.AddSeconds(10);
            while (!done() && DateTime.UtcNow < until)
            {
                UnityEngine.Engine.RunFrames(1);
                Thread.Sleep(2);
            }
            // Checked once more so a timeout fails the test instead of returning quietly.
            Assert.True(done());
        }

        /// <summary>
        /// A client of an older protocol version than the server's.
        /// </summary>
        sealed class OldMediator : MediatorBase
        {
            public OldMediator(IClientContextBase context)
                : base(context, 51, session => new AuthenticationProxy(session, ObjectId.None), "", (log, type, reader) => null) { }

            public override IInfoService InfoService => null;
            public override IUserBase UserBaseProxy => null;
            public override void Muted(DateTime muteEnd) { }
        }
    }
}
