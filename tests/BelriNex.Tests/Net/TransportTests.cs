using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Client.Net;
using Common.Net;
using Common.Net.RPC;
using Common.Nexus;
using LocalStorage;
using Model.Messages;
using Xunit;

namespace BelriNex.Tests.Net
{
    public class TransportTests : IDisposable
    {
        static readonly LogMaker.Factory Log = name => LogMaker.GetClassLogger(null, name);

        readonly Peer _peer = new Peer();

        public void Dispose() => _peer.Dispose();

        [Fact]
        public void ProxyCallArrivesFramed()
        {
            var session = new Session(new LoopbackContext(_peer.Port), Log);
            session.Connect();
            _peer.Accept();

            new ChatProxy(session, ObjectId.None).Message("hello");

            var frame = _peer.Read();
            Assert.Equal(0x13, frame.Read7BitEncodedInt());
            Assert.Equal(ObjectId.None, frame.ReadObjectId());
            Assert.Equal(0, frame.Read7BitEncodedInt());
            Assert.Equal(1, frame.Read7BitEncodedInt());
            Assert.Equal(2285586927u, frame.ReadUInt32());
            Assert.Equal("hello", frame.ReadString());
            Assert.Equal(0, frame.Left);
        }

        [Fact]
        public void ServerCommandGetsExactlyOneReply()
        {
            var session = new Session(new LoopbackContext(_peer.Port), Log);
            var chat = new ChatEvents();
            session.ListenHandler(0x13, new ChatEventsHandler(chat, Log("chat")));
            session.Connect();
            _peer.Accept();

            // Options(200) as serial 7, then a command on a channel nobody listens to as serial 8.
            _peer.Send(w => { w.Write7BitEncodedInt(0x13); w.WriteObjectId(ObjectId.None); w.Write7BitEncodedInt(7); w.Write7BitEncodedInt(1); w.WriteUInt32(0u); w.Write7BitEncodedInt(200); });
            _peer.Send(w => { w.Write7BitEncodedInt(0x40); w.WriteObjectId(ObjectId.None); w.Write7BitEncodedInt(8); });

            AssertReply(_peer.Read(), 7, InvokationResult.Ok);
            AssertReply(_peer.Read(), 8, InvokationResult.NoService);
            Assert.Equal(200, chat.MaxLen);
        }

        [Fact]
        public void PeerCloseRaisesDisconnected()
        {
            var session = new Session(new LoopbackContext(_peer.Port), Log);
            var disconnected = new ManualResetEventSlim();
            session.Disconnected += disconnected.Set;
            session.Connect();
            _peer.Accept();
            Assert.True(session.Active);

            _peer.Dispose();

            Assert.True(disconnected.Wait(TimeSpan.FromSeconds(5)));
            Assert.False(session.Active);
        }

        [Fact]
        public void LoginSendsCredentialsAndRaisesAuthed()
        {
            GameContext.DataRoot = Path.Combine(Path.GetTempPath(), "belrinex-" + Guid.NewGuid().ToString("N"));
            var context = new GameContext(_peer.Port);
            var mediator = new TestMediator(context);
            AuthResult? result = null;
            mediator.Auth.Authed += r => result = r;
            byte[] device = null;

            var server = Task.Run(() =>
            {
                _peer.Accept();
                var login = _peer.Read();
                Assert.Equal(3, login.Read7BitEncodedInt());
                login.ReadObjectId();
                var serial = login.Read7BitEncodedInt();
                Assert.Equal(0, login.Read7BitEncodedInt());
                Assert.Equal((uint)Signatures.Connection, login.ReadUInt32());
                Assert.Equal(52, login.Read7BitEncodedInt());
                var credentials = AuthDataIo.ReadAuthData(login);
                Assert.Equal(UserCredentialsType.DeviceId, credentials.Type);
                device = credentials.Data;
                Assert.Equal("root", login.ReadString());
                _peer.Send(w =>
                {
                    w.Write7BitEncodedInt(0);
                    w.Write7BitEncodedInt(serial);
                    w.Write7BitEncodedInt((int)InvokationResult.Ok);
                    w.WriteBool(true);
                    w.Write7BitEncodedInt(3);
                    w.Write7BitEncodedInt((int)AuthResult.Success);
                    w.WriteObjectId(new ObjectId(42));
                    w.WriteString("");
                });
            });

            mediator.Session.Connect();
            var until = DateTime.UtcNow.AddSeconds(5);
            while (result == null && DateTime.UtcNow < until)
            {
                context.Update();
                Thread.Sleep(5);
            }
            server.Wait();

            Assert.Equal(AuthResult.Success, result);
            Assert.Equal(new ObjectId(42), mediator.Auth.User);
            Assert.Equal(context.DeviceId, Encoding.UTF8.GetString(device));
            Directory.Delete(GameContext.DataRoot, true);
        }

