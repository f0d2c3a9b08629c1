// The stand-in game server: IClan calls (ClanProxy) and the IClanEvents ClanEventsHandler reads.
using System;
using Common.Nexus;
using Model.Messages;
using BelriNex.Common.Net;
using BelriNex.Model.Clan;
using BelriNex.Model.Messages;

namespace BelriNex.GameServer
{
    /// <summary>
    /// Clans live in memory: creating one makes the user its leader, an open clan takes anyone who
    /// joins, a closed one those it invited; leaders and vice leaders manage members. Every call
    /// with a serial gets ActionReply; membership changes are pushed to the members concerned. No
    /// mail carries invitations and no join or help requests are kept, so calls answering them
    /// fail with NoSuchRequest.
    /// </summary>
    internal sealed class ClanChannel
    {
        private const int ActionReplyEvent = 1, DismissEvent = 2, ClanChangedEvent = 3, ChatEvent = 5,
            RankChangedEvent = 7, MemberRemovedEvent = 9;

        private readonly Server _server;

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
                    if (clan == null || victim == null || !clan.Members.Contains(victim))
                        return ClanReply.NoSuchMember;
                    if (victim != account && (!manager || victim.ClanRank <= account.ClanRank))
                        return ClanReply.Denied;
                    Leave(clan, victim);
                    return ClanReply.Success;
                }
                case 4: // Invite(serial, ObjectId user, string message)
                {
                    var invited = World.Find(args.ReadObjectId());
                    if (clan == null)
                        return ClanReply.Denied;
                    if (invited == null)
                        return ClanReply.NoSuchMember;
                    if (invited.Clan.Valid)
                        return ClanReply.InOtherClan;
                    if (!clan.Invited.Add(invited))
                        return ClanReply.AlreadyInvited;
                    return ClanReply.Success;
                }
                case 5: // Join(serial, DateTime, ObjectId clan, long invitation)
                {
                    args.ReadDateTime();
                    var target = World.FindClan(args.ReadObjectId());
                    if (clan != null)
                        return ClanReply.InOtherClan;
                    if (target == null)
                        return ClanReply.NoSuchRequest;
                    if (!target.Options.Open && !target.Invited.Contains(account))
                        return ClanReply.InvitationRequired;
                    if (account.Rating < target.Options.MinRating)
                        return ClanReply.LowRating;
                    Join(target, account, ClanRank.Newbie);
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
                    return ClanReply.Success;
                }
                case 11: // RequestHelp(serial, DateTime, string, bool)
                case 14: // MailMessage(serial, string)
                    return clan != null ? ClanReply.Success : ClanReply.Denied;
                default:
                    // RejectInvite#6, AnswerJoin#8, SendHelp#12.
                    return ClanReply.NoSuchRequest;
            }
        }

        private void Join(ServerClan clan, Account account, ClanRank rank)
        {
            clan.Members.Add(account);
            clan.Invited.Remove(account);
            account.Clan = clan.Id;
            account.ClanRank = rank;
            ClanChanged(account, clan);
        }

        private void Leave(ServerClan clan, Account account)
        {
            clan.Members.Remove(account);
            account.Clan = ObjectId.None;
            account.ClanRank = ClanRank.Newbie;
            foreach (var peer in _server.PeersOf(account))
                peer.Event(S2CCode.Clan, DismissEvent, w => w.WriteObjectId(clan.Id));
            foreach (var member in clan.Members)
            {
                foreach (var peer in _server.PeersOf(member))
                    peer.Event(S2CCode.Clan, MemberRemovedEvent, w => w.WriteObjectId(account.Id));
            }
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

        private void Chat(ServerClan clan, Account from, MessageType type, string text, byte[] body)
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
            foreach (var member in clan.Members)
            {
                foreach (var peer in _server.PeersOf(member))
                    peer.Event(S2CCode.Clan, ChatEvent, w => w.WriteStoredMessage(message));
            }
        }
    }
}
