/*
 * Client-side network hub: it owns the session's services, routes server user events into the
 * local User model, keeps a clock offset to the server and saves the city to local storage one
 * block at a time. Each outgoing proxy and incoming handler is wrapped in a tee whose first branch
 * writes to CommandsLog, so a command is logged before it is sent or handled. SendEnter collects
 * EnterData from the services together with hashes of the stored city, and the server then answers
 * through the City and Entered events. Until City has finished, _loadedCity is non-null, which
 * holds back StoreCity. Until Entered, _ready stays false, which pauses the 100 ms Complete loop.
 */
namespace BelriNex.Client.Net
{
    using Common.Net;
    using Common.Net.RPC;
    using global::Client.Net;
    using global::Common.Net;
    using global::Common.Net.RPC;
    using global::Common.Nexus;
    using LocalStorage;
    using Model;
    using Model.Battle;
    using Model.Clan;
    using Model.Config;
    using Model.Pve;
    using Model.Types;
    using Model.User;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal class Mediator : global::Client.Net.MediatorBase, IUserEvents
    {
        private const int Version = 52;

        private readonly ILogger _log;

        /// <summary>
        /// Reads city blocks from local storage in Load. It differs from UserSerialization only in
        /// its first flag, and it is not the one handed to the User instances.
        /// </summary>
        internal readonly UserSerialization LoadUserSerialization;
        /// <summary>
        /// Reads server-sent blocks in City and is passed to every User this class creates.
        /// </summary>
        internal readonly UserSerialization UserSerialization;
        internal readonly ClanSerialization ClanSerialization;
        internal readonly BattleSerialization BattleSerialization;

        internal readonly IUser UserProxy;

        internal readonly global::Client.Net.INotificationService Notification;
        internal readonly global::Client.Net.PingService Ping;
        internal readonly ConfigService Config;
        internal readonly InfoService Info;
        internal readonly CityService City;
        internal readonly EditorService Editor;
        internal readonly ClanService Clan;
        internal readonly MailService Mail;
        internal readonly BattleService Battle;
        internal readonly global::Client.Net.ChatService Chat;
        internal readonly LeagueService League;
        internal readonly PveService Pve;

        /// <summary>
        /// Sized by NetCommand.End, so every command number below End has a slot.
        /// </summary>
        internal readonly ICollection<string> CommandsLog;

        /// <summary>
        /// Server clock minus client clock, set from the City event. It is added in ServerTime and
        /// subtracted in ServerToClientTime.
        /// </summary>
        private TimeSpan _timeDelta;

        /// <summary>
        /// True from SendEnter until Entered or a disconnect. While it is set, BattleFinished
        /// resends Enter instead of applying the rating, and Disconnected retries the entry.
        /// </summary>
        private bool _entering = false;

        /// <summary>
        /// Raw bytes per UserBlock, indexed by block number. It is non-null only between Load or
        /// City filling it and City clearing it, and StoreCity writes nothing during that time.
        /// </summary>
        private byte[][] _loadedCity;
        /// <summary>
        /// Cleared in PrepareEnter and set in Entered; Complete advances the User only while it is
        /// true.
        /// </summary>
        private bool _ready;
        /// <summary>
        /// Ensures the self-rescheduling Complete loop is started only once, on the first
        /// SendEnter.
        /// </summary>
        private bool _completeLaunched;

        public Mediator(IClientContext context)
            : base(context, Version, session => new AuthenticationProxy(session, ObjectId.None), context.RootKey, MessageBodyReader.ReadBody)
        {
            _log = LogMaker.GetClassLogger(LogFactory, typeof(Mediator));

            UserSerialization = new UserSerialization(LogFactory, new SerializationIo(), true, false);
            LoadUserSerialization = new UserSerialization(LogFactory, new SerializationIo(), false, false);
            ClanSerialization = new ClanSerialization(LogFactory, true, false);
            BattleSerialization = new BattleSerialization(LogFactory, true);
            
            // Every logger wrapper below shares this one log.
            CommandsLog = new CommandsLog((int)NetCommand.End, LogFactory, context.IsDebug);
            var chatTee = new ChatTee(new ChatLogger(CommandsLog), new ChatProxy(Session, ObjectId.None));
            UserProxy = new UserTee(new UserLogger(CommandsLog), new UserProxy(Session, ObjectId.None));
            
            // Authentication events go to the logger first and then to the base class's Auth.
            Session.ListenHandler((int)NetCommand.Auth,
                new AuthenticationEventsHandler(
                    new AuthenticationEventsTee(new AuthenticationEventsLogger(CommandsLog), Auth), _log));

            Notification = new NotificationService(this, (int)NetCommand.ServerTime);
            Ping = new global::Client.Net.PingService(this, Auth, (int)NetCommand.Ping, (int)NetCommand.Pong);
            Config = new ConfigService(this, UserProxy);
            Info = new InfoService(this);
            City = new CityService(this);
            // Outside editor mode Editor stays null.
            if (context.IsEditor)
                Editor = new EditorService(this, context.DataFolder);
            Mail = new MailService(this);
            Clan = new ClanService(this);
            Battle = new BattleService(this);
            Pve = new PveService(this);

            Chat = new global::Client.Net.ChatService(this, chatTee, UserProxy);

            // Placeholder user with ObjectId.None, replaced by a stored or server city during
            // entry. StoreCity is attached to each User that is assigned.
            User = new User(LogFactory, UserSerialization, Config.Config, ObjectId.None);
            User.Modified.Changed += StoreCity;

            Session.ListenHandler((int)NetCommand.Chat, new ChatEventsHandler(new ChatEventsTee(new ChatEventsLogger(CommandsLog), Chat), _log));

            Session.ListenHandler((int)NetCommand.UserStart, new UserEventsHandler(new UserEventsTee(new UserEventsLogger(CommandsLog), this), _log));

            // A drop during entry retries it; see Disconnected.
            Session.Disconnected += Disconnected;
            League = new LeagueService(this);
        }




        internal IClientContext Context { get { return (IClientContext)base.Context; } }

        internal event Action Entered;

        internal event Action<FailureReason, TimeSpan> EnterFailed;

        internal event Action BattleReleased;

        internal event Action UserUpdated;

        internal event Action<Payment> Payment;

        internal event Action<string> PurchaseProcessed;

        internal event Action LeagueChanged;

        internal event Action<DateTime> Shutdown;

        void IUserEvents.ConfigItem(ConfigItemId id, byte[] dataSource)
        {
            Config.ConfigItem(id, dataSource);
        }

        void IUserEvents.City(DateTime start, TimeSpan delta, int seed, ByteView view)
        {
            _log.Info("City({0}, {1})", start, delta);
            var time = start + delta;
            var lag = DateTime.UtcNow - start;
            // Half of the time since start is treated as one-way latency. For example, delta 10 s
            // and 2 s elapsed since start give a stored offset of 10 - 1 = 9 s.
            var serverTime = delta - TimeSpan.FromTicks(lag.Ticks/2);
            SetTimeDelta(serverTime);
            var reader = ThisThread.Reader(view);
            if (reader.Left > 0)
            {
                // It may already be filled by Load with the stored blocks. In that case server
                // blocks overwrite only their own slots, and the other slots keep the stored
                // bytes.
                if (_loadedCity == null)
                    _loadedCity = new byte[EnumUtils.MapSize<UserBlock>()][];

                var user = new User(LogFactory, UserSerialization, Config.Config, Auth.User);
                // Each entry is a one-byte block id, a 32-bit length and that many bytes. Every
                // entry is also persisted to the City storage list.
                while (reader.Left > 0)
                {
                    var block = reader.ReadUInt8();
                    _log.Debug("city block updated: {0}", block);
                    var length = reader.ReadInt32();

                    Storage.ListAdd((int)StoreList.City, (int)block, reader.Data, reader.Position, length);
                    _loadedCity[block] = ByteViewInterfaceUtils.MakeData(reader, 0, length);
                    reader.Skip(length);
                }

                var temp = new ByteReader();
                // The User is rebuilt from every block, mixing fresh server blocks with stored
                // ones.
                foreach (var block in EnumUtils.Values<UserBlock>())
                    UserSerialization.ReadBlock(user, (int)block, temp.Rebind(_loadedCity[(int)block]));

                UserSerialization.CompleteRead(user);

                User = user;
                User.Modified.Changed += StoreCity;
            }

            // With an empty view the current User, stored or placeholder, is kept and only
            // reseeded and re-timed.
            User.City.Obstacles.Reseed(seed);
            User.ResetNow(time);
            User.Complete(time);

            // Clearing this lets later Modified changes reach storage through StoreCity.
            _loadedCity = null;
            OnUserUpdated();
        }

        void IUserEvents.Entered()
        {
            _ready = true;
            _entering = false;
            if (Entered != null)
                Entered();
            // DateTime.MinValue means no shield, so any pending shield notification is cancelled.
            if (User.Shield != DateTime.MinValue)
                Notification.Schedule(new SimpleNotification(NotificationType.Shield, User.Shield));
            else
                Notification.Cancel(new SimpleNotification(NotificationType.Shield, User.Shield));

            Notification.Schedule(new SimpleNotification(NotificationType.Obstacle, ServerTime + TimeSpan.FromHours(48)));

            // The next season's start: after 20 days since ZeroTime it is day 28, and after exactly
            // 28 days it is day 42.
            var nextStart = Model.League.SeasonEnd(ServerTime);
            // The season end is in server time; subtracting _timeDelta converts it to the client
            // clock, the same conversion as ServerToClientTime.
            Notification.Schedule(new SimpleNotification(NotificationType.NewSeason, nextStart - _timeDelta));
        }

        void IUserEvents.EnterFailed(FailureReason reason, TimeSpan passed)
        {
            _log.Info("EnterFailed({0}, {1})", reason, passed);
            if (EnterFailed != null)
                EnterFailed(reason, passed);
        }

        void IUserEvents.BattleFinished(int league, int leagueIndex, int rating)
        {
            _log.Info("BattleFinished({0}, {1}, {2}), entering = {3}", league, leagueIndex, rating, _entering);
            var oldLeague = User.League;
            // During entry the rating is not applied locally and Enter is sent again.
            if (_entering)
                SendEnter();
            else
                User.ChangeRating(rating, league, leagueIndex);

            if (BattleReleased != null)
                BattleReleased();
            // The old league is read before any change so that it can be compared with the
            // reported one.
            if (oldLeague != league && LeagueChanged != null)
                LeagueChanged();
        }

        void IUserEvents.Payment(Payment payment)
        {
            _log.Info("Payment({0})", payment);
            var good = Config.Config.Shop.FindGood(payment.ItemId);
            // For an unknown good no gems are added, the payment is not recorded and no event is
            // raised.
            if (good == null)
            {
                _log.Error("Payment with unknown good: {0}", payment);
                return;
            }
            User.City.Resources.Add(ResourceId.Gems, good.Value.Amount, ResourceChangeReason.BuyGems);
            User.Payments.Value.Add(payment);
            if (Payment != null)
                Payment(payment);
        }

        void IUserEvents.OldConfigs(IList<KeyValuePair<ConfigItemId, byte[]>> items)
        {
            Config.OldConfigs(items);
        }

        void IUserEvents.Achieved(AchievementId achievementId, int level)
        {
            User.Achievements.SetLevel(achievementId, level);
        }

        void IUserEvents.AchievementUpdated(AchievementId achievement, long value)
        {
            User.Achievements.Set(achievement, value);
            // Donate progress is mirrored into the Donated statistic.
            if (achievement == AchievementId.Donate)
                User.Statistics[StatisticId.Donated] = value;
        }

        void IUserEvents.StatisticsChanged(StatisticId statistic, long value)
        {
            User.Statistics[statistic] = value;
        }

        void IUserEvents.Shutdown(DateTime shutdown)
        {
            _log.Info("Shutdown({0})", shutdown);
            if (Shutdown != null)
                Shutdown(shutdown);
        }

        void IUserEvents.PurchaseProcessed(string order)
        {
            if (PurchaseProcessed != null)
                PurchaseProcessed(order);
        }


        public User User { get; private set; }

        /// <summary>
        /// Local UTC clock shifted by the offset learned in City.
        /// </summary>
        private DateTime ServerTime { get { return DateTime.UtcNow + _timeDelta; } }

        /// <summary>
        /// For example, with an offset of +5 s, a server time of 12:00:05 maps to 12:00:00 on the
        /// client.
        /// </summary>
        public DateTime ServerToClientTime(DateTime time)
        {
            return time - _timeDelta;
        }

        public override void Muted(DateTime muteEnd)
        {
            User.Chat.MuteEnd = muteEnd;
        }

        internal global::Client.Net.Messages Messages(MessageList list)
        {
            switch (list)
            {
                case MessageList.Attack:
                    return Mail.Attacks;

                case MessageList.Defence:
                    return Mail.Defences;

                case MessageList.Mail:
                    return Mail.Generic;

                case MessageList.Chat:
                    return Chat.Messages;

                case MessageList.ClanChat:
                    return Clan.Chat;

                // Callers must handle null for lists not mapped above.
                default:
                    _log.Error("Unknown message list requested: {0}", list);
                    return null;
            }
        }

        internal void SetTimeDelta(TimeSpan value)
        {
            _timeDelta = value;
        }

        internal void SendEnter()
        {
            _log.Info("SendEnter()");
            // Starts the Complete loop once; after that it keeps rescheduling itself.
            if (!_completeLaunched)
            {
                _completeLaunched = true;
                Complete();
            }
            _entering = true;
            var data = new EnterData();
            // Config.PrepareEnter runs before this class's PrepareEnter, which reads Config.Loaded
            // and Config.Config to rebuild the stored city.
            Info.Load();
            Config.PrepareEnter(ref data);
            City.PrepareEnter(ref data);
            PrepareEnter(ref data);
            Clan.PrepareEnter(ref data);
            Mail.PrepareEnter(ref data);
            // Stamped with local UTC time, not server time.
            data.Time = DateTime.UtcNow;
            UserProxy.Enter(data);
        }

        internal void StoreCity()
        {
            // Only block writes made outside a load are persisted, so blocks being read back are
            // not written again.
            if (_loadedCity == null)
            {
                foreach (var block in User.Modified)
                    StorageUtils.ListAdd(Storage, (int)StoreList.City, block.Key, block.Value);
            }
        }

        internal void UserUpdatedByEditor()
        {
            OnUserUpdated();
        }


        private void PrepareEnter(ref EnterData data)
        {
            // Pauses Complete until the server confirms entry.
            _ready = false;
            var user = Config.Loaded ? Load(Config.Config) : null;

            if (user != null)
            {
                User = user;
                User.Modified.Changed += StoreCity;
                // One CRC32 per block, with 0 for blocks missing from storage.
                data.CityHash = new uint[EnumUtils.MapSize<UserBlock>()];
                foreach (var block in EnumUtils.Values<UserBlock>())
                    data.CityHash[(int)block] = _loadedCity[(int)block] != null ? Hashing.Crc32(_loadedCity[(int) block]) : 0;
            }
            else
            {
                // A null hash array goes out when no stored city could be loaded.
                data.CityHash = null;
            }
        }

        private User Load(Config config)
        {
            try
            {
                // Allocated before storage is read, so StoreCity stays off until City clears it,
                // even if nothing is stored.
                _loadedCity = new byte[EnumUtils.MapSize<UserBlock>()][];
                var blocks = Storage.ListLoad((int) StoreList.City);
                var reader = new ByteReader();
                if (blocks != null)
                {
                    User user = null;
                    foreach (var item in blocks)
                    {
                        // A User is created only once at least one stored item exists.
                        if (user == null)
                            user = new User(LogFactory, LoadUserSerialization, config, Auth.User);
                        // Stored ids outside the UserBlock range are ignored.
                        if (item.Id >= 0 && item.Id < _loadedCity.Length)
                            _loadedCity[item.Id] = item.Data;
                    }

                    foreach (var block in EnumUtils.Values<UserBlock>())
                    {
                        if (_loadedCity[(int) block] != null)
                        {
                            reader.Rebind(_loadedCity[(int) block]);
                            LoadUserSerialization.ReadBlock(user, (int)block, reader);
                        }
                    }
                    UserSerialization.CompleteRead(user);
                    return user;
                }
                return null;
            }
            catch (Exception e)
            {
                // Any read failure drops the stored city, and entry goes on with a null CityHash.
                _log.Warn(e, "Failed to load stored city: ");
                return null;
            }
        }

        private void OnUserUpdated()
        {
            _log.Debug("OnUserUpdated()");
            // Clan chat auto-reading is tied to the current user's id.
            Clan.Chat.AutoReadFrom = User.Id;

            if (User.Clan.Valid) 
                Info.Clan.Fetch(User.Clan);
            // The delegate is copied to a local so that it cannot change between the null check
            // and the call.
            var userUpdated = UserUpdated;
            if (userUpdated != null)
                userUpdated();
        }

        private void Complete()
        {
            try
            {
                // Errors are logged and the loop continues to the reschedule below.
                if (_ready)
                    User.Complete(ServerTime);
            }
            catch (Exception e)
            {
                _log.Error("Complete failed: {0}", e);
            }

            // Runs again every 100 ms for the life of the mediator.
            Enqueue(Complete, TimeSpan.FromMilliseconds(100));
        }


        public override IInfoService InfoService { get { return Info; } }

        public override IUserBase UserBaseProxy { get { return UserProxy; } }

        private void Disconnected()
        {
            // A drop during entry calls the base class's DoEnter before the flag is cleared.
            if (_entering)
                DoEnter();

            _entering = false;
        }
    }
}
