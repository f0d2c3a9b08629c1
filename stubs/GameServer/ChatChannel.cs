// The stand-in game server: chat calls (ChatProxy, IUser EnterChat/Mute/SendComplaint) and the IChatEvents ChatEventsHandler reads.
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Net;
using Common.Nexus;
using Model.Messages;
using BelriNex.Common.Net;
using BelriNex.Model.Messages;

namespace BelriNex.GameServer
{
    /// <summary>
    /// A message goes back to everyone in the sender's room, the sender too; who enters a room gets
    /// its last messages. Events: Options 1, Message 2, Muted 3, ComplaintReply 4.
    /// </summary>
    internal sealed class ChatChannel
    {
        private const int MessageEvent = 2, MutedEvent = 3, ComplaintReplyEvent = 4, RoomHistory = 50;

        private readonly Server _server;
        private readonly HashSet<KeyValuePair<ObjectId, ObjectId>> _complaints = new HashSet<KeyValuePair<ObjectId, ObjectId>>();
        private readonly Dictionary<int, List<StoredMessage>> _rooms = new Dictionary<int, List<StoredMessage>>();

        public ChatChannel(Server server)
        {
            _server = server;
        }

        public void Call(Peer peer, int method, ByteReader args)
        {
            // Message(string text) is the only IChat method.
            if (method != 1 || peer.Room < 0)
                return;
            var account = peer.Account;
            var message = new StoredMessage
            {
                Id = _server.World.NewMessageId(),
                Time = DateTime.UtcNow,
                Type = (int)MessageType.ChatMessage,
                From = account.Id,
                Text = args.ReadString(),
                // The body names the sender's clan, if any.
                Body = account.Clan.Valid ? ObjectIdBytes(account.Clan) : null,
            };
            var history = History(peer.Room);
            history.Add(message);
            if (history.Count > RoomHistory)
                history.RemoveAt(0);
            foreach (var other in InRoom(peer.Room))
                other.Event(S2CCode.Chat, MessageEvent, w => w.WriteStoredMessage(message));
        }

        /// <summary>
        /// IUser.EnterChat: the room's last messages.
        /// </summary>
        public void Enter(Peer peer, int room)
        {
            peer.Room = room;
            foreach (var message in History(room))
                peer.Event(S2CCode.Chat, MessageEvent, w => w.WriteStoredMessage(message));
        }

        private List<StoredMessage> History(int room)
        {
            List<StoredMessage> history;
            if (!_rooms.TryGetValue(room, out history))
                _rooms.Add(room, history = new List<StoredMessage>());
            return history;
        }

        public void Mute(Peer peer, ObjectId victim, DateTime expires)
        {
            if (peer.Room < 0)
                return;
            foreach (var other in InRoom(peer.Room))
            {
                other.Event(S2CCode.Chat, MutedEvent, w =>
                {
                    w.WriteObjectId(victim);
                    w.WriteDateTime(expires);
                    w.WriteObjectId(peer.Account.Id);
                });
            }
        }

        public void Complaint(Peer peer, int command, ObjectId victim)
        {
            ComplaintReply reply;
            if (peer.Room < 0)
                reply = ComplaintReply.NotInChat;
            else if (_server.World.Find(victim) == null)
                reply = ComplaintReply.NoSuchMember;
            else if (!_complaints.Add(new KeyValuePair<ObjectId, ObjectId>(peer.Account.Id, victim)))
                reply = ComplaintReply.AlreadyComplainted;
            else
                reply = ComplaintReply.Success;
            peer.Event(S2CCode.Chat, ComplaintReplyEvent, w =>
            {
                w.Write7BitEncodedInt(command);
                w.Write7BitEncodedInt((int)reply);
            });
        }

        internal static byte[] ObjectIdBytes(ObjectId id)
        {
            var w = new ByteWriter(16, 64);
            w.WriteObjectId(id);
            return w.MakeData(0, w.Position);
        }

        private IEnumerable<Peer> InRoom(int room)
        {
            return _server.Peers.Where(p => p.Account != null && p.Room == room).ToList();
        }
    }
}
