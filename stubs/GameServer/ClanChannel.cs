// The stand-in game server: IClan calls (ClanProxy) and the IClanEvents ClanEventsHandler reads.
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Nexus;
using Model.Messages;
using BelriNex.Common.Net;
using BelriNex.Model.Clan;
using BelriNex.Model.Config;
using BelriNex.Model.Messages;

namespace BelriNex.GameServer
{
    /// <summary>
    /// Clans live in memory: creating one makes the user its leader, an open clan takes anyone who
    /// joins, a closed one those it invited (by mail) and asks the others for a join request in
    /// its chat; leaders and vice leaders manage members. Every call with a serial gets ActionReply;
    /// membership and rank changes are pushed to the members concerned, and a member who joins or
    /// enters gets the clan chat. Help requests are chat messages that members' donations fill up
    /// to the bunker's unit capacity; the units reach the receiver at once or at its next Enter.
    /// </summary>
    internal sealed class ClanChannel
    {
        private const int ActionReplyEvent = 1, DismissEvent = 2, ClanChangedEvent = 3, HistoryEvent = 4, ChatEvent = 5,
            ChatDeleteEvent = 6, RankChangedEvent = 7, ReceivedHelpEvent = 8, MemberRemovedEvent = 9, MemberChangedEvent = 10;

        private readonly Server _server;
        /// <summary>
        /// Donated units not yet given to the receiver's client, which keeps its city itself.
        /// </summary>
        private readonly Dictionary<Account, List<Action<ByteWriter>>> _received = new Dictionary<Account, List<Action<ByteWriter>>>();

        public ClanChannel(Server server)
        {
            _server = server;
        }

        private World World
        {
            get { return _server.World; }
        }

        public void Call(Peer peer, int method, ByteReader args)
        {
            var account = peer.Account;
            var clan = World.FindClan(account.Clan);
            switch (method)
            {
                case 9: // ChatMessage(string)
                    if (clan != null)
                        Chat(clan, account, MessageType.ClanChatMessage, args.ReadString(), ChatChannel.ObjectIdBytes(clan.Id));
                    return;
                case 10: // ChatReplay(string, ObjectId battle)
                    if (clan != null)
                    {
                        var text = args.ReadString();
                        var body = new ByteWriter(32, 64);
                        body.WriteObjectId(args.ReadObjectId());
                        body.WriteObjectId(clan.Id);
                        Chat(clan, account, MessageType.ClanChatReplay, text, body.MakeData(0, body.Position));
                    }
                    return;
                case 13: // Unlock(DateTime, int)
                    return;
            }
            var serial = args.Read7BitEncodedInt();
            var reply = Act(peer, method, clan, args);
            peer.Event(S2CCode.Clan, ActionReplyEvent, w =>
            {
                w.Write7BitEncodedInt(serial);
                w.Write7BitEncodedInt((int)reply);
            });
        }