        static void AssertReply(ByteReader frame, int serial, InvokationResult result)
        {
            Assert.Equal(0, frame.Read7BitEncodedInt());
            Assert.Equal(serial, frame.Read7BitEncodedInt());
            Assert.Equal(result, (InvokationResult)frame.Read7BitEncodedInt());
        }

        sealed class Peer : IDisposable
        {
            readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            Socket _socket;

            public Peer() => _listener.Start();

            public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

            public void Accept()
            {
                _socket = _listener.AcceptSocket();
                _socket.ReceiveTimeout = 5000;
            }

            public ByteReader Read()
            {
                var length = BitConverter.ToInt32(ReadBytes(4), 0);
                return new ByteReader(ReadBytes(length));
            }

            public void Send(Action<ByteWriter> write)
            {
                var writer = new ByteWriter(64, 1 << 16);
                write(writer);
                _socket.Send(BitConverter.GetBytes(writer.Position));
                _socket.Send(writer.Data, writer.Position, SocketFlags.None);
            }

            byte[] ReadBytes(int count)
            {
                var buffer = new byte[count];
                for (var read = 0; read < count;)
                {
                    var n = _socket.Receive(buffer, read, count - read, SocketFlags.None);
                    if (n == 0)
                        throw new EndOfStreamException();
                    read += n;
                }
                return buffer;
            }

            public void Dispose()
            {
                _socket?.Close();
                _listener.Stop();
            }
        }

        /// <summary>
        /// Connects at once on the caller's thread; the connection's events come on its own.
        /// </summary>
        sealed class LoopbackContext : IClientContextBase
        {
            readonly int _port;

            public LoopbackContext(int port) => _port = port;

            public bool RequiresEnqueue => false;
            public string DeviceId => "device";
            public string DataFolder => null;
            public void Enqueue(Action action, TimeSpan delay) { }

            public void Connect(Action<IConnection, string> callback)
            {
                var client = new TcpClient();
                client.Connect(IPAddress.Loopback, _port);
                callback(new TcpConnection(client.Client, Log("tcp")), "127.0.0.1:" + _port);
            }

            public LogMaker.Factory CreateLogFactory() => Log;
            public IStorage CreateStorage() => null;
            public INotificationContext CreateNotificationContext() => null;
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
                : base(context, 52, session => new AuthenticationProxy(session, ObjectId.None), "root", (log, type, reader) => null) { }

            public override IInfoService InfoService => null;
            public override IUserBase UserBaseProxy => null;
            public override void Muted(DateTime muteEnd) { }
        }

        sealed class ChatEvents : IChatEvents
        {
            public int MaxLen;
            public void Options(int maxMessageLen) => MaxLen = maxMessageLen;
            public void Message(StoredMessage message) { }
            public void Muted(ObjectId who, DateTime muteEnd, ObjectId actor) { }
            public void ComplaintReply(int command, ComplaintReply reply) { }
        }
    }
}
