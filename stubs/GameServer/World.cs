// The stand-in game server: the in-memory store of accounts, their stored cities and clans, and the game config.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Common.Net;
using Common.Nexus;
using BelriNex.Common.Net.RPC;
using BelriNex.Model.Clan;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using Model.Messages;

namespace BelriNex.GameServer
{
    /// <summary>
    /// One user: the credentials that log in as it, the token File credentials carry, and the city
    /// the server keeps for it (null until its first Enter).
    /// </summary>
    internal sealed class Account
    {
        public ObjectId Id;
        public byte[] Token;
        public User City;
        public int Seed;
        public ObjectId Clan;
        public ClanRank ClanRank = ClanRank.Newbie;
        public DateTime ClanJoined;
        public int Rating;
        public int League;
        public int LeagueIndex;
        public string Name = "";
        public int Country;
        public int AttackVictories;
        /// <summary>
        /// The mail the server keeps for the user, oldest first (MailChannel).
        /// </summary>
        public readonly List<StoredMessage> Mail = new List<StoredMessage>();
        /// <summary>
        /// The loot taken from each campaign level, as the PvE battles' summaries report it (BattleChannel).
        /// </summary>
        public readonly Dictionary<CampaignLevel, Resources> Taken = new Dictionary<CampaignLevel, Resources>();

        public UserInfo Info
        {
            get
            {
                var info = City != null ? City.CreateInfo() : new UserInfo {Id = Id, Name = Name};
                info.Name = Name;
                info.Country = Country;
                info.Clan = Clan;
                info.ClanRank = ClanRank;
                info.Rating = Rating;
                info.League = League;
                return info;
            }
        }
    }

    internal sealed class ServerClan
    {
        public ObjectId Id;
        public ClanOptions Options;
        public readonly List<Account> Members = new List<Account>();
        public readonly HashSet<Account> Invited = new HashSet<Account>();
        /// <summary>
        /// The clan chat, oldest first, and the open help requests by their chat message id.
        /// </summary>
        public readonly List<StoredMessage> Chat = new List<StoredMessage>();
        public readonly Dictionary<long, HelpRequest> Help = new Dictionary<long, HelpRequest>();

        public ClanInfo Info
        {
            get { return new ClanInfo {Id = Id, Name = Options.Name, Icon = Options.Icon, Members = Members.Count}; }
        }

        /// <summary>
        /// The profile the informer sends: options and members.
        /// </summary>
        public Clan Profile(ClanSerialization serialization)
        {
            var clan = new Clan(serialization) {Options = Options};
            foreach (var member in Members)
                clan.AddMember(Member(member), false, DateTime.UtcNow);
            return clan;
        }

        public static ClanMember Member(Account account)
        {
            return new ClanMember(account.Id, account.ClanRank, account.Rating, account.ClanJoined);
        }
    }

    internal sealed class World
    {
        public readonly Config Config;
        public readonly UserSerialization Serialization;
        public readonly Dictionary<ObjectId, Account> Accounts = new Dictionary<ObjectId, Account>();
        public readonly Dictionary<ObjectId, ServerClan> Clans = new Dictionary<ObjectId, ServerClan>();
        /// <summary>
        /// Credential key (see CredentialKey) to account.
        /// </summary>
        public readonly Dictionary<string, Account> Credentials = new Dictionary<string, Account>();
        public readonly Dictionary<string, KeyValuePair<Account, DateTime>> LinkCodes = new Dictionary<string, KeyValuePair<Account, DateTime>>();

        private readonly LogMaker.Factory _logFactory;
        private readonly System.Random _random = new System.Random();
        private long _lastId;
        private long _lastMessage;

        public World(LogMaker.Factory logFactory)
        {
            _logFactory = logFactory;
            Config = StarterConfig.Create(logFactory);
            Serialization = new UserSerialization(logFactory, new SerializationIo(), true, false);
        }

        public ObjectId NewId()
        {
            return new ObjectId(++_lastId);
        }

        public long NewMessageId()
        {
            return ++_lastMessage;
        }

        public Account NewAccount()
        {
            var account = new Account {Id = NewId(), Token = RandomBytes(16), Seed = _random.Next(1, int.MaxValue)};
            Accounts.Add(account.Id, account);
            return account;
        }

        public Account Find(ObjectId id)
        {
            Account account;
            return Accounts.TryGetValue(id, out account) ? account : null;
        }

        public ServerClan FindClan(ObjectId id)
        {
            ServerClan clan;
            return Clans.TryGetValue(id, out clan) ? clan : null;
        }

        /// <summary>
        /// A new user with the city the model makes for a newcomer.
        /// </summary>
        public User MakeDefaultUser(ObjectId id)
        {
            var user = new User(_logFactory, Serialization, Config, id);
            user.ResetNow(DateTime.UtcNow);
            user.MakeDefault();
            return user;
        }

        public byte[] RandomBytes(int count)
        {
            var bytes = new byte[count];
            RandomNumberGenerator.Fill(bytes);
            return bytes;
        }

        /// <summary>
        /// Social credentials carry the social id and a key as two strings; the id names the
        /// user. Other credentials are named by all their bytes.
        /// </summary>
        public static string CredentialKey(UserCredentialsType type, byte[] data)
        {
            switch (type)
            {
                case UserCredentialsType.Vk:
                case UserCredentialsType.Google:
                case UserCredentialsType.Facebook:
                case UserCredentialsType.Ok:
                case UserCredentialsType.Fotostrana:
                    return SocialKey(type, new ByteReader(data ?? new byte[0]).ReadString());
                default:
                    return type + ":" + Convert.ToBase64String(data ?? new byte[0]);
            }
        }

        public static string SocialKey(UserCredentialsType type, string socialId)
        {
            return type + ":" + socialId;
        }
    }
}
