// Stand-in for the game server's config files: the smallest game config that lets every model job run.
using System;
using System.Collections.Generic;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Common.Net.RPC;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.GameServer
{
    /// <summary>
    /// Builds the twelve config items with the project's own config classes. Building ids start at
    /// 1, because a defender layout ends its building list with id 0; the client names the laboratory
    /// 5 and the ship 12.
    /// </summary>
    public static class StarterConfig
    {
        public const int Hq = 1, Builder = 2, GoldMine = 3, SteamMine = 4, GoldStorage = 10, SteamStorage = 6,
            Barracks = 7, SpellFactory = 8, ArmyCamp = 9, Laboratory = 5, ClanBunker = 11, ShipDock = 12,
            Mortar = 13, Trap = 14, Wall = 15;
        public const int Warrior = 1, Archer = 2, Giant = 3, Thief = 4, Bomber = 5, Air = 6, Giro = 7, Healer = 8, Dragon = 9;
        public const int Lightning = 1, Medkit = 2, AoE = 3;
        public const int Stone = 2;
        public const int Crab = 1;
        public const int Campaign = 1, CampaignLevel = 1;
        public const int BuildQuest = 1, SailQuest = 100001;
        public const string CampaignName = "first";
        public const string WorkName = "fishing";
        public static readonly TimeSpan ShieldLength = TimeSpan.FromDays(1);
        /// <summary>PvE map cells (x, y); the map is 5 by 5, the ship's home is at (0, 2).</summary>
        public static readonly Vector MapHq = new Vector(0, 2), MineCell = new Vector(0, 0),
            WorkCell = new Vector(1, 1), CampaignCell = new Vector(1, 3), TreasureCell = new Vector(2, 2),
            MonsterCell = new Vector(3, 2), SailFrom = new Vector(0, 1);

        /// <summary>
        /// The whole config with every item's DataSource filled: the bytes the server sends for
        /// each ConfigItemId.
        /// </summary>
        public static Config Create(LogMaker.Factory logFactory)
        {
            var config = new Config(logFactory, new ConfigIo());
            FillBuildings(config.Building);
            FillUnits(config.Unit);
            config.Spell.Descriptions = new[] {Spell(Lightning, "lightning"), Spell(Medkit, "medkit"), Spell(AoE, "aoe")};
            FillShop(config.Shop);
            config.Misc.ClanCost = new Cost(ResourceId.Gold, 1000);
            FillRaid(config.Raid);
            FillResearch(config.Research);
            FillObstacles(config.Obstacle);
            FillPve(config.Pve);
            FillAchievements(config.Achievement);
            FillQuests(config.Quest);
            FillCampaigns(config.Campaign);
            foreach (var item in config)
                item.UpdateDataSource();
            return config;
        }

        private static void FillBuildings(BuildingConfig config)
        {
            var hqCapacity = new[] {Capacity(ResourceId.Gold, 5000), Capacity(ResourceId.Steam, 5000)};
            config.Descriptions = new[]
            {
                Building(Hq, BuildingConfig.HqName, 4, Counts(1),
                    new StorageLevel {Cost = Gold(0), HitPoints = 1000, Capacities = hqCapacity},
                    new StorageLevel {Cost = Gold(1000), BuildTime = TimeSpan.FromMinutes(10), HitPoints = 1500, Capacities = hqCapacity}),
                Building(Builder, "builders_house", 2, Counts(2), new BuilderLevel {HitPoints = 100}),
                Building(GoldMine, "gold_mine", 3, Counts(2),
                    Mine(ResourceId.Gold, 0, 600, 1000),
                    Mine(ResourceId.Gold, 300, 1200, 2000)),
                Building(SteamMine, "steam_mine", 3, Counts(2), Mine(ResourceId.Steam, 150, 600, 1000)),
                Building(GoldStorage, "gold_storage", 3, Counts(1),
                    new StorageLevel {Cost = Steam(300), BuildTime = TimeSpan.FromMinutes(1), HitPoints = 400,
                        Capacities = new[] {Capacity(ResourceId.Gold, 10000)}}),
                Building(SteamStorage, "steam_storage", 3, Counts(1),
                    new StorageLevel {Cost = Gold(300), BuildTime = TimeSpan.FromMinutes(1), HitPoints = 400,
                        Capacities = new[] {Capacity(ResourceId.Steam, 10000)}}),
                Building(Barracks, "barracks", 3, Counts(1),
                    Producer(WeaponType.Unit, 20, 200)),
                Building(SpellFactory, "spell_factory", 3, Counts(1),
                    Producer(WeaponType.Spell, 2, 500)),
                Building(ArmyCamp, "army_camp", 3, Counts(1),
                    new CampLevel {Cost = Steam(250), BuildTime = TimeSpan.FromMinutes(1), HitPoints = 300, Capacity = 20}),
                Building(Laboratory, "laboratory", 3, Counts(1),
                    new LaboratoryLevel {Cost = Steam(500), BuildTime = TimeSpan.FromMinutes(1), HitPoints = 400}),
                Building(ClanBunker, BuildingConfig.ClanBunkerName, 3, Counts(1),
                    new ClanBunkerLevel {Cost = Gold(1000), BuildTime = TimeSpan.FromMinutes(1), HitPoints = 500,
                        UnitCapacity = 10, Capacities = new[] {Capacity(ResourceId.Gold, 100)}}),
                Building(ShipDock, "ship", 4, Counts(1),
                    new ShipLevel {Cost = Gold(0), HitPoints = 300, Hold = 1000, Room = 10, ClanRoom = 5}),
                Building(Mortar, BuildingConfig.TurretMortarName, 3, Counts(1),
                    new TowerLevel {Cost = Gold(500), BuildTime = TimeSpan.FromMinutes(1), HitPoints = 500,
                        Range = 9, MinRange = 2,
                        ShooterDesc = Shooter(30, 2000, BulletType.TurretMortar, DamageBits.Ground, 2)}),
                Building(Trap, "trap_bomb", 1, Counts(2),
                    new TrapLevel {Cost = Gold(100), HitPoints = 1, ReloadCost = Gold(50), ActivationRange = 1,
                        ShooterDesc = Shooter(50, 1000, BulletType.TrapBomb, DamageBits.Ground, 1)}),
                Building(Wall, "wall", 1, Counts(25), new WallLevel {Cost = Gold(50), HitPoints = 300}),
            };
            config.CitySize = new FSize(40, 40);
            config.InitialResources = new Resources {Gems = (CryptoInt) 500, Gold = (CryptoInt) 1000, Steam = (CryptoInt) 1000};
            config.ImmediateCosts = new[]
            {
                new ImmediateCost {Time = TimeSpan.FromMinutes(1), Price = 1},
                new ImmediateCost {Time = TimeSpan.FromHours(1), Price = 20},
                new ImmediateCost {Time = TimeSpan.FromDays(30), Price = 5000},
            };
            config.BuilderCosts = new[] {0, 0, 250, 500};
            config.ClanBunkerPosition = new FVector(20.5f, 26.5f);
        }

        private static void FillUnits(UnitConfig config)
        {
            config.Descriptions = new[]
            {
                Unit(Warrior, "warrior", 1, 2, Shooter(12, 1000, BulletType.Turret, DamageBits.Ground, 0), 1, 100),
                Unit(Archer, "archer", 2, 3, Shooter(8, 1000, BulletType.UnitArcher, DamageBits.Ground | DamageBits.Air, 0), 3, 40),
                Plain(Giant, "giant", 5, DamageBits.Ground), Plain(Thief, "thief", 1, DamageBits.Ground),
                Plain(Bomber, "bomber", 2, DamageBits.Ground), Plain(Air, "air", 5, DamageBits.Air),
                Plain(Giro, "giro", 4, DamageBits.Ground), Plain(Healer, "healer", 14, DamageBits.Air),
                Plain(Dragon, "dragon", 20, DamageBits.Air),
            };
        }

        /// <summary>
        /// The other unit kinds (ids 3 to 9, as the debug battle tool counts them): plain values and one level.
        /// </summary>
        private static UnitDescription Plain(int id, string name, int weight, DamageBits bits)
        {
            var unit = Unit(id, name, weight, 1, Shooter(10, 1000, BulletType.Turret, DamageBits.Ground, 0), 1, 100);
            unit.Levels = new[] {unit.Level(1)};
            unit.ReceiveDamageBits = bits;
            return unit;
        }

        private static SpellDescription Spell(int id, string name)
        {
            return new SpellDescription
            {
                Id = id, Name = name, Producer = SpellFactory, ProducerLevel = 1,
                ProduceTime = TimeSpan.FromMinutes(1), Radius = 2, DamageBits = DamageBits.Ground | DamageBits.Air,
                HitTime = 500,
                Levels = new[] {new SpellLevel {Cost = Steam(150), Damage = 200, Effect = 0}},
            };
        }

        private static void FillShop(ShopConfig config)
        {
            config.Categories = new Dictionary<string, int[]>
            {
                {"resources", new[] {GoldMine, SteamMine, GoldStorage, SteamStorage}},
                {"army", new[] {Barracks, SpellFactory, ArmyCamp, Laboratory}},
                {"defence", new[] {Mortar, Trap, Wall}},
            };
            config.Shield = new Dictionary<TimeSpan, ShieldInfo>
            {
                {ShieldLength, new ShieldInfo {Price = 100, Cooldown = TimeSpan.FromDays(2)}},
            };
            config.Treasure = new[]
            {
                new TreasureInfo {Percent = 10, Resource = ResourceId.Gold},
                new TreasureInfo {Percent = 10, Resource = ResourceId.Steam},
            };
            config.ResourcePrices = new[]
            {
                new ResourcePrice {Count = 100, Price = 1},
                new ResourcePrice {Count = 1000, Price = 5},
                new ResourcePrice {Count = 100000, Price = 300},
            };
            config.RealGoods = new[] {new RealGood {Id = "gems_500", Amount = 500, Price = 99}};
            config.Discount = 0;
        }

        private static void FillRaid(RaidConfig config)
        {
            config.LootCaps = new[] {new LootCap {StoragePercent = 20, Limit = 100000}};
            config.MineLootCap = 50;
            config.AttackCosts = new[] {Gold(10), Gold(10), Gold(20)};
            config.ShieldTimings = new[]
            {
                new ShieldTiming {Destroyed = 40, Duration = TimeSpan.FromHours(12)},
                new ShieldTiming {Destroyed = 90, Duration = TimeSpan.FromHours(16)},
            };
            config.LootMultiplierBase = 100;
            config.LootMultipliers = new[] {100, 100, 90, 50};
            config.Leagues = new[]
            {
                new LeagueInfo {Name = "none", Min = 0, Max = 399, Reward = 0},
                new LeagueInfo {Name = "bronze3", Min = 400, Max = 799, Reward = 50},
                new LeagueInfo {Name = "bronze2", Min = 800, Max = 1199, Reward = 60},
                new LeagueInfo {Name = "bronze1", Min = 1200, Max = 1599, Reward = 70},
                new LeagueInfo {Name = "silver3", Min = 1600, Max = 1999, Reward = 80},
                new LeagueInfo {Name = "silver2", Min = 2000, Max = 2399, Reward = 90},
                new LeagueInfo {Name = "silver1", Min = 2400, Max = 2799, Reward = 100},
                new LeagueInfo {Name = "gold3", Min = 2800, Max = 3199, Reward = 110},
                new LeagueInfo {Name = "gold2", Min = 3200, Max = 3599, Reward = 120},
                new LeagueInfo {Name = "super", Min = 3600, Max = 100000, Reward = 150},
            };
            config.RatingGain = new RatingGain {Damage = 50, Hq = 10, Rating = 30};
            config.RevengeMultiplier = 1.5f;
        }

        private static void FillResearch(ResearchConfig config)
        {
            // Index 0 and 1 stay empty: every weapon starts learned at level 1.
            var toLevel2 = new ResearchInfo
            {
                RequiredLaboratoryLevel = 1, ResearchCost = Steam(200), ResearchTime = TimeSpan.FromMinutes(30),
            };
            config.Data = new IDictionary<int, ResearchInfo[]>[]
            {
                new Dictionary<int, ResearchInfo[]>
                {
                    {Warrior, new[] {new ResearchInfo(), new ResearchInfo(), toLevel2}},
                    {Archer, new[] {new ResearchInfo(), new ResearchInfo(), toLevel2}},
                },
                new Dictionary<int, ResearchInfo[]>(),
            };
        }

        private static void FillObstacles(ObstacleConfig config)
        {
            config.Descriptions = new[]
            {
                new ObstacleDescription
                {
                    Id = Stone, Name = "stone", Width = 2, Height = 2, CollectCost = Gold(100),
                    CollectTime = TimeSpan.FromSeconds(10), RewardResource = ResourceId.Gems, Group = 1, Weight = 1,
                    Rewards = new[] {new ObstacleReward {Count = 2, Probability = 100, HqLevel = 1}},
                },
            };
            // Obstacles.Complete reads group 3 once the HQ is level 2; no group generates any.
            config.Groups = new ObstacleGroupConfig[4];
            config.InitialObstacles = new[] {new InitialObstacle {Description = Stone, Position = new FVector(6, 6)}};
        }

        private static void FillPve(PveConfig config)
        {
            var sea = new MapCell {SailTime = TimeSpan.FromMinutes(1), ExploreTime = TimeSpan.FromMinutes(2)};
            var cells = new MapCell[5][];
            for (var y = 0; y != cells.Length; ++y)
            {
                cells[y] = new MapCell[5];
                for (var x = 0; x != cells[y].Length; ++x)
                    cells[y][x] = sea;
            }
            cells[MineCell.Y][MineCell.X].Content = new PveMine {Id = 1, Resources = Res(gold: 100)};
            cells[WorkCell.Y][WorkCell.X].Content = new PveWork
            {
                Id = 1, Name = WorkName, Time = TimeSpan.FromMinutes(5), Reward = Res(gold: 50),
                Recharge = TimeSpan.FromHours(1),
            };
            cells[CampaignCell.Y][CampaignCell.X].Content = new PveCampaign(CampaignName);
            cells[TreasureCell.Y][TreasureCell.X].Content = new PveTreasure {Id = 1, Resources = Res(gold: 200)};
            cells[MonsterCell.Y][MonsterCell.X].Content = new PveFight
            {
                Id = 1, Monsters = new[] {new KeyValuePair<int, int>(Crab, 1)},
            };
            config.Map = new PveMapConfig
            {
                Cells = cells,
                Areas = new Dictionary<int, PveMapArea>(),
                Hq = MapHq,
                CollectInterval = TimeSpan.FromHours(1),
                SpeedDrop = new[] {new PveSpeedDrop {Percent = 0, Value = 100}, new PveSpeedDrop {Percent = 50, Value = 50}},
            };
            config.Monsters = new PveMonsterConfig
            {
                Monsters = new[]
                {
                    new PveMonster
                    {
                        Id = Crab, Name = "crab", Power = 1, FightTime = TimeSpan.FromMinutes(1),
                        Vulnerability = new[] {Archer}, Reward = Res(gold: 30),
                    },
                },
                VulnerabilityMultiplier = 200, LoseMultiplier = 100, VulnerabilityLoseMultiplier = 50,
                RewardCount = new KeyValuePair<int, int>[0],
            };
        }

        private static void FillAchievements(AchievementConfig config)
        {
            // Indexed by AchievementId; level 0 of each is the starting state, then the three tiers
            // that the achievements screen shows. The Units achievement counts unit ids unlocked by
            // the barracks.
            var ids = EnumUtils.MapSize<AchievementId>();
            config.Achievements = new AchievementLevel[ids][];
            for (var i = 0; i != ids; ++i)
                config.Achievements[i] = new[]
                {
                    new AchievementLevel(), new AchievementLevel {Value = 1, Gems = 5, Exp = 10},
                    new AchievementLevel {Value = 2, Gems = 10, Exp = 20},
                    new AchievementLevel {Value = i == (int)AchievementId.Units ? Archer : 3, Gems = 20, Exp = 30},
                };
        }

        private static void FillQuests(QuestConfig config)
        {
            config.Quests = new[]
            {
                new Quest
                {
                    Id = BuildQuest, Name = "build_barracks", Icon = "barracks", Points = new Vector[0],
                    CompleteCondition = new BuildCondition(new[] {Barracks}, 1, 1),
                    StartDialogue = Dialog("Build barracks to train an army.", "Your ship takes it to sea."),
                    EndDialogue = Dialog(), ExtraDialog = Dialog(), ExtraData = "",
                    Reward = Res(gold: 100), RewardType = RewardType.Base, Descendants = new int[0],
                },
                // A tutorial quest on the map: taken when the ship stops at SailFrom, the finger then
                // draws the path to the mine (cell A5), and setting sail there completes it.
                new Quest
                {
                    Id = SailQuest, Name = "sail", Icon = "ship", Points = new[] {SailFrom, MineCell},
                    StartCondition = StayCondition.Instance, CompleteCondition = SailingCondition.Instance,
                    StartDialogue = Dialog(), EndDialogue = Dialog(), ExtraDialog = Dialog("Sail to the mine."), ExtraData = "(pve)(pathto A5)",
                    Reward = Res(gold: 0), RewardType = RewardType.Fake, Descendants = new int[0],
                },
            };
            config.TutorialVersion = 1;
        }

        private static void FillCampaigns(CampaignConfig config)
        {
            var defender = new Defender
            {
                Id = ObjectId.None, HqLevel = 1, Rating = 100,
                Buildings = new[]
                {
                    new DefenderBuilding {DescriptionId = Hq, Level = 1, Position = new FVector(20, 20), Resources = Res(gold: 300)},
                    new DefenderBuilding {DescriptionId = Mortar, Level = 1, Position = new FVector(25.5f, 20.5f)},
                },
                Obstacles = new DefenderObstacle[0],
            };
            config.Descriptions = new[]
            {
                new Campaign
                {
                    Id = Campaign, Name = CampaignName,
                    Levels = new[]
                    {
                        new CampaignLevel {Id = CampaignLevel, Name = "level1", Defender = defender, Resources = Res(gold: 300), Parents = new int[0]},
                    },
                },
            };
        }

        private static BuildingDescription Building(int id, string name, int size, int[] counts, params BuildingLevel[] levels)
        {
            var type = BuildingDescriptionIo.TypeByName(levels[0].GetType().Name.Replace("Level", ""));
            foreach (var level in levels)
            {
                level.Colliders = new FRect[0];
                level.CollidersPve = new FRect[0];
            }
            return new BuildingDescription(type)
            {
                Id = id, Name = name, Width = size, Height = size, AvailableCounts = counts, Levels = levels,
            };
        }

        private static UnitDescription Unit(int id, string name, int weight, int range, ShooterDescription shooter, int pvePower, int hitPoints)
        {
            return new UnitDescription
            {
                Id = id, Name = name, Weight = weight, ProduceTime = TimeSpan.FromSeconds(20), ModelRange = range,
                Producer = Barracks, ProducerLevel = 1, ModelSpeed = FInt.FromRaw(128), PrimaryTarget = 112,
                PrimaryTargetDamageMuliplier = 1, ReceiveDamageBits = DamageBits.Ground,
                Levels = new[]
                {
                    new UnitLevel {Cost = Steam(25), ShooterDesc = shooter, HitPoints = hitPoints, PvePower = pvePower},
                    new UnitLevel {Cost = Steam(40), ShooterDesc = shooter, HitPoints = hitPoints * 3 / 2, PvePower = pvePower + 1},
                },
            };
        }

        private static MineLevel Mine(ResourceId resource, int cost, int production, int capacity)
        {
            return new MineLevel
            {
                Cost = resource == ResourceId.Gold ? Steam(cost) : Gold(cost), BuildTime = TimeSpan.FromMinutes(1),
                HitPoints = 400, ProductionResource = resource, Production = production, Capacity = capacity,
                Boost = new BoostConfig {Duration = TimeSpan.FromHours(1), Power = 2, Cost = new Cost(ResourceId.Gems, 5)},
            };
        }

        private static ProducerLevel Producer(WeaponType type, int queueLength, int cost)
        {
            return new ProducerLevel
            {
                Cost = Gold(cost), BuildTime = TimeSpan.FromMinutes(1), HitPoints = 400, ProduceType = type,
                QueueLength = queueLength,
                Boost = new BoostConfig {Duration = TimeSpan.FromHours(1), Power = 4, Cost = new Cost(ResourceId.Gems, 10)},
            };
        }

        private static ShooterDescription Shooter(int damage, int cooldown, BulletType bullet, DamageBits bits, int splash)
        {
            return new ShooterDescription
            {
                Damage = damage, Cooldown = cooldown, HitTime = 300, ModelBulletSpeed = 0, ModelBulletPause = 0,
                ModelSplashRange = splash, BulletType = bullet, DamageBits = bits, MaxWeight = 100, Targeting = true,
            };
        }

        /// <summary>The count allowed at each HQ level 0..3.</summary>
        private static int[] Counts(int count)
        {
            return new[] {0, count, count, count};
        }

        private static ResourceCapacity Capacity(ResourceId resource, int capacity)
        {
            return new ResourceCapacity {Resource = resource, Capacity = capacity};
        }

        private static Cost Gold(int value)
        {
            return new Cost(ResourceId.Gold, value);
        }

        private static Cost Steam(int value)
        {
            return new Cost(ResourceId.Steam, value);
        }

        private static Resources Res(int gold)
        {
            return new Resources {Gold = (CryptoInt) gold};
        }

        /// <summary>The helper NPC says the lines one after another.</summary>
        private static Dialog Dialog(params string[] lines)
        {
            return new Dialog {Items = Array.ConvertAll(lines, line => new DialogItem("helper", line, "", false))};
        }
    }
}
