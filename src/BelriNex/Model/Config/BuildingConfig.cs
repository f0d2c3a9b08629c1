/*
 * Building configuration: the building descriptions plus city-wide settings such as map size,
 * starting resources, builder costs and the gem price table for finishing work at once. After the
 * descriptions load, InitNames tags well-known descriptions with a SpecialBuilding role, found by
 * name or by the type of their level 1, and stores them for the indexer. InitColliders fills each
 * level's normal and PvE collision rectangles from parsed data. BuildingDescription supplies build
 * limits per HQ level and completes its levels whenever they change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config
{
    public class BuildingConfig : ConfigItemBase<BuildingDescription>
    {
        private const uint Sign = 0x5DCB000D;

        public const int InvalidType = -1;
        public const string HqName = "hq";
        public const string TurretCannonName = "t_-_cannon";
        public const string TurretMortarName = "t_-_mortir";
        public const string TurretSungunName = "t_-_sungun";
        public const string TurretSniperName = "t_-_sniper";
        public const string TurretAirName = "t_-_air";
        public const string ClanBunkerName = "clan_bunker";

        public FSize CitySize;

        public Resources InitialResources;

        /// <summary>
        /// Must be sorted by ascending Time, because ImmediateCost binary-searches it.
        /// </summary>
        public ImmediateCost[] ImmediateCosts;
        public int[] BuilderCosts;

        public FVector ClanBunkerPosition;

        public bool Editor;

        private readonly ILogger _log;
        /// <summary>
        /// One slot per SpecialBuilding value, filled by InitNames; a slot is null when no
        /// description takes that role.
        /// </summary>
        private readonly BuildingDescription[] _specialBuildings = new BuildingDescription[EnumUtils.MapSize<SpecialBuilding>()];
        private static readonly IComparer<ImmediateCost> ImmediateCostComparer = new ImmediateCostComparer();

        public BuildingConfig(LogMaker.Factory logFactory, IIoProvider ioProvider)
            : base(logFactory, ConfigItemId.Building, Sign, new ConfigSerialization<BuildingConfig>(ioProvider))
        {
            _log = LogMaker.GetClassLogger(logFactory, typeof(BuildingConfig));
        }

        public BuildingDescription this[SpecialBuilding index]
        {
            get { return _specialBuildings[(int) index]; }
            private set { _specialBuildings[(int) index] = value; }
        }

        /// <summary>
        /// Gem price to finish something that still needs time. A non-positive time returns -1
        /// gems, and an exact table hit returns its price. Otherwise the price is interpolated
        /// linearly between the neighbouring entries and rounded up, with a virtual (0, 0) entry
        /// below the first. Example: entries at 60 s for 1 and 3600 s for 20, with time 600 s, give
        /// 19 × 540 / 3540 ≈ 2.9, rounded up to 3, for 4 gems. A time beyond the last entry throws.
        /// </summary>
        public Cost ImmediateCost(TimeSpan time)
        {
            if (time <= TimeSpan.Zero)
                return new Cost(ResourceId.Gems, -1);
            var i = Array.BinarySearch(ImmediateCosts, new ImmediateCost { Time = time }, ImmediateCostComparer);
            if (i >= 0)
                return new Cost(ResourceId.Gems, ImmediateCosts[i].Price);
            // ~i turns the negative search result into the index of the first entry with a greater
            // Time.
            i = ~i;
            if (i >= ImmediateCosts.Length)
                throw new Exception(String.Format("Immediate cost not specified for {0}", time));
            var greater = ImmediateCosts[i];
            var less = i > 0 ? ImmediateCosts[i - 1] : new ImmediateCost { Time = TimeSpan.FromTicks(0), Price = 0 };
            var dif = greater.Time.Ticks - less.Time.Ticks;
            return new Cost(ResourceId.Gems,
                (int)(less.Price + ((greater.Price - less.Price) * (time.Ticks - less.Time.Ticks) + dif - 1) / dif));
        }

        /// <summary>
        /// True when the rectangle comes within border of any city edge or extends past it.
        /// </summary>
        public bool OutOfMap(FRect rect, int border)
        {
            var size = CitySize;
            return rect.X1 < border || rect.X2 > size.Width - border || rect.Y1 < border ||
                   rect.Y2 > size.Height - border;
        }

        /// <summary>
        /// Rebuilds the role table. All slots are cleared, the HQ, bunker and turrets are looked up
        /// by name, and then every description is classified by the type of its level 1. When
        /// several descriptions match the same role, the last one wins. A storage qualifies only
        /// with a single capacity, and mines or storages of resources other than gold and steam get
        /// no role.
        /// </summary>
        protected override void InitNames()
        {
            base.InitNames();
            ArrayUtils.Fill(_specialBuildings, null);
            SetSpecialBuilding(SpecialBuilding.Hq, DescriptionsUtils.DescriptionByName(this, HqName, true));
            SetSpecialBuilding(SpecialBuilding.TurretMortar, DescriptionsUtils.DescriptionByName(this, TurretMortarName, true));
            SetSpecialBuilding(SpecialBuilding.ClanBunker, DescriptionsUtils.DescriptionByName(this, ClanBunkerName, true));
            SetSpecialBuilding(SpecialBuilding.TurretAir, DescriptionsUtils.DescriptionByName(this, TurretAirName, false));
            SetSpecialBuilding(SpecialBuilding.TurretCannon, DescriptionsUtils.DescriptionByName(this, TurretCannonName, false));
            SetSpecialBuilding(SpecialBuilding.TurretSniper, DescriptionsUtils.DescriptionByName(this, TurretSniperName, false));
            SetSpecialBuilding(SpecialBuilding.TurretSungun, DescriptionsUtils.DescriptionByName(this, TurretSungunName, false));
            foreach (var d in Descriptions)
            {
                var level = d.Level(1);
                if (level is BuilderLevel)
                {
                    SetSpecialBuilding(SpecialBuilding.Builder, d);
                }
                else if (level is CampLevel)
                {
                    SetSpecialBuilding(SpecialBuilding.Camp, d);
                }
                else if (level is ProducerLevel)
                {
                    SetSpecialBuilding(((ProducerLevel) level).ProduceType == WeaponType.Spell
                                           ? SpecialBuilding.SpellFactory
                                           : SpecialBuilding.Factory, d);
                }
                else if (level is MineLevel)
                {
                    var mineLevel = (MineLevel) level;
                    switch (mineLevel.ProductionResource)
                    {
                        case ResourceId.Gold:
                            SetSpecialBuilding(SpecialBuilding.GoldMine, d);
                            break;
                        case ResourceId.Steam:
                            SetSpecialBuilding(SpecialBuilding.SteamMine, d);
                            break;
                    }
                }
                else if (level is StorageLevel)
                {
                    var store = (StorageLevel) level;
                    if (store.Capacities.Length == 1)
                        switch (store.Capacities[0].Resource)
                        {
                            case ResourceId.Gold:
                                SetSpecialBuilding(SpecialBuilding.GoldStorage, d);
                                break;
                            case ResourceId.Steam:
                                SetSpecialBuilding(SpecialBuilding.SteamStorage, d);
                                break;
                        }
                }
                else if (level is WallLevel)
                {
                    SetSpecialBuilding(SpecialBuilding.Wall, d);
                }
                else if (level is ShipLevel)
                {
                    SetSpecialBuilding(SpecialBuilding.Ship, d);
                }
                else if (level is TrapLevel)
                {
                    SetSpecialBuilding(SpecialBuilding.Trap, d);
                }
            }
        }

        /// <summary>
        /// Each description receives both normal and PvE colliders, read from keys named after the
        /// description; the PvE key has the suffix _pve.
        /// </summary>
        public void InitColliders(Dictionary<string, object> collidersData)
        {
            foreach (var desc in Descriptions)
            {
                InitCollidersForDesc(desc, collidersData, false);
                InitCollidersForDesc(desc, collidersData, true);
            }
        }

        /// <summary>
        /// Each key holds a list with one entry per level, and each entry is a list of rectangles
        /// given as centre x, centre y, width and height, converted with Utils.GetIntMul by 256
        /// into FRect values. An empty list leaves every level unchanged, and levels beyond the
        /// listed entries are not touched. When the key is absent, every level gets an empty array,
        /// and only a missing normal entry logs a warning.
        /// </summary>
        private void InitCollidersForDesc(BuildingDescription d, Dictionary<string, object> collidersData, bool pve)
        {
            object colliderDesc;
            if (collidersData.TryGetValue(pve ? d.Name + "_pve" : d.Name, out colliderDesc))
            {
                if (((IList) colliderDesc).Count <= 0) return;
                for (var i = 1; i <= d.MaxLevel; ++i)
                {
                    var levels = (List<object>) colliderDesc;
                    if (levels.Count < i)
                        break;
                    var objSizes = (IList) levels[i - 1];


                    var colliders = new FRect[objSizes.Count];
                    if (pve)
                        d.Level(i).CollidersPve = colliders;
                    else
                        d.Level(i).Colliders = colliders;
                    for (var j = 0; j < objSizes.Count; ++j)
                    {
                        var sizes = (List<object>) objSizes[j];
                        colliders[j] = FRect.FromCenterAndSize(
                            new FVector(Utils.GetIntMul(sizes[0], 256), Utils.GetIntMul(sizes[1], 256), true),
                            new FSize(Utils.GetIntMul(sizes[2], 256), Utils.GetIntMul(sizes[3], 256), true));
                    }
                }
            }
            else
            {
                if (!pve)
                    _log.Warn("Collider not defined for: " + d.Name);
                for (var i = 1; i <= d.MaxLevel; ++i)
                {
                    if (pve)
                        d.Level(i).CollidersPve = new FRect[0];
                    else
                        d.Level(i).Colliders = new FRect[0];
                }
            }
        }

        /// <summary>
        /// Tags the description with its role and stores it; a null description clears the slot.
        /// </summary>
        private void SetSpecialBuilding(SpecialBuilding type, BuildingDescription description)
        {
            if (description != null)
                description.SpecialType = type;
            this[type] = description;
        }
    }

    internal class ImmediateCostComparer : IComparer<ImmediateCost>
    {
        public int Compare(ImmediateCost x, ImmediateCost y)
        {
            return x.Time.CompareTo(y.Time);
        }
    }

    /// <summary>
    /// A building type with its levels; AvailableCounts gives the number of buildings allowed at
    /// each HQ level.
    /// </summary>
    public class BuildingDescription : DescriptionWithLevels<BuildingLevel>, ICityObjectDescription
    {
        public int[] AvailableCounts;

        public BuildingDescription(BuildingType type)
        {
            Type = type;
        }

        public BuildingType Type { get; private set; }

        /// <summary>
        /// Set by BuildingConfig.InitNames, and read by Trap and IsTurret.
        /// </summary>
        public SpecialBuilding SpecialType { get; internal set; }

        public FInt Width { get; set; }

        public FInt Height { get; set; }

        public int DescriptionId
        {
            get { return Id; }
        }

        public bool Trap
        {
            get { return SpecialType == SpecialBuilding.Trap; }
        }

        public bool IsTurret
        {
            get
            {
                return SpecialType == SpecialBuilding.TurretAir ||
                       SpecialType == SpecialBuilding.TurretCannon ||
                       SpecialType == SpecialBuilding.TurretMortar ||
                       SpecialType == SpecialBuilding.TurretSniper ||
                       SpecialType == SpecialBuilding.TurretSungun;
            }
        }

        public override BuildingLevel CreateLevel()
        {
            return Type.CreateLevel();
        }

        /// <summary>
        /// Clamps hqLevel into the table: with five entries, level 9 reads index 4 and level -1
        /// reads index 0.
        /// </summary>
        public int AvailableCount(int hqLevel)
        {
            return AvailableCounts[Math.Min(Math.Max(0, hqLevel), AvailableCounts.Length - 1)];
        }

        /// <summary>
        /// Lowest HQ level, counting from 1, at which at least one of this building is allowed.
        /// Index 0 is never checked, and Int32.MaxValue means the building is never allowed.
        /// </summary>
        public int MinHqLevel()
        {
            for (var i = 1; i != AvailableCounts.Length; ++i)
            {
                if (AvailableCounts[i] != 0)
                    return i;
            }
            return Int32.MaxValue;
        }

        /// <summary>
        /// Runs after the level list changes, letting every level from 1 to MaxLevel complete
        /// itself against this description.
        /// </summary>
        protected override void LevelsChanged()
        {
            for (var i = 1; i <= MaxLevel; ++i)
                Level(i).Complete(this);
        }
    }
}
