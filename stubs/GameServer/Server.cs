// The stand-in game server: accepts the client's TCP connections and routes their frames by channel.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Client.Net;
using Common.Net;
using Common.Nexus;
using BelriNex.Common.Net;

namespace BelriNex.GameServer
{
    /// <summary>
    /// Listens on one endpoint and serves every connection with the frame layout of Client.Net.Session.
    /// All game state sits behind one lock, so frames from all connections are handled one at a time,
    /// each connection's in arrival order.
    /// </summary>
    public sealed class Server : IDisposable
    {
        public const int DefaultPort = 5170;

        internal readonly object Sync = new object();
        internal readonly LogMaker.Factory LogFactory;
        internal readonly World World;
        internal readonly List<Peer> Peers = new List<Peer>();

        private readonly ILogger _log;
        private readonly TcpListener _listener;
        private readonly Auth _auth;
        private readonly UserChannel _user;
        private readonly CityChannel _city;
        private readonly ClanChannel _clan;
        private readonly BattleChannel _battle;
        private readonly ChatChannel _chat;
        private readonly InformerChannel _informer;
        private readonly LeagueChannel _league;
        private readonly MailChannel _mail;
        private volatile bool _stopped;

        private Server(IPAddress address, int port, LogMaker.Factory logFactory)
        {
            LogFactory = logFactory;
            _log = LogMaker.GetClassLogger(logFactory, typeof(Server));
            World = new World(logFactory);
            _auth = new Auth(this);
            _user = new UserChannel(this);
            _city = new CityChannel(this);
            _clan = new ClanChannel(this);
            _battle = new BattleChannel(this);
            _chat = new ChatChannel(this);
            _informer = new InformerChannel(this);
            _league = new LeagueChannel(this);
            _mail = new MailChannel(this);
            _listener = new TcpListener(address, port);
        }

        /// <summary>
        /// The endpoint it listens on; with port 0 the system picks the port.
        /// </summary>
        public IPEndPoint EndPoint
        {
            get { return (IPEndPoint)_listener.LocalEndpoint; }
        }

        /// <summary>
        /// Starts listening and accepting on a background thread; Dispose stops it and closes every
        /// connection. A null log factory logs to the console.
        /// </summary>
        public static Server Start(IPAddress address, int port, LogMaker.Factory logFactory = null)
        {
            var server = new Server(address, port, logFactory);
            server._listener.Start();
            server._log.Info("Listening on {0}", server.EndPoint);
            new Thread(server.Accept) {IsBackground = true, Name = "GameServer accept"}.Start();
            return server;
        }

        public void Dispose()
        {
            _stopped = true;
            _listener.Stop();
            Peer[] peers;
            lock (Sync)
                peers = Peers.ToArray();
            foreach (var peer in peers)
                peer.Close();
        }

        private void Accept()
        {
            while (!_stopped)
            {
                Socket socket;
                try
                {
                    socket = _listener.AcceptSocket();
                }
                catch (Exception e)
                {
                    if (!_stopped)
                        _log.Warn(e, "Accept failed");
                    return;
                }
                var connection = new TcpConnection(socket, LogMaker.GetClassLogger(LogFactory, typeof(TcpConnection)));
                var peer = new Peer(connection);
                lock (Sync)
                    Peers.Add(peer);
                _log.Info("Connection from {0}", connection.RemoteEndPoint);
                connection.Data += reader => Receive(peer, reader);
                connection.Closed += () => Closed(peer);
                connection.Start();
            }
        }

        private void Closed(Peer peer)
        {
            lock (Sync)
            {
                Peers.Remove(peer);
                _battle.Closed(peer);
            }
            _log.Info("Connection closed: {0}", peer);
        }

        private void Receive(Peer peer, ByteReader frame)
        {
            lock (Sync)
            {
                int code = 0;
                int serial = 0;
                try
                {
                    code = frame.Read7BitEncodedInt();
                    // Replies from the client: events go out with serial 0, so none are awaited.
                    if (code == 0)
                        return;
                    var target = frame.ReadObjectId();
                    serial = frame.Read7BitEncodedInt();
                    if (code == (int)C2SCode.Ping)
                    {
                        // The pong carries the ping's payload back as a bare packet.
                        var payload = frame.MakeData(0);
                        peer.Packet(S2CCode.Pong, w => w.WriteBytes(payload, 0, payload.Length));
                    }
                    else
                    {
                        var method = frame.Read7BitEncodedInt();
                        if (code == (int)C2SCode.Authentication && method == Auth.LoginMethod)
                        {
                            _auth.Login(peer, serial, frame);
                            return;
                        }
                        frame.ReadUInt32();
                        if (peer.Account == null)
                            _log.Warn("Call {0}#{1} before login dropped", code, method);
                        else
                            Dispatch(peer, (C2SCode)code, target, method, frame);
                    }
                    if (serial != 0)
                        peer.Reply(serial, InvokationResult.Ok, null, null);
                }
                catch (Exception e)
                {
                    _log.Error(e, "Frame on channel " + code + " failed");
                    if (serial != 0)
                        peer.Reply(serial, InvokationResult.Unexpected, null, e.Message);
                }
            }
        }

        private void Dispatch(Peer peer, C2SCode code, ObjectId target, int method, ByteReader args)
        {
            switch (code)
            {
                case C2SCode.Authentication:
                    _auth.Call(peer, method, args);
                    break;
                case C2SCode.User:
                    _user.Call(peer, method, args);
                    break;
                case C2SCode.City:
                    _city.Call(peer, method, args);
                    break;
                case C2SCode.Clan:
                    _clan.Call(peer, method, args);
                    break;
                case C2SCode.Battle:
                    _battle.Call(peer, method, args);
                    break;
                case C2SCode.Chat:
                    _chat.Call(peer, method, args);
                    break;
                case C2SCode.Informer:
                    _informer.Call(peer, method, args);
                    break;
                case C2SCode.League:
                    _league.Call(peer, target, method, args);
                    break;
                default:
                    // Pve and Editor calls change only the client's own model: nothing to answer.
                    _log.Debug("{0}#{1} from {2}", code, method, peer);
                    break;
            }
        }

        internal UserChannel UserEvents
        {
            get { return _user; }
        }

        internal BattleChannel Battles
        {
            get { return _battle; }
        }

        internal ChatChannel Chat
        {
            get { return _chat; }
        }

        internal ClanChannel Clans
        {
            get { return _clan; }
        }

        internal MailChannel Mail
        {
            get { return _mail; }
        }

        /// <summary>
        /// The connections logged in as the account.
        /// </summary>
        internal IEnumerable<Peer> PeersOf(Account account)
        {
            foreach (var peer in Peers)
            {
                if (peer.Account == account)
                    yield return peer;
            }
        }
    }
}
