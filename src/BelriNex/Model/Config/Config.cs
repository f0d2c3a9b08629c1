/*
 * Groups the twelve config items into one struct, with field, indexer, enumerator and factory
 * access all keyed by ConfigItemId. Create builds each item through the static factory and stores
 * it through the indexer setter. Hashes and Signs are arrays indexed by the numeric id, while
 * DataHash folds every item hash together with XOR. The struct also resolves weapon descriptions
 * and weights from the Unit and Spell configs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Common.Nexus;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config
{
    /// <summary>
    /// Being a struct, a copy duplicates the item references, so assigning an item through a copy
    /// leaves the original unchanged.
    /// </summary>
    public struct Config : IEnumerable<ConfigItem>
    {
        public BuildingConfig Building;
        public UnitConfig Unit;
        public ShopConfig Shop;
        public MiscConfig Misc;
        public RaidConfig Raid;
        public ResearchConfig Research;
        public SpellConfig Spell;
        public ObstacleConfig Obstacle;
        public PveConfig Pve;
        public AchievementConfig Achievement;
        public QuestConfig Quest;
        public CampaignConfig Campaign;

        /// <summary>
        /// Chaining to this() zeroes every field first, which a struct constructor needs before it
        /// may call an instance method such as Create.
        /// </summary>
        public Config(LogMaker.Factory logFactory, IIoProvider ioProvider)
            : this()
        {
            Create(logFactory, ioProvider);
        }

        /// <summary>
        /// Every ConfigItemId value; Hashes and Signs index arrays of this length by (int)id, so
        /// the ids must run 0..Count-1 without gaps.
        /// </summary>
        public static ConfigItemId[] All = EnumUtils.Values<ConfigItemId>().ToArray();

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Checks only Building, because Create fills every item in one pass.
        /// </summary>
        public bool Inited
        {
            get { return Building != null; }
        }

        public int Count
        {
            get { return All.Length; }
        }

        /// <summary>
        /// XOR makes the result independent of item order; before the items are created, the null
        /// entries throw NullReferenceException.
        /// </summary>
        public uint DataHash
        {
            get
            {
                var result = 0U;
                foreach (var item in this)
                    result ^= item.DataHash;
                return result;
            }
        }

        public uint[] Hashes
        {
            get
            {
                var result = new uint[Count];
                foreach (var id in All)
                    result[(int) id] = this[id].DataHash;
                return result;
            }
        }

        public uint[] Signs
        {
            get
            {
                var result = new uint[Count];
                foreach (var id in All)
                    result[(int) id] = this[id].Sign;
                return result;
            }
        }

        /// <summary>
        /// Replaces every item with a newly constructed one, dropping any data loaded into the
        /// previous items.
        /// </summary>
        public void Create(LogMaker.Factory logFactory, IIoProvider ioProvider)
        {
            foreach (var id in All)
                this[id] = Create(id, logFactory, ioProvider);
        }

        /// <summary>
        /// The getter returns null for an id not listed; the setter ignores such ids and throws
        /// InvalidCastException when the value's type does not match the slot.
        /// </summary>
        public ConfigItem this[ConfigItemId id]
        {
            get
            {
                switch (id)
                {
                    case ConfigItemId.Building:
                        return Building;
                    case ConfigItemId.Unit:
                        return Unit;
                    case ConfigItemId.Shop:
                        return Shop;
                    case ConfigItemId.Misc:
                        return Misc;
                    case ConfigItemId.Raid:
                        return Raid;
                    case ConfigItemId.Research:
                        return Research;
                    case ConfigItemId.Spell:
                        return Spell;
                    case ConfigItemId.Obstacle:
                        return Obstacle;
                    case ConfigItemId.Pve:
                        return Pve;
                    case ConfigItemId.Achievement:
                        return Achievement;
                    case ConfigItemId.Quest:
                        return Quest;
                    case ConfigItemId.Campaign:
                        return Campaign;
                }
                return null;
            }

            set
            {
                switch (id)
                {
                    case ConfigItemId.Building:
                        Building = (BuildingConfig) value;
                        break;
                    case ConfigItemId.Unit:
                        Unit = (UnitConfig) value;
                        break;
                    case ConfigItemId.Shop:
                        Shop = (ShopConfig) value;
                        break;
                    case ConfigItemId.Misc:
                        Misc = (MiscConfig) value;
                        break;
                    case ConfigItemId.Raid:
                        Raid = (RaidConfig) value;
                        break;
                    case ConfigItemId.Research:
                        Research = (ResearchConfig) value;
                        break;
                    case ConfigItemId.Spell:
                        Spell = (SpellConfig) value;
                        break;
                    case ConfigItemId.Obstacle:
                        Obstacle = (ObstacleConfig) value;
                        break;
                    case ConfigItemId.Pve:
                        Pve = (PveConfig) value;
                        break;
                    case ConfigItemId.Achievement:
                        Achievement = (AchievementConfig) value;
                        break;
                    case ConfigItemId.Quest:
                        Quest = (QuestConfig) value;
                        break;
                    case ConfigItemId.Campaign:
                        Campaign = (CampaignConfig) value;
                        break;
                }
            }
        }

        /// <summary>
        /// Unlike the indexer, an unknown id here throws InvalidEnumArgumentException.
        /// </summary>
        public static ConfigItem Create(ConfigItemId id, LogMaker.Factory logFactory, IIoProvider ioProvider)
        {
            switch (id)
            {
                case ConfigItemId.Building:
                    return new BuildingConfig(logFactory, ioProvider);
                case ConfigItemId.Unit:
                    return new UnitConfig(logFactory, ioProvider);
                case ConfigItemId.Shop:
                    return new ShopConfig(logFactory, ioProvider);
                case ConfigItemId.Misc:
                    return new MiscConfig(logFactory, ioProvider);
                case ConfigItemId.Raid:
                    return new RaidConfig(logFactory, ioProvider);
                case ConfigItemId.Research:
                    return new ResearchConfig(logFactory, ioProvider);
                case ConfigItemId.Spell:
                    return new SpellConfig(logFactory, ioProvider);
                case ConfigItemId.Obstacle:
                    return new ObstacleConfig(logFactory, ioProvider);
                case ConfigItemId.Pve:
                    return new PveConfig(logFactory, ioProvider);
                case ConfigItemId.Achievement:
                    return new AchievementConfig(logFactory, ioProvider);
                case ConfigItemId.Quest:
                    return new QuestConfig(logFactory, ioProvider);
                case ConfigItemId.Campaign:
                    return new CampaignConfig(logFactory, ioProvider);
            }
            throw new InvalidEnumArgumentException(string.Format("Unknown config id: {0}", id));
        }

        /// <summary>
        /// Yields items in a fixed order, including null for items not yet created.
        /// </summary>
        public IEnumerator<ConfigItem> GetEnumerator()
        {
            yield return Building;
            yield return Unit;
            yield return Shop;
            yield return Misc;
            yield return Raid;
            yield return Research;
            yield return Spell;
            yield return Obstacle;
            yield return Pve;
            yield return Achievement;
            yield return Quest;
            yield return Campaign;
        }

        /// <summary>
        /// Only units and spells have descriptions here; any other weapon type throws
        /// NotSupportedException.
        /// </summary>
        public IWeaponDescription GetWeaponDescription(WeaponType type, int id)
        {
            if (type == WeaponType.Unit)
                return Unit[id];
            if (type == WeaponType.Spell)
                return Spell[id];
            throw new NotSupportedException("unknown weapontype " + type);
        }

        /// <summary>
        /// Units weigh their description's Weight, and every other weapon type weighs 1.
        /// </summary>
        public int WeaponWeight(WeaponType type, int id)
        {
            if (type == WeaponType.Unit)
                return Unit[id].Weight;
            return 1;
        }

        /// <summary>
        /// Sums weight times count; for example, 3 units of weight 2 plus 5 spells give 3*2 + 5*1 =
        /// 11.
        /// </summary>
        public int WeaponWeight(IEnumerable<Weapon> input)
        {
            var power = 0;
            foreach (var weapon in input)
                power += WeaponWeight(weapon.Type, weapon.DescriptionId) * weapon.Count;
            return power;
        }
    }
}
