// The stand-in game server: IUser calls (UserProxy) and the IUserEvents the client's UserEventsHandler reads.
using System;
using Common.Nexus;
using BelriNex.Common.Net;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;

namespace BelriNex.GameServer
{
    /// <summary>
    /// Enter sends every config item whose hash differs from the client's, chat Options, the City
    /// view, the mail and clan the client lacks and Entered. The server keeps the city it gave a user and never replays commands on it:
    /// a client that enters with city hashes while the server holds a city gets an empty view and
    /// keeps its own, but for the defences recorded since its last Enter (the OfflineEvents block),
    /// which the server then forgets.
    /// </summary>
    internal sealed class UserChannel
    {
        /// <summary>
        /// IUserEvents method indices, as in UserEventsHandler's routing table.
        /// </summary>
        private const int ConfigItemEvent = 1, CityEvent = 2, EnteredEvent = 3, BattleFinishedEvent = 6;
        public const int ChatMessageLength = 200;

        private readonly Server _server;
        private readonly ILogger _log;

        public UserChannel(Server server)
        {
            _server = server;
            _log = LogMaker.GetClassLogger(server.LogFactory, typeof(UserChannel));
        }

        public void Call(Peer peer, int method, ByteReader args)
        {
            switch (method)
            {
                case 1: // EnterChat(int room)
                    _server.Chat.Enter(peer, args.Read7BitEncodedInt());
                    break;
                case 2: // Mute(ObjectId victim, DateTime expires)
                    _server.Chat.Mute(peer, args.ReadObjectId(), args.ReadDateTime());
                    break;
                case 3: // SendComplaint(int command, ObjectId victim)
                    _server.Chat.Complaint(peer, args.Read7BitEncodedInt(), args.ReadObjectId());
                    break;
                case 8: // Enter(EnterData)
                    Enter(peer, ReadEnterData(args));
                    break;
                case 11: // Attack(int requestId, DateTime now, long messageId, Weapon[] weapons)
                {
                    var requestId = args.Read7BitEncodedInt();
                    args.ReadDateTime();
                    var messageId = args.Read7BitEncodedLong();
                    var weapons = args.ReadArray(r => r.ReadWeapon());
                    _server.Battles.Attack(peer, requestId, messageId, weapons);
                    break;
                }
                case 12: // PveAttack(int requestId, DateTime now, int campaign, int level, bool shipArmy, Weapon[] weapons)
                {
                    var requestId = args.Read7BitEncodedInt();
                    args.ReadDateTime();
                    var campaign = args.Read7BitEncodedInt();
                    var level = args.Read7BitEncodedInt();
                    args.ReadBool();
                    var weapons = args.ReadArray(r => r.ReadWeapon());
                    _server.Battles.PveAttack(peer, requestId, campaign, level, weapons);
                    break;
                }
                case 13: // CancelAttack(int requestId)
                    _server.Battles.Finish(peer, args.Read7BitEncodedInt(), null);
                    break;
                case 10: // RemoveMail(long id)
                    _server.Mail.Remove(peer.Account, args.Read7BitEncodedLong());
                    break;
                case 18: // SetRating(int rating)
                    peer.Account.Rating = args.Read7BitEncodedInt();
                    break;
                case 19: // SeenLeagueChange(int league, int leagueIndex)
                    break;
                default:
                    // Notifications, purchases (answered by nothing: the store stays unpaid),
                    // debug and graves change nothing the server keeps.
                    _log.Debug("IUser#{0} from {1}", method, peer);
                    break;
            }
        }

        public void BattleFinished(Peer peer)
        {
            var account = peer.Account;
            peer.Event(S2CCode.User, BattleFinishedEvent, w =>
            {
                w.Write7BitEncodedInt(account.League);
                w.Write7BitEncodedInt(account.LeagueIndex);
                w.Write7BitEncodedInt(account.Rating);
            });
        }

        private void Enter(Peer peer, EnterData data)
        {
            var world = _server.World;
            var account = peer.Account;
            _log.Info("Enter({0}) from {1}", data, peer);
            foreach (var id in Config.All)
            {
                var item = world.Config[id];
                var hash = data.ConfigHashes != null && (int)id < data.ConfigHashes.Length ? data.ConfigHashes[(int)id] : 0u;
                if (hash == item.DataHash)
                    continue;
                peer.Event(S2CCode.User, ConfigItemEvent, w =>
                {
                    w.Write7BitEncodedInt((int)id);
                    w.WriteBytesWithLen(item.DataSource);
                });
            }

            peer.Event(S2CCode.Chat, 1, w => w.Write7BitEncodedInt(ChatMessageLength));

            var keep = account.City != null && data.CityHash != null && data.CityHash.Length > 0;
            if (account.City == null)
            {
                account.City = world.MakeDefaultUser(account.Id);
                account.Rating = account.City.Rating;
                account.League = account.City.League;
                account.LeagueIndex = account.City.LeagueIndex;
            }
            var defences = account.City.OfflineEvents.Count > 0;
            var view = keep && !defences ? new ByteView(new byte[0]) : CityView(world, account.City, keep ? null : data.CityHash, keep);
            if (defences)
                account.City.OfflineEvents.Clear();
            var now = DateTime.UtcNow;
            peer.Event(S2CCode.User, CityEvent, w =>
            {
                w.WriteDateTime(data.Time);
                w.WriteTimeSpan(now - data.Time);
                w.Write7BitEncodedInt(account.Seed);
                ByteViewUtils.WriteByteView(w, view);
            });
            _server.Mail.Enter(peer, data.Mail);
            _server.Clans.Enter(peer, data.LastClan, data.LastClanChatMessage);
            peer.Event(S2CCode.User, EnteredEvent);
        }

        /// <summary>
        /// [u8 block][Int32 length][bytes] for each block whose CRC32 differs from the client's, or
        /// for the OfflineEvents block alone.
        /// </summary>
        private static ByteView CityView(World world, User user, uint[] clientHashes, bool offlineEvents)
        {
            var view = new ByteWriter(4096, int.MaxValue);
            foreach (var id in world.Serialization.Blocks)
            {
                if (offlineEvents && id != (int)UserBlock.OfflineEvents)
                    continue;
                var block = new ByteWriter(1024, int.MaxValue);
                if (!world.Serialization.WriteBlock(user, id, block))
                    continue;
                var bytes = block.MakeData(0, block.Position);
                if (clientHashes != null && id < clientHashes.Length && clientHashes[id] == Hashing.Crc32(bytes))
                    continue;
                view.WriteUInt8(id);
                view.WriteUInt32((uint)bytes.Length);
                view.WriteBytes(bytes, 0, bytes.Length);
            }
            return new ByteView(view);
        }

        /// <summary>
        /// The layout UserIo.WriteEnterData writes.
        /// </summary>
        private static EnterData ReadEnterData(ByteReader r)
        {
            return new EnterData
            {
                LastCommand = r.Read7BitEncodedInt(),
                Time = r.ReadDateTime(),
                ConfigHashes = r.ReadArray(x => x.ReadUInt32()),
                CityHash = r.ReadArray(x => x.ReadUInt32()),
                LastClan = r.ReadObjectId(),
                LastClanChatMessage = r.Read7BitEncodedLong(),
                Mail = r.ReadArray(x => new MailEntry(x.Read7BitEncodedLong(), x.ReadBool() ? x.ReadUInt32() : (uint?)null)),
            };
        }
    }
}
