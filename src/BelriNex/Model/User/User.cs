/*
 * Holds one player's account: the city, PvE state, achievements, notifications, payments,
 * statistics and profile fields such as name, rating, league, clan, shield and experience. The PvE
 * context interfaces are implemented mostly by forwarding to City subsystems and Statistics.
 * Profile edits go through the Change* methods, which end in InfoChanged; that marks the Info
 * block modified through City.SetModified and raises InfoUpdated. Experience comes from
 * construction and research events wired up in the constructor, and setting Experience recomputes
 * Level. Account time lives in _now, which ResetNow or Complete set; Complete then runs City and
 * Pve completion in that order.
 */
using System;
using System.Collections.Generic;
using Common.Net;
using Common.Nexus;
using Common.Objects;
using Model.Types;
using BelriNex.Model.Clan;
using BelriNex.Model.Config;
using BelriNex.Model.Pve;
using BelriNex.Model.Types;
using Random = Common.Nexus.Random;

namespace BelriNex.Model.User
{
    public class User : IObject, IPveContextBase, IPveContext, IUserContext
    {
        #region constants
        public const int MinNameLength = 3;
        public const int MaxNameLength = 12;
        #endregion
        #region events
        public event Action InfoUpdated;
        public event Action LevelChanged;
        /// <summary>
        /// Subscribers are attached directly to the research subsystem's event, so adding and
        /// removing both work normally.
        /// </summary>
        event Action<WeaponType, int, int> IPveContext.Researched
        {
            add { City.Research.Researched += value; }
            remove { City.Research.Researched -= value; }
        }
        event Action IPveContext.WeaponsChanged
        {
            add { City.Weapons.Changed += value; }
            remove { City.Weapons.Changed -= value; }
        }
        /// <summary>
        /// Each handler is wrapped in a lambda that fires only for Constructed changes. The wrapper
        /// is not stored, so there is nothing to detach and remove throws.
        /// </summary>
        event Action IPveContext.BuildingConstructed
        {
            add { City.Buildings.Changed += (building, reason) =>
            {
                if (reason == BuildingChangeReason.Constructed) value();
            }; }
            remove { throw new NotSupportedException(); }
        }
        /// <summary>
        /// Adapts the two-argument Statistics.Changed event to a parameterless Action; as above,
        /// the wrapper is not kept, so removal is unsupported.
        /// </summary>
        event Action IPveContext.StatisticsChanged
        {
            add { Statistics.Changed += (a, b) => value(); }
            remove { throw new NotSupportedException(); }
        }
        public event Action NameChanged;
        #endregion
        #region fields
        private readonly ILogger _log;
        private readonly ObjectId _id;
        public readonly City City;
        public readonly OfflineEvents OfflineEvents;
        public readonly Pve.Pve Pve;
        public readonly Achievements Achievements;
        public readonly Notifications Notifications;

        /// <summary>Платежи пользователя</summary>
        public readonly Payments Payments;

