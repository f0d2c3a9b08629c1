/*
 * Holds a city's state: weapons, buildings, resources, workers, research and obstacles, kept as
 * items that Complete, CreateDefault, ConfigUpdated, SkipTime and CheckConstruction call in array
 * order. Map occupancy is tracked in _usedMask, one ulong per row, which SetMask and ClearMask
 * update from each object's ObjectRect. CheckMask verifies it by rebuilding it from buildings and
 * fixed-position obstacles. An object marked over occupied cells while overlap is allowed is
 * queued instead of marked, which switches CheckMask off until FixPosition moves the queue to free
 * places. Battle results are applied to resources and weapons before the AttackComplete or
 * DefenceComplete event is raised.
 */
using System;
using System.Collections.Generic;
using Common.Geometry;
using Common.Nexus;
using Common.Objects;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Model.User
{
    public class City
    {
        private readonly IUserContext _context;
        private readonly global::Common.Nexus.ILogger _log;
        /// <summary>
        /// Every fan-out method walks this array; the constructor fills it and SetItems can replace
        /// it.
        /// </summary>
        private ICityItem[] _items;

        public readonly Buildings Buildings;
        public readonly Weapons Weapons;
        public readonly Workers Workers;
        public readonly CityResources Resources;
        public readonly Research Research;
        public readonly Obstacles Obstacles;
        public readonly IList<Layout> Layouts = new List<Layout>();

        /// <summary>
        /// One word per map row, sized from the config's city height; ObjectRect's Mask is applied
        /// to rows Y1 up to but not including Y2.
        /// </summary>
        private readonly ulong[] _usedMask;
        /// <summary>
        /// Objects queued by SetMask for relocation; null or empty means nothing is pending, and
        /// only then does CheckMask run.
        /// </summary>
        private List<ICityObject> _fixPosition;

        public event Action<BattleSummary, BattleDamage, bool> AttackComplete;
        public event Action<BattleSummary> DefenceComplete; 

        public Config.Config Config { get { return _context.Config; } }

        public DateTime Now { get { return _context.Now; } }

        public IModifiedBlocks Modified { get { return _context.Modified; } }

        public int ActiveLayout { get; internal set; }

        /// <summary>
        /// Weapons is created first and Obstacles last, and that order is the order every item call
        /// runs in.
        /// </summary>
        public City(global::Common.Nexus.LogMaker.Factory logFactory, IUserContext context)
        {
            _log = logFactory.GetClassLogger(typeof(City));
            _context = context;
            var config = context.Config;
            _usedMask = new ulong[config.Building.CitySize.HeightInt];
            var list = new List<ICityItem>();
            list.Add(Weapons = new Weapons(logFactory, this));
            list.Add(Buildings = new Buildings(this));
            list.Add(Resources = new CityResources(this));
            list.Add(Workers = new Workers(this));
            list.Add(Research = new Research(this));
            list.Add(Obstacles = new Obstacles(logFactory, this));
            _items = list.ToArray();
        }

        /// <summary>
        /// League bonus and stolen resources are always credited. Lost units, both own ones with
        /// positive counts and clan units, are removed only when changeUnits is set. The event
        /// fires last, so handlers see the updated city.
        /// </summary>
        public void AttackDone(BattleSummary summary, BattleDamage damage, bool pve, bool changeUnits)
        {
            Resources.Add(summary.LeagueBonus, ResourceChangeReason.LeagueBonus);
            Resources.Add(summary.Resources, ResourceChangeReason.Stolen);
            if (changeUnits)
            {
                for (var i = 0; i < summary.UsedUnits.Length; i++)
                {
                    var weapon = summary.UsedUnits[i];
                    if (weapon.Count > 0)
                    {
                        Weapons.Change(weapon.Type, weapon.DescriptionId, -weapon.Count);
                    }
                }
                RemoveClanUnits(summary.ClanUnits);
            }

            if (AttackComplete != null)
            {
                AttackComplete(summary, damage, pve);
            }
        }

        /// <summary>
        /// Robbed resources are subtracted by adding the negated summary.Resources. The defending
        /// clan units are removed every time; an empty or null array changes nothing.
        /// </summary>
        public void DefenceDone(BattleSummary summary, Weapon[] usedDefenceUnits)
        {
            Resources.Add(-summary.Resources, ResourceChangeReason.Robbed);
            RemoveClanUnits(usedDefenceUnits);
            if (DefenceComplete!=null)
            {
                DefenceComplete(summary);
            }
        }

        public void Complete()
        {
            for (var i = 0; i < _items.Length; i++)
            {
                _items[i].Complete();
            }
        }

        /// <summary>
        /// The mask is zeroed, then every item runs CreateDefault1 before any runs CreateDefault2,
        /// so the second stage can rely on each item's first stage.
        /// </summary>
        public void CreateDefault()
        {
            _log.Debug("CreateDefault()");
            _usedMask.Fill(0ul);
            foreach (var item in _items)
            {
                item.CreateDefault1();
            }
            foreach (var item in _items)
            {
                item.CreateDefault2();
            }
        }

        public void SetModified(UserBlock block)
        {
            _context.Modified.Set((int)block);
        }

        public void ConfigUpdated(ConfigItemId itemId)
        {
            foreach (var item in _items)
            {
                item.ConfigUpdated(itemId);
            }
        }

        internal void SetItems(ICityItem[] items)
        {
            _items = items;
        }

        /// <summary>
        /// Share of capacity in use; e.g. 500 gold of 2000 gives 0.25. It is 0 when capacity is 0,
        /// and near 0 for resources other than gold and steam, whose capacity is Int32.MaxValue.
        /// </summary>
        public float ResourceCapacityFilled(ResourceId res)
        {
            var value = Resources.Value[res];
            var capacity = Buildings.ResourceCapacity(res);
            return capacity > 0 ? (float) value/capacity : 0;
        }

        /// <summary>
        /// Each item's reply is ORed in, so a flag raised by any item stays in the result.
        /// </summary>
        internal ChangeCityReply CheckConstruction(BuildingDescription description, int level)
        {
            var result = ChangeCityReply.Success;
            foreach (var item in _items)
            {
                result |= item.CheckConstruction(description, level);
            }
            return result;
        }

        /// <summary>
        /// The rect is centred on position. A rotation outside R0 to R270 adds InvalidRotation to
        /// the location reply rather than replacing it.
        /// </summary>
        public ChangeCityReply CheckLocation(FSize size, FVector position, Rotation rotation, IEnumerable<ICityObject> ignored = null, bool withBorder = true)
        {
            var rect = FRect.FromCenterAndSize(position, size);
            var result = CheckLocation(rect, ignored, withBorder);
            if (rotation < Rotation.R0 || rotation > Rotation.R270)
            {
                result |= ChangeCityReply.InvalidRotation;
            }
            return result;
        }

        public ChangeCityReply CheckLocation(ICityObjectDescription description, FVector position, Rotation rotation, IEnumerable<ICityObject> ignored = null, bool withBorder = true)
        {
            return CheckLocation(description.Size(rotation), position, rotation, ignored, withBorder);
        }

        /// <summary>
        /// Takes an explicit border width and, unlike the bool overload, adds no rotation check.
        /// </summary>
        public ChangeCityReply CheckLocation(ICityObjectDescription description, FVector position, Rotation rotation, IEnumerable<ICityObject> ignored, int border)
        {
            return CityUtils.CheckLocation(Config.Building, _usedMask, FRect.FromCenterAndSize(position, description.Size(rotation)), ignored, border);
        }

        public ChangeCityReply CheckLocation(FRect rect, IEnumerable<ICityObject> ignored = null, bool withBorder = true)
        {
            return CityUtils.CheckLocation(Config.Building, _usedMask, rect, ignored, withBorder);
        }

        public ChangeCityReply CheckLocation(FRect rect, IEnumerable<ICityObject> ignored, int border)
        {
            return CityUtils.CheckLocation(Config.Building, _usedMask, rect, ignored, border);
        }

        public void SkipTime(TimeSpan duration)
        {
            foreach (var item in _items)
            {
                item.SkipTime(duration);
            }
        }

        public void Enter(DateTime now, DateTime[] downtimes)
        {
            Weapons.Enter();
            Obstacles.Enter(now);
            Buildings.Enter(downtimes);
        }

        /// <summary>
        /// Positions are written as the RawValue of X and Y and rotations by enum name; obstacles
        /// carry no level.
        /// </summary>
        public Dictionary<string,object> ToJson()
        {
            var result = new Dictionary<string, object>();
            var buildings = new List<object>();
            foreach (var building in Buildings)
            {
                var bld = new Dictionary<string, object>();
                bld["id"] = building.DescriptionId;
                bld["x"] = building.Position.X.RawValue;
                bld["y"] = building.Position.Y.RawValue;
                bld["rotation"] = building.Rotation.ToString();
                bld["level"] = building.Level;
                buildings.Add(bld);
            }
            result["buildings"] = buildings;
            var obstacles = new List<object>();
            foreach (var obstacle in Obstacles)
            {
                var bld = new Dictionary<string, object>();
                bld["id"] = obstacle.DescriptionId;
                bld["x"] = obstacle.Position.X.RawValue;
                bld["y"] = obstacle.Position.Y.RawValue;
                bld["rotation"] = obstacle.Rotation.ToString();
                obstacles.Add(bld);
            }
            result["obstacles"] = obstacles;
            return result;
        }

        /// <summary>
        /// Rebuilds the city from a defender snapshot. Buildings, obstacles and the mask are
        /// cleared first. Each entry is then recreated from its description id with the saved
        /// position, rotation and, for buildings, level, and Modified is reset at the end.
        /// </summary>
        public void FromDefender(Defender defender)
        {
            var buildings = Buildings;
            ((ICollection<Building>)buildings).Clear();
            var obstacles = Obstacles;
            ((ICollection<Obstacle>)obstacles).Clear();
            _usedMask.Fill(0ul);

            foreach (var bld in defender.Buildings)
            {
                var desc = Config.Building[bld.DescriptionId];
                var building = BuildingFactoryUtils.CreateBuilding(desc);
                building.Position = bld.Position;
                building.Rotation = bld.Rotation;
                building.Level = bld.Level;
                Buildings.Add(building, true, false);
            }
            foreach (var bld in defender.Obstacles)
            {
                var desc = Config.Obstacle[bld.DescriptionId];
                var obstacle = new Obstacle(desc) {Position = bld.Position, Rotation = bld.Rotation};
                Obstacles.DoAdd(obstacle, true);
            }
            _context.Modified.Reset(true);
        }

        /// <summary>
        /// Marks obj's rows in the mask. On the first row already occupied, with canOverlap, obj is
        /// queued for FixPosition and the rows set so far are cleared again, leaving the mask as it
        /// was. Without canOverlap, the first intersecting building, or failing that an obstacle
        /// other than obj, is looked up for the message and an exception is thrown.
        /// </summary>
        public void SetMask(ICityObject obj, bool canOverlap, bool noCheck = false)
        {
            var rect = obj.ObjectRect();
            for (int y = rect.Y1; y < rect.Y2; y++)
            {
                if ((_usedMask[y] & rect.Mask) != 0)
                {
                    if (canOverlap)
                    {
                        AddFixPosition(obj);
                        // XOR undoes the earlier ORs exactly, because those rows passed the zero
                        // test and so had none of these bits set.
                        while (--y >= rect.Y1)
                        {
                            _usedMask[y] ^= rect.Mask;
                        }
                        return;
                    }
                    var frect = obj.Rect();
                    ICityObject overlap = null;
                    foreach (var building in Buildings)
                    {
                        if (building.Rect().Intersects(frect))
                        {
                            overlap = building;
                            break;
                        }
                    }
                    if (overlap == null)
                    {
                        foreach (var obstacle in Obstacles)
                        {
                            if (obstacle != obj)
                            {
                                if (obstacle.Rect().Intersects(frect))
                                {
                                    overlap = obstacle;
                                    break;
                                }
                            }
                        }
                    }
                    throw new Exception(string.Format("{0} overlaps with {1}",obj, overlap));
                }
                _usedMask[y] |= rect.Mask;
            }

            // RefreshMask passes noCheck so the mask is verified once after all buildings instead
            // of after each.
            if (!noCheck)
            {
                CheckMask();
            }
        }

        /// <summary>
        /// Only fixed-position obstacles go into the mask; one whose bits collide with bits already
        /// in mask throws.
        /// </summary>
        public void FillObstaclesMask(ulong[] mask)
        {
            foreach (var obstacle in Obstacles)
            {
                if (obstacle.Description.FixedPosition)
                {
                    if (!CityObjectUtils.AddToMask(obstacle.ObjectRect(), mask))
                    {
                        throw new Exception(string.Format("Overlap during check mask: {0}", obstacle));
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the expected mask from scratch and compares it row by row, throwing at the
        /// first row that differs. It is skipped while objects wait in _fixPosition, since those
        /// are absent from _usedMask.
        /// </summary>
        internal void CheckMask()
        {
            if (_fixPosition != null && _fixPosition.Count > 0)
            {
                return;
            }
            
            var checkMask= new ulong[_usedMask.Length];
            foreach (var building in Buildings)
            {
                if (!CityObjectUtils.AddToMask(building.ObjectRect(), checkMask))
                {
                    throw new Exception(string.Format("Overlap during check mask: {0}", building));
                }
            }

            FillObstaclesMask(checkMask);

            for (int i = 0; i != checkMask.Length; i++)
            {
                if (checkMask[i] != _usedMask[i])
                {
                    throw new Exception(string.Format("Bad mask: {0} vs {1}, at {2}", checkMask[i], _usedMask[i], i));
                }
            }
        }

        public void AddFixPosition(ICityObject obj)
        {
            if (_fixPosition == null)
            {
                _fixPosition = new List<ICityObject>();
            }
            _fixPosition.Add(obj);
        }

        /// <summary>
        /// Zeroes the mask and re-marks fixed obstacles, then all buildings with overlap
        /// disallowed, so any overlap throws. The single CheckMask at the end then runs unless
        /// objects are queued.
        /// </summary>
        public void RefreshMask()
        {
            _usedMask.Fill(0ul);
            FillObstaclesMask(_usedMask);
            foreach (var building in Buildings)
            {
                SetMask(building, false, true);
            }
            CheckMask();
        }

        /// <summary>
        /// XOR clears only bits that are set, so rect must be one that is currently marked;
        /// clearing it twice would set the bits again.
        /// </summary>
        public void ClearMask(ObjectRect rect, bool noCheck = false)
        {
            for (int y = rect.Y1; y < rect.Y2; y++)
            {
                _usedMask[y] ^= rect.Mask;
            }

            if (!noCheck)
            {
                CheckMask();
            }
        }

        /// <summary>
        /// Moves each queued building or obstacle to the nearest free place found from its current
        /// position and marks it in the mask. While the loop runs, _fixPosition still holds the
        /// whole queue, so the CheckMask inside each SetMask returns at once. A queued object of
        /// another type is marked at its current position.
        /// </summary>
        public void FixPosition()
        {
            if (_fixPosition != null)
            {
                _log.Info("FixPosition(), {0}", Output.Enumerable(_fixPosition));
                var unplaced = new List<ICityObject>();
                for (int i = 0; i != _fixPosition.Count; i++)
                {
                    var building = _fixPosition[i] as Building;
                    if (building != null)
                    {
                        // The object is not in the mask, so its own current cells are not taken.
                        // FindNearFreePlace returns null only after its whole-city fallback also
                        // finds nothing.
                        var place = this.FindNearFreePlace(building.Description, building.Rotation, building.Position, nearest: true);
                        if (place != null)
                        {
                            building.Position = place.Value;
                            SetModified(UserBlock.Header);
                        }
                        else
                        {
                            _log.Warn("Cannot find free place for: {0}", building); 
                            // It stays queued and unmarked, so CheckMask keeps skipping, and the
                            // later queued objects are still placed.
                            unplaced.Add(building);
                            continue;
                        }
                    }
                    else
                    {
                        var obstacle = _fixPosition[i] as Obstacle;
                        if (obstacle != null)
                        {
                            var place = this.FindNearFreePlace(obstacle.Description, obstacle.Rotation, obstacle.Position, nearest: true);
                            if (place != null)
                            {
                                obstacle.Position = place.Value;
                                SetModified(UserBlock.Obstacles);
                            }
                            else
                            {
                                _log.Warn("Cannot find free place for: {0}", obstacle);
                                unplaced.Add(obstacle);
                                continue;
                            }
                        }
                    }
                    // Marking right after placing makes the spot taken for the next queued
                    // object's search.
                    SetMask(_fixPosition[i], false);
                }
                // Only objects that found no place stay queued; null empties the queue.
                _fixPosition = unplaced.Count > 0 ? unplaced : null;
            }
        }

        /// <summary>
        /// Null or empty arrays are ignored; each entry with a positive count is removed by its
        /// type, description id and level.
        /// </summary>
        private void RemoveClanUnits(Weapon[] units)
        {
            if (units != null && units.Length > 0)
            {
                foreach (var unit in units)
                {
                    if (unit.Count > 0)
                    {
                        Weapons.ChangeClanUnit(unit.Type, unit.DescriptionId, unit.Level, -unit.Count);
                    }
                }
            }
        }
    }
}