        private ClanReply Act(Peer peer, int method, ServerClan clan, ByteReader args)
        {
            var account = peer.Account;
            var manager = clan != null && account.ClanRank <= ClanRank.ViceLeader;
            switch (method)
            {
                case 1: // Create(serial, DateTime, ClanOptions)
                {
                    args.ReadDateTime();
                    var options = args.ReadClanOptions();
                    if (clan != null)
                        return ClanReply.InOtherClan;
                    if (string.IsNullOrWhiteSpace(options.Name))
                        return ClanReply.BadName;
                    clan = new ServerClan {Id = World.NewId(), Options = options};
                    World.Clans.Add(clan.Id, clan);
                    Join(clan, account, ClanRank.Leader);
                    return ClanReply.Success;
                }
                case 2: // ChangeOptions(serial, ClanOptions)
                {
                    var options = args.ReadClanOptions();
                    if (!manager)
                        return ClanReply.Denied;
                    clan.Options = options;
                    foreach (var member in clan.Members)
                        ClanChanged(member, clan);
                    return ClanReply.Success;
                }
                case 3: // Dismiss(serial, ObjectId user, string reason)
                {
                    var victim = World.Find(args.ReadObjectId());
                    var reason = args.ReadString();
                    if (clan == null || victim == null || !clan.Members.Contains(victim))
                        return ClanReply.NoSuchMember;
                    if (victim != account && (!manager || victim.ClanRank <= account.ClanRank))
                        return ClanReply.Denied;
                    if (victim != account)
                        _server.Mail.Send(victim, account.Id, (int)MessageType.MailYouDismissed, reason, ChatChannel.ObjectIdBytes(clan.Id));
                    Leave(clan, victim);
                    return ClanReply.Success;
                }
                case 4: // Invite(serial, ObjectId user, string message)
                {
                    var invited = World.Find(args.ReadObjectId());
                    var message = args.ReadString();
                    if (clan == null)
                        return ClanReply.Denied;
                    if (invited == null)
                        return ClanReply.NoSuchMember;
                    if (invited.Clan.Valid)
                        return ClanReply.InOtherClan;
                    if (!clan.Invited.Add(invited))
                        return ClanReply.AlreadyInvited;
                    _server.Mail.Send(invited, account.Id, (int)MessageType.MailInvitation, message, ChatChannel.ObjectIdBytes(clan.Id));
                    return ClanReply.Success;
                }
                case 5: // Join(serial, DateTime, ObjectId clan, long invitation)
                {
                    args.ReadDateTime();
                    var target = World.FindClan(args.ReadObjectId());
                    var invitation = args.Read7BitEncodedLong();
                    if (clan != null)
                        return ClanReply.InOtherClan;
                    if (target == null)
                        return ClanReply.NoSuchRequest;
                    if (!target.Options.Open && !target.Invited.Contains(account))
                    {
                        if (target.Chat.Any(m => OpenJoinRequest(m) && m.From == account.Id))
                            return ClanReply.RequestAlreadySent;
                        Chat(target, account, MessageType.ClanChatJoinRequest, "", ChatChannel.ObjectIdBytes(target.Id));
                        return ClanReply.InvitationRequired;
                    }
                    if (account.Rating < target.Options.MinRating)
                        return ClanReply.LowRating;
                    _server.Mail.Remove(account, invitation);
                    Join(target, account, ClanRank.Newbie);
                    return ClanReply.Success;
                }
                case 6: // RejectInvite(serial, long invitation)
                {
                    var id = args.Read7BitEncodedLong();
                    var mail = account.Mail.Find(m => m.Id == id && m.Type == (int)MessageType.MailInvitation);
                    if (mail == null)
                        return ClanReply.NoSuchRequest;
                    var target = World.FindClan(new ByteReader(mail.Body).ReadObjectId());
                    if (target != null)
                        target.Invited.Remove(account);
                    _server.Mail.Remove(account, mail.Id);
                    var inviter = World.Find(mail.From);
                    if (inviter != null)
                        _server.Mail.Send(inviter, account.Id, (int)MessageType.MailInviteRejected, "", mail.Body);
                    return ClanReply.Success;
                }
                case 7: // ChangeRank(serial, ObjectId victim, ClanRank)
                {
                    var victim = World.Find(args.ReadObjectId());
                    var rank = (ClanRank)args.Read7BitEncodedInt();
                    if (clan == null || victim == null || !clan.Members.Contains(victim))
                        return ClanReply.NoSuchMember;
                    if (!manager || victim == account || rank < account.ClanRank || victim.ClanRank <= account.ClanRank)
                        return ClanReply.Denied;
                    victim.ClanRank = rank;
                    foreach (var other in _server.PeersOf(victim))
                        other.Event(S2CCode.Clan, RankChangedEvent, w => w.Write7BitEncodedInt((int)rank));
                    ToMembers(clan, MemberChangedEvent, w => w.WriteClanMember(ServerClan.Member(victim)));
                    return ClanReply.Success;
                }
                case 8: // AnswerJoin(serial, long request, bool accept)
                {
                    var id = args.Read7BitEncodedLong();
                    var accept = args.ReadBool();
                    if (clan == null || !account.ClanRank.CanInvite())
                        return ClanReply.Denied;
                    var request = clan.Chat.Find(m => m.Id == id && OpenJoinRequest(m));
                    var requester = request != null ? World.Find(request.From) : null;
                    if (requester == null)
                        return ClanReply.NoSuchRequest;
                    if (accept && requester.Clan.Valid)
                        return ClanReply.InOtherClan;
                    if (accept)
                    {
                        clan.Chat.Remove(request);
                        ToMembers(clan, ChatDeleteEvent, w => w.Write7BitEncodedLong(id));
                        Join(clan, requester, ClanRank.Newbie);
                    }
                    else
                    {
                        request.Body = ClanBody(clan, w => w.WriteObjectId(account.Id));
                        ToMembers(clan, ChatEvent, w => w.WriteStoredMessage(request));
                    }
                    return ClanReply.Success;
                }
                case 11: // RequestHelp(serial, DateTime, string, bool)
                {
                    args.ReadDateTime();
                    var text = args.ReadString();
                    if (clan == null)
                        return ClanReply.Denied;
                    // The stand-in asks for what a bunker of level 1 holds.
                    var total = ((ClanBunkerLevel)World.Config.Building[SpecialBuilding.ClanBunker].Level(1)).UnitCapacity;
                    var request = Chat(clan, account, MessageType.ClanChatHelpRequest, text, HelpBody(clan, 0, total));
                    clan.Help.Add(request.Id, new HelpRequest(request.Id, account.Id, total, 0));
                    return ClanReply.Success;
                }
                case 12: // SendHelp(serial, DateTime, long message, int descriptionId)
                {
                    args.ReadDateTime();
                    var id = args.Read7BitEncodedLong();
                    var unit = args.Read7BitEncodedInt();
                    HelpRequest help;
                    if (clan == null || !clan.Help.TryGetValue(id, out help))
                        return ClanReply.NoSuchRequest;
                    var weight = World.Config.Unit[unit].Weight;
                    if (help.Target == account.Id)
                        return ClanReply.Denied;
                    if (!help.Lock(account.Id, weight))
                        return ClanReply.NoSpace;
                    help.Commit(weight);
                    if (help.Used >= help.Total)
                        clan.Help.Remove(id);
                    var request = clan.Chat.Find(m => m.Id == id);
                    request.Body = HelpBody(clan, help.Used, help.Total);
                    ToMembers(clan, ChatEvent, w => w.WriteStoredMessage(request));
                    var level = account.City.City.Research.UnitLevel(unit);
                    Received(World.Find(help.Target)).Add(w =>
                    {
                        w.WriteObjectId(account.Id);
                        w.Write7BitEncodedInt(unit);
                        w.Write7BitEncodedInt(level);
                    });
                    SendReceived(World.Find(help.Target));
                    return ClanReply.Success;
                }
                case 14: // MailMessage(serial, string)
                {
                    var text = args.ReadString();
                    if (clan == null || !account.ClanRank.CanSendMail())
                        return ClanReply.Denied;
                    foreach (var member in clan.Members)
                        _server.Mail.Send(member, account.Id, (int)MessageType.MailClan, text, ChatChannel.ObjectIdBytes(clan.Id));
                    return ClanReply.Success;
                }
                default:
                    return ClanReply.NoSuchRequest;
            }
        }