        /// <summary>
        /// A valid id is a real clan. An invalid id carries the negated binary timestamp written by
        /// MakeTemporaryClan, and the Clan getter expires it.
        /// </summary>
        private ObjectId _clan;
        private long _experience;
        private Config.Config _config;
        /// <summary>
        /// Account time, set only by ResetNow and Complete and not by the wall clock; the PvE
        /// shield grant counts from it.
        /// </summary>
        private DateTime _now;
        /// <summary>
        /// Created on first access to Chat.
        /// </summary>
        private UserChat _chat = null;
        #endregion
        #region interfaces
        IModifiedBlocks IUserContext.Modified { get { return Modified; } }
        int IPveContext.HqLevel
        {
            get { return City.Buildings.HqLevel(); }
        }
        int IPveContext.Seed { get { return _id.GetHashCode(); } }
        void IPveContext.SetMapModified()
        {
            SetModified(UserBlock.PveMap);
        }
        void IPveContext.SetCampaignsModified()
        {
            SetModified(UserBlock.PveCampaigns);
        }
        void IPveContext.SetQuestsModified()
        {
            SetModified(UserBlock.Quests);
        }
        ShipLevel IPveContext.Ship
        {
            get { return City.Buildings.ConstructedBuilding<ShipBuilding>(1)?.LevelDescription; }
        }
        /// <summary>
        /// Clamps each resource in the caller's struct to the free capacity, treating negative
        /// capacity as zero; because it is passed by ref, the caller sees the capped amounts.
        /// Example: 80 wood against 50 free space becomes 50, and against -10 it becomes 0. When
        /// doIt is false nothing is added, but the return value is computed the same way.
        /// </summary>
        bool IPveContext.AddResource(ref Resources resources, bool doIt)
        {
            // Cap with в capacity
            foreach (var id in Resources.All)
            {
                int cap = Math.Max(0, City.Buildings.ResourceCapacityAvailable(id));
                resources[id] = Math.Min(cap, resources[id]);
            }
            // If capping left nothing, the call returns false and adds nothing, even with doIt
            // set.
            if (resources != Resources.Empty)
            {
                if (doIt) City.Resources.Add(resources, ResourceChangeReason.Pve);
                return true;
            }
            return false;
        }
        bool IPveContext.TakeUnits(Weapon[] units, Weapon[] clanUnits, bool doIt)
        {
            return City.Weapons.TakeUnits(units, clanUnits, doIt);
        }
        void IPveContext.Revealed()
        {
            Statistics[StatisticId.PveRevealed] += 1;
        }
        bool IPveContext.HasRevealed()
        {
            return Statistics[StatisticId.PveRevealed] > 0;
        }
        void IPveContext.ResetTutorialGraves()
        {
            City.Obstacles.TutorialGravesAdded = false;
            SetModified(UserBlock.Obstacles);
        }
        AttackResult IPveContext.CheckAttack(bool shipArmy)
        {
            return CityActions.PrepareAttack(this, true, shipArmy, false);
        }
        int IPveContext.LearnedLevel(WeaponType type, int descriptionId)
        {
            return City.Research.LearnedLevel(type, descriptionId);
        }
        bool IPveContextBase.HasName
        {
            get { return !string.IsNullOrEmpty(Name); }
        }
        int IPveContextBase.PvpAttacks
        {
            // Counts PvP attacks as lost plus won attacks from the statistics, cast to int.
            get { return (int)(Statistics[StatisticId.AttackLooses] + Statistics[StatisticId.AttackVictories]); }
        }
        int IPveContextBase.FlyersRemoved(bool withIncomplete)
        {
            // With withIncomplete, flyers that workers are currently removing are added to the
            // completed removals.
            return (int)Statistics[StatisticId.RemovedFlyer] + (withIncomplete ? City.Workers.RemovingFlyer() : 0);
        }
        int IPveContextBase.CountArmy(bool withQueues)
        {
            // Army size is the produced weight of units, plus the sum of the unit queues when
            // withQueues is set.
            int result = City.Weapons.ProducedWeight(WeaponType.Unit);
            if (withQueues) result += City.Weapons.QueuesSum(WeaponType.Unit);
            return result;
        }
        int IPveContextBase.CountBuilding(int[] descriptions, int level)
        {
            return City.Buildings.CountBuildings(descriptions, level);
        }
        void IPveContextBase.GiveUnits(int description, int level, int count)
        {
            // Level 0 grants ordinary units; any other level goes to clan units of that level.
            if (level == 0)
            {
                City.Weapons.Change(WeaponType.Unit, description, count, null, false);
            }
            else
            {
                City.Weapons.ChangeClanUnit(WeaponType.Unit, description, level, count);
            }
        }
        /// <summary>
        /// Counts the shield from account time Now, whereas the public GiveShield counts from
        /// DateTime.UtcNow.
        /// </summary>
        void IPveContextBase.GiveShield(TimeSpan duration)
        {
            SetShield(Now + duration);
        }
        void IPveContextBase.GenerateFlyers(KeyValuePair<int, int>[] flyers)
        {
            City.Obstacles.GenerateFlyers(flyers);
        }
        bool IPveContext.CanPay(Cost cost)
        {
            return City.Resources.CanPay(cost);
        }
        /// <summary>
        /// Every PvE payment is recorded with the ImmediateSail reason.
        /// </summary>
        void IPveContext.Pay(Cost cost)
        {
            City.Resources.Take(cost, ResourceChangeReason.ImmediateSail);
        }
        #endregion
        #region properties
        public ObjectId Id { get { return _id; } }
        /// <summary>Имя пользователя</summary>
        public string Name { get; internal set; }
        /// <summary>Сколько раз использовалось платное переименование</summary>
        public int RenameCounter { get; internal set; }
        /// <summary>Код страны пользователя</summary>
        public int Country { get; internal set; }
        /// <summary>Рейтинг пользователя</summary>
        public int Rating { get; internal set; }
        /// <summary>Текущий ранг в лиге.</summary>
        public int League { get; internal set; }
        /// <summary>Позиция пользователя в лиге 0..65535</summary>
        public int LeagueIndex { get; internal set; }
        /// <summary>Не видел ли пользователь своё продвижение в новую лигу.</summary>
        public bool UnseenLeagueChange { get; internal set; }
        /// <summary>Дата регистрации</summary>
        public DateTime Registered { get; internal set; }
        /// <summary>Опыт пользователя, полученный за исследование и строительство.</summary>
        public long Experience
        {
            get { return _experience; }
            // Level has a private setter and is assigned only here, so it stays in step with every
            // assignment to Experience.
            internal set
            {
                _experience = value;
                Level = Levels.Exp2Level(_experience);
            }
        }
        /// <summary>Высислянемый уровень на основе опыта пользователя.</summary>
        public int Level { get; private set; }
        /// <summary>Идентификатор клана, в котором состоит пользователь.</summary>
        public ObjectId Clan
        {
            get
            {
                // A temporary clan expires on read. Example: made at 12:00:00, a read after
                // 12:01:00 resets _clan to None. The reset is not marked as modified.
                if (_clan.Invalid)
                {
                    var clanTime = DateTime.FromBinary(-_clan.Value);
                    // Uses the wall clock, not account time Now.
                    if (clanTime + TimeSpan.FromMinutes(1) < DateTime.UtcNow)
                        _clan = ObjectId.None;
                }
                return _clan;
            }
            internal set { _clan = value; }
        }
        /// <summary>Ранг в клане.</summary>
        public ClanRank ClanRank { get; internal set; }
        /// <summary>До какого момента действует щит пользователя.</summary>
        public DateTime Shield { get; internal set; }
        /// <summary>Последние покупки щита пользователя.</summary>
        public List<KeyValuePair<TimeSpan, DateTime>> LastShieldPurchase { get; internal set; }
        /// <summary>Блоки данных, которые были изменены и требуют сохранения.</summary>
        public ModifiedBlocks<User> Modified { get; private set; }
        /// <summary>Конфигурация.</summary>
        public Config.Config Config { get { return _config; } }
        /// <summary>Текущее время аккаунта пользователя.</summary>
        public DateTime Now { get { return _now; } }
        /// <summary>Игровая статистика пользователя</summary>
        public Statistics Statistics { get; private set; }
        /// <summary>Сообщения чата.</summary>
        public UserChat Chat { get { return _chat ?? (_chat = new UserChat(Modified, 13)); } }
        #endregion
        #region constructors
        /// <summary>
        /// Modified is created first because Statistics, OfflineEvents and the City subsystems take
        /// it or this. The building, research and obstacle handlers are subscribed here so that
        /// experience and flyer statistics accrue from then on.
        /// </summary>
        public User(LogMaker.Factory logFactory, UserSerialization serialization, Config.Config config, ObjectId id)
        {
            _log = LogMaker.GetClassLogger(logFactory, typeof(User));
            _id = id;
            Modified = new ModifiedBlocks<User>(this, serialization);
            _config = config;
            Statistics = new Statistics(Modified);
            City = new City(logFactory, this);
            City.Buildings.Changed += BuildingChanged;
            City.Research.Researched += Researched;
            OfflineEvents = new OfflineEvents(Modified);
            Pve = new Pve.Pve(logFactory, this);
            Achievements = new Achievements(this);
            Notifications = new Notifications(this);
            Payments = new Payments(this);
            Name = "";
            City.Obstacles.Removed += ObstacleRemoved;
        }
        #endregion
        #region methods
        /// <summary>
        /// With ship-army attacks that change units, the losses are taken from the PvE map.
        /// City.AttackDone runs in every case, but it changes units itself only when changeUnits is
        /// set and the army was not the ship's.
        /// </summary>
        public void AttackDone(BattleSummary summary, BattleDamage damage, bool pve, bool changeUnits, bool shipArmy)
        {
            if (changeUnits && shipArmy)
            {
                Pve.Map.AttackDone(summary.UsedUnits, summary.ClanUnits);
            }
            City.AttackDone(summary, damage, pve, changeUnits && !shipArmy);
        }
        private void ObstacleRemoved(Obstacle obstacle, DateTime when, Cost reward)
        {
            // Only obstacles without a fixed position count toward the RemovedFlyer statistic.
            if (!obstacle.Description.FixedPosition)
            {
                Statistics[StatisticId.RemovedFlyer] += 1;
            }
        }
        /// <summary>
        /// Sets the properties directly, so InfoUpdated is not raised here. The starting rating is
        /// 100, and the registration time comes from the wall clock.
        /// </summary>
        public void MakeDefault()
        {
            _log.Info("MakeDefault()");
            Name = "";
            City.CreateDefault();
            Rating = 100;
            Clan = ObjectId.None;
            ClanRank = ClanRank.Newbie;
            Shield = DateTime.MinValue;
            LastShieldPurchase = null;
            Pve.CreateDefault();
            Registered = DateTime.UtcNow;
        }
        public UserInfo CreateInfo()
        {
            return new UserInfo
            {
                Id = _id,
                Level = Level,
                League = League,
                Name = Name,
                Country = Country,
                Clan = Clan,
                ClanRank = ClanRank,
                Rating = Rating
            };
        }
        /// <summary>
        /// Every block, including the user's own Info block, is marked through City.
        /// </summary>
        public void SetModified(UserBlock block)
        {
            City.SetModified(block);
        }
        public void ResetLeague()
        {
            League = 0;
            LeagueIndex = 0;
            InfoChanged();
        }
        public void ChangeRating(int value, bool forced, bool add)
        {
            // Negative ratings become 0, and BestRating keeps the highest rating seen.
            Rating = Math.Max(value, 0);
            Statistics[StatisticId.BestRating] = Math.Max(Rating, Statistics[StatisticId.BestRating]);
            // With forced set, the league is left as is. Without add, the league moves only when
            // the user is already out of league 0.
            if (!forced)
            {
                if (add || League != 0)
                {
                    var leagues = Config.Raid.Leagues;
                    int oldLeague = League;
                    // First climbs while the rating exceeds the current league's Max, then drops
                    // while it is below the Min. Example: leagues [0..100], [101..200],
                    // [201..300], League 0 and rating 250 climb to 1 and then to 2, the last
                    // league, and the second loop leaves it there.
                    while (League < leagues.Length - 1 && Rating > leagues[League].Max)
                        League++;
                    while (League > 0 && Rating < leagues[League].Min)
                        League--;
                    if (League != oldLeague)
                    {
                        // A changed league gets a new random position and is flagged as unseen for
                        // the client.
                        LeagueIndex = Random.Next(ushort.MaxValue + 1);
                        UnseenLeagueChange = true;
                    }
                }
            }
            InfoChanged();
        }
        /// <summary>
        /// Меняем лигу значение из таблицы лиг, не солася с рейтингом.
        /// </summary>
        public void ChangeLeague(int value)
        {
            // Clamps into the leagues table. With five leagues, 7 becomes 4 and -2 becomes 0.
            League = Math.Min(Math.Max(value, 0), Config.Raid.Leagues.Length - 1);
            InfoChanged();
        }
        /// <summary>
        /// Меняем место в лиге
        /// </summary>
        public void ChangeLeagueIndex(int value)
        {
            LeagueIndex = value;
            InfoChanged();
        }
        /// <summary>Вычисляем новые значения рейтинга и лиги в битве с указанияем, было ли получено новое место в
        /// лиге, чтобы отобразиьт это в интеррейсе.</summary>
        /// <param name="rating">Новое значение рейтинга пользователя.</param>
        /// <param name="league">Лига, в которую пользователь попал после битвы.</param>
        /// <param name="leagueIndex">Позиция пользователя в лиге.</param>
        public void ChangeRating(int rating, int league, int leagueIndex)
        {
            int oldLeague = League;
            Rating = Math.Max(rating, 0);
            Statistics[StatisticId.BestRating] = Math.Max(Rating, Statistics[StatisticId.BestRating]);
            League = Math.Min(Math.Max(league, 0), Config.Raid.Leagues.Length - 1);
            LeagueIndex = leagueIndex;

            if (oldLeague != League)
                UnseenLeagueChange = true;

            InfoChanged();
        }
        public void ChangeName(string name)
        {
            Name = name;
            // Renames in editor mode don't count toward paid renames.
            if (!(Config.Building.Editor))
                RenameCounter += 1;
            if(NameChanged != null)
                NameChanged();
            InfoChanged();
        }
        public void ChangeCountry(int country)
        {
            Country = country;
            InfoChanged();
        }
        public void ChangeClan(ObjectId value, ClanRank rank)
        {
            Clan = value;
            ClanRank = rank;
            InfoChanged();
        }
        /// <summary>
        /// Succeeds only when the user has no clan. It stores the negated current time as the clan
        /// id, which the Clan getter clears after one minute.
        /// </summary>
        public bool MakeTemporaryClan()
        {
            if (!Clan.Empty)
                return false;
            var now = DateTime.UtcNow;
            ChangeClan(new ObjectId(-now.ToBinary()), ClanRank.Newbie);
            return true;
        }
        public void ClearOfflineEvents()
        {
            OfflineEvents.Clear();
        }
        /// <summary>
        /// Info is marked and announced before LevelChanged, and LevelChanged fires only when the
        /// level actually changed.
        /// </summary>
        public void ChangeExperience(long value)
        {
            int oldLevel = Level;
            Experience = value;
            InfoChanged();
            if (oldLevel != Level && LevelChanged != null)
                LevelChanged();
        }
        public void ResetNow(DateTime now)
        {
            _now = now;
        }
        /// <summary>
        /// _now is set before completion so that City and then Pve finish against the new time.
        /// </summary>
        public void Complete(DateTime when)
        {
            _now = when;
            City.Complete();
            Pve.Complete();
        }
        /// <summary>
        /// Completes as of ten thousand days ahead, then restores _now so the account clock itself
        /// does not jump.
        /// </summary>
        public void DebugCompleteAll()
        {
            DateTime prevNow = _now;
            Complete(DateTime.UtcNow + TimeSpan.FromDays(10000));
            _now = prevNow;
        }
        /// <summary>
        /// Clears the unseen flag only when the caller acknowledges the current league and
        /// position, so acknowledging an outdated pair has no effect and returns false.
        /// </summary>
        public bool SeenLeagueChange(int league, int leagueIndex)
        {
            if (League == league && LeagueIndex == leagueIndex)
            {
                UnseenLeagueChange = false;
                InfoChanged();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Replaces the entry in the shared config, then lets City react to that id.
        /// </summary>
        public void UpdateConfigItem(ConfigItem configItem)
        {
            _config[configItem.Id] = configItem;
            City.ConfigUpdated(configItem.Id);
        }
        public override string ToString()
        {
            return CreateInfo().ToString();
        }
        internal void AddExperience(long value)
        {
            ChangeExperience(Experience + value);
        }
        private void InfoChanged()
        {
            SetModified(UserBlock.Info);
            if (InfoUpdated != null)
                InfoUpdated();
        }
        /// <summary>
        /// Construction experience equals the Value of the building's cost at its constructed
        /// level.
        /// </summary>
        private void BuildingChanged(Building building, BuildingChangeReason reason)
        {
            if (reason == BuildingChangeReason.Constructed)
            {
                var cost = City.Buildings.Cost(building.Description, building.Level, true);
                AddExperience(cost.Value);
            }
        }
        /// <summary>
        /// Research experience equals the research cost of that level; a level the config does not
        /// hold as valid grants nothing.
        /// </summary>
        private void Researched(WeaponType type, int id, int level)
        {
            var level2 = City.Config.Research.Get(type, id, level);
            if (level2.Valid)
                AddExperience(level2.ResearchCost.Value);
        }
        /// <summary>
        /// Moves the shield back along with the rest of the account. Example: a shield at MinValue
        /// plus one hour with two hours skipped becomes MinValue instead of underflowing.
        /// </summary>
        public void SkipTime(TimeSpan time)
        {
            City.SkipTime(time);
            Pve.SkipTime(time);

            // DateTime.MinValue means no shield, so there is nothing to shift.
            if (Shield != DateTime.MinValue)
            {
                Shield = Shield >= DateTime.MinValue + time ? Shield - time : DateTime.MinValue;
                SetModified(UserBlock.Info);
            }
        }
        public void ResetShield()
        {
            Shield = DateTime.MinValue;
            SetModified(UserBlock.Info);
        }
        public void GiveShield(TimeSpan duration)
        {
            SetShield(DateTime.UtcNow + duration);
        }
        private void SetShield(DateTime value)
        {
            Shield = value;
            SetModified(UserBlock.Info);
        }
        #endregion
    }
    /// <summary>
    /// A value snapshot of the public profile fields built by CreateInfo. Valid depends only on Id.
    /// </summary>
    public struct UserInfo : IObjectInfo
    {
        public ObjectId Id { get; set; }
        public int Level;
        /// <summary>Текущий ранг в лиге.</summary>
        public int League;
        public string Name;
        public int Country;
        public ObjectId Clan;
        public ClanRank ClanRank;
        public int Rating;
        public bool Valid()
        {
            return Id.Valid;
        }
        public override string ToString()
        {
            return string.Format("{{Id: {0}, Level: {1}, League: {2}, Name: {3}, Country: {4}, Clan: {5}, ClanRank: {6}," +
                " Rating: {7}}}", Id, Level, League, Name, Country, Clan, ClanRank, Rating);
        }
    }
}