        /// <summary>
        /// At Enter: a clan the client keeps and the server no longer (kicked while away) is
        /// dismissed; the member of a clan gets it and the chat messages after the last it holds.
        /// </summary>
        public void Enter(Peer peer, ObjectId lastClan, long lastMessage)
        {
            var account = peer.Account;
            if (lastClan.Valid && lastClan != account.Clan)
                peer.Event(S2CCode.Clan, DismissEvent, w => w.WriteObjectId(lastClan));
            var clan = World.FindClan(account.Clan);
            if (clan == null)
                return;
            if (lastClan != clan.Id)
                ClanChanged(account, clan);
            History(peer, clan, lastClan == clan.Id ? lastMessage : 0);
            SendReceived(account);
        }

        private List<Action<ByteWriter>> Received(Account account)
        {
            List<Action<ByteWriter>> received;
            if (!_received.TryGetValue(account, out received))
                _received.Add(account, received = new List<Action<ByteWriter>>());
            return received;
        }

        private void SendReceived(Account account)
        {
            var peers = _server.PeersOf(account).ToList();
            if (peers.Count == 0)
                return;
            foreach (var args in Received(account))
                peers.ForEach(p => p.Event(S2CCode.Clan, ReceivedHelpEvent, args));
            Received(account).Clear();
        }

        private void History(Peer peer, ServerClan clan, long after)
        {
            var messages = clan.Chat.Where(m => m.Id > after).ToList();
            var help = clan.Help.Values.Select(h => new KeyValuePair<long, int>(h.Id, h.Used)).ToList();
            peer.Event(S2CCode.Clan, HistoryEvent, w =>
            {
                w.Write7BitEncodedLong(clan.Chat.Count > 0 ? clan.Chat[0].Id : 0);
                w.WriteList(messages, (x, m) => x.WriteStoredMessage(m));
                w.WriteList(help, (x, h) =>
                {
                    x.Write7BitEncodedLong(h.Key);
                    x.Write7BitEncodedInt(h.Value);
                });
            });
        }

        /// <summary>
        /// A join request not answered yet: its body names the clan only; an answer adds who gave it.
        /// </summary>
        private static bool OpenJoinRequest(StoredMessage message)
        {
            if (message.Type != (int)MessageType.ClanChatJoinRequest)
                return false;
            var body = new ByteReader(message.Body);
            body.ReadObjectId();
            return body.Left == 0;
        }

        private static byte[] ClanBody(ServerClan clan, Action<ByteWriter> rest)
        {
            var w = new ByteWriter(32, 64);
            w.WriteObjectId(clan.Id);
            rest(w);
            return w.MakeData(0, w.Position);
        }

        /// <summary>
        /// A help request's body as MessageBodyReader reads it: the clan, the used and the total count.
        /// </summary>
        private static byte[] HelpBody(ServerClan clan, int used, int total)
        {
            return ClanBody(clan, w =>
            {
                w.Write7BitEncodedInt(used);
                w.Write7BitEncodedInt(total);
            });
        }

        private void ToMembers(ServerClan clan, int method, Action<ByteWriter> args)
        {
            foreach (var member in clan.Members)
            {
                foreach (var peer in _server.PeersOf(member))
                    peer.Event(S2CCode.Clan, method, args);
            }
        }

        private void Join(ServerClan clan, Account account, ClanRank rank)
        {
            clan.Members.Add(account);
            clan.Invited.Remove(account);
            account.Clan = clan.Id;
            account.ClanRank = rank;
            account.ClanJoined = DateTime.UtcNow;
            ClanChanged(account, clan);
            foreach (var peer in _server.PeersOf(account))
                History(peer, clan, 0);
        }

        private void Leave(ServerClan clan, Account account)
        {
            clan.Members.Remove(account);
            account.Clan = ObjectId.None;
            account.ClanRank = ClanRank.Newbie;
            foreach (var peer in _server.PeersOf(account))
                peer.Event(S2CCode.Clan, DismissEvent, w => w.WriteObjectId(clan.Id));
            ToMembers(clan, MemberRemovedEvent, w => w.WriteObjectId(account.Id));
            if (clan.Members.Count == 0)
                World.Clans.Remove(clan.Id);
        }

        private void ClanChanged(Account account, ServerClan clan)
        {
            var info = clan.Info;
            foreach (var peer in _server.PeersOf(account))
            {
                peer.Event(S2CCode.Clan, ClanChangedEvent, w =>
                {
                    w.WriteObjectId(info.Id);
                    w.WriteString(info.Name);
                    w.Write7BitEncodedInt(info.Icon);
                    w.Write7BitEncodedInt(info.Members);
                    w.Write7BitEncodedInt((int)account.ClanRank);
                });
            }
        }

        private StoredMessage Chat(ServerClan clan, Account from, MessageType type, string text, byte[] body)
        {
            var message = new StoredMessage
            {
                Id = World.NewMessageId(),
                Time = DateTime.UtcNow,
                Type = (int)type,
                From = from.Id,
                Text = text,
                Body = body,
            };
            clan.Chat.Add(message);
            ToMembers(clan, ChatEvent, w => w.WriteStoredMessage(message));
            return message;
        }
    }
}
