/*
 * Extension helpers that answer questions about a city's building list and find free spots on its
 * map. The query methods walk Buildings in list order and filter by constructed state,
 * description, level or type, and several of them return the first match and stop there. The
 * placement methods test spots with City.CheckLocation. FindNearFreePlace searches a small spiral
 * around a point and, when that finds nothing, falls back to FindRandomFreePlace, which scans the
 * whole city grid around the HQ or the map centre. A per-thread list holds the candidate points of
 * that scan, so it is reused rather than reallocated.
 */
using System;
using System.Collections.Generic;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Model.User
{
    public static class BuildingsUtils
    {
        /// <summary>
        /// Marked ThreadStatic, so each thread gets its own list. It starts null on every thread
        /// and is created on first use in FindRandomFreePlace, which clears it at the start of each
        /// call.
        /// </summary>
        [ThreadStatic]
        private static List<FVector> _bestPoints;
        /// <summary>
        /// Four (x, y) pairs read two at a time: (0, 1), (0, -1), (1, 0), (-1, 0). These are the
        /// one-step neighbours FindNearFreePlace tries when placeClose is set.
        /// </summary>
        private static readonly int[] Offset4 = { 0, 1, 0, -1, 1, 0, -1, 0 };

        /// <summary>
        /// Lazily yields (building index, capacity) for each constructed storage building whose
        /// capacity for resource is above zero; buildings that store none of it are left out rather
        /// than reported with 0.
        /// </summary>
        public static IEnumerable<KeyValuePair<int, int>> Depositories(this Buildings buildings, ResourceId resource)
        {
            foreach (var building in buildings)
            {
                if (building.Constructed)
                {
                    var depo = building as StorageBuilding;
                    if (depo != null)
                    {
                        var capacity = depo.StorageLevelDescription.ResourceCapacity(resource);
                        if (capacity > 0)
                        {
                            yield return new KeyValuePair<int, int>(building.Index, capacity);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lazily yields every constructed building that is a TValue, in list order; the as-cast
        /// filters out the other types.
        /// </summary>
        public static IEnumerable<TValue> ConstructedBuildings<TValue>(this Buildings buildings)
            where TValue : class
        {
            foreach (var building in buildings)
            {
                if (building.Constructed)
                {
                    var notnull = building as TValue;
                    if (notnull != null)
                    {
                        yield return notnull;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first building in list order that is constructed, has Level at least
        /// minlevel and is a TValue, or null when none is.
        /// </summary>
        public static TValue ConstructedBuilding<TValue>(this Buildings buildings, int minlevel)
            where TValue : class
        {
            for (var i = 0; i < buildings.Count; i++)
            {
                var building = buildings[i];
                if (building.Constructed && building.Level >= minlevel)
                {
                    var notnull = building as TValue;
                    if (notnull != null)
                    {
                        return notnull;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// True as soon as one constructed building with this description id reaches minlevel;
        /// CountBuilding below applies the same test but counts every match.
        /// </summary>
        public static bool HasBuilding(this Buildings buildings, int descId, int minlevel)
        {
            for (var i = 0; i < buildings.Count; i++)
            {
                var building = buildings[i];
                if (building.Constructed && building.DescriptionId == descId && building.Level >= minlevel)
                {
                    return true;
                }
            }
            return false;
        }

        public static int CountBuilding(this Buildings buildings, int descId, int minlevel)
        {
            var result = 0;
            for (var i = 0; i < buildings.Count; i++)
            {
                var building = buildings[i];
                if (building.Constructed && building.DescriptionId == descId && building.Level >= minlevel)
                {
                    result++;
                }
            }
            return result;
        }

        /// <summary>
        /// Counts buildings whose description id appears in descriptions and whose level is at
        /// least minlevel. Unlike CountBuilding it does not test Constructed, so buildings still
        /// being built are counted when their level qualifies.
        /// </summary>
        public static int CountBuildings(this Buildings buildings, int[] descriptions, int minlevel)
        {
            var result = 0;
            for (var i = 0; i < buildings.Count; i++)
            {
                var building = buildings[i];
                if (building.Level >= minlevel && Array.IndexOf(descriptions, building.DescriptionId) >= 0)
                {
                    result++;
                }
            }
            return result;
        }

        /// <summary>
        /// Finds the headquarters by the description id the config assigns to SpecialBuilding.Hq
        /// and returns the first building with that id, constructed or not, or null.
        /// </summary>
        public static Building Hq(this Buildings buildings)
        {
            var hqDescId = buildings.Config.Building[SpecialBuilding.Hq].Id;
            for (int i = 0; i != buildings.Count; i++)
            {
                var building = buildings[i];
                if (building.DescriptionId == hqDescId)
                {
                    return building;
                }
            }
            return null;
        }

        /// <summary>
        /// Reports 0 when the city has no HQ building.
        /// </summary>
        public static int HqLevel(this Buildings buildings)
        {
            var hq = buildings.Hq();
            return hq != null ? hq.Level : 0;
        }

        /// <summary>
        /// Counts buildings whose Description equals the given one, with no Constructed or level
        /// test.
        /// </summary>
        public static int CountType(this Buildings buildings, BuildingDescription description)
        {
            int result = 0;
            for (int i = 0; i < buildings.Count; i++)
            {
                if (buildings[i].Description == description)
                {
                    result++;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns bld's ordinal among the buildings sharing its Description, in enumeration order,
        /// or -1 if bld is not in the list. Example: with descriptions A, B, A, A, the building in
        /// fourth place gets 2. GetAtTypeIndex is the inverse lookup.
        /// </summary>
        public static int IndexType(this Buildings buildings, Building bld)
        {
            var i = 0;
            foreach (var building in buildings)
            {
                if (building.Description == bld.Description)
                {
                    if (bld == building)
                    {
                        return i;
                    }
                    i++;
                }
            }
            return -1;
        }


        /// <summary>
        /// Counts only the buildings with desc and returns the one whose ordinal equals index, or
        /// null when fewer match; a negative index never matches.
        /// </summary>
        public static Building GetAtTypeIndex(this Buildings buildings, BuildingDescription desc, int index)
        {
            var i = 0;
            foreach (var building in buildings)
            {
                if (building.Description == desc)
                {
                    if (index == i)
                    {
                        return building;
                    }
                    i++;
                }
            }
            return null;
        }

        /// <summary>
        /// Picks a unit producer. The first one in list order that is not under construction wins
        /// at once. Failing that, the one with the least BuildTimeLeft is chosen, and the strict
        /// &lt; keeps the earlier of equal times. Returns null when no producer makes units.
        /// </summary>
        public static ProducerBuilding FindBarracks(this Buildings buildings)
        {
            TimeSpan minTime = TimeSpan.MaxValue;
            ProducerBuilding bld = null;
            foreach (var building in buildings)
            {
                var producer = building as ProducerBuilding;
                if (producer != null && producer.ProduceType == WeaponType.Unit)
                {
                    if (!producer.UnderConstruction)
                    {
                        bld = producer;
                        break;
                    }
                    var t = producer.BuildTimeLeft();
                    if (t < minTime)
                    {
                        minTime = t;
                        bld = producer;
                    }
                }
            }
            return bld;
        }

        /// <summary>
        /// Only gold and steam are limited: their capacity is the sum over constructed storage
        /// buildings, and every other resource reports Int32.MaxValue.
        /// </summary>
        public static int ResourceCapacity(this Buildings buildings, ResourceId resource)
        {
            if (resource == ResourceId.Gold || resource == ResourceId.Steam)
            {
                var result = 0;
                for (var i = 0; i < buildings.Count; i++)
                {
                    var building = buildings[i];
                    if (building.Constructed)
                    {
                        var storage = building as StorageBuilding;
                        if (storage != null)
                        {
                            result += storage.StorageLevelDescription.ResourceCapacity(resource);
                        }
                    }
                }
                return result;
            }
            return Int32.MaxValue;
        }

        /// <summary>
        /// Free room is capacity minus the current amount; e.g. a gold capacity of 3000 holding
        /// 2200 leaves 800.
        /// </summary>
        public static int ResourceCapacityAvailable(this Buildings buildings, ResourceId resource)
        {
            return buildings.ResourceCapacity(resource) - buildings.Resources.Value[resource];
        }

        /// <summary>
        /// With placeClose set, tries the four one-step neighbours first. It then checks up to 400
        /// points from a spiral around pos. With nearest, the first free spiral point is returned;
        /// otherwise one of the closest free points is picked at random.
        /// </summary>
        public static FVector? FindNearFreePlace(this City city, ICityObjectDescription description, Rotation rotation, FVector pos, bool placeClose = false, bool nearest = false)
        {
            var size = description.Size(rotation);
            if (placeClose)
            {
                for (var i = 0; i < Offset4.Length; i += 2)
                {
                    var newPos = pos + new FVector(Offset4[i], Offset4[i + 1]);
                    if (city.CheckLocation(size, newPos, rotation) == ChangeCityReply.Success)
                    {
                        return newPos;
                    }
                }
            }
            // Caps the loop at 400 checked points, the 20 by 20 passed to IterateSpiral, whatever
            // the spiral yields.
            var limit = 400;
            var list = new List<FVector>();
            foreach (var v in Vector.IterateSpiral(10, 10, 20, 20))
            {
                // Subtracting 10 from each coordinate maps spiral point (10, 10) onto pos and the
                // other points onto offsets around it.
                var newpos = pos + new FVector(v.X - 10, v.Y - 10);
                if (city.CheckLocation(size, newpos, rotation) == ChangeCityReply.Success)
                {
                    if (nearest)
                    {
                        return newpos;
                    }
                    list.Add(newpos);
                }
                if (--limit <= 0)
                {
                    break;
                }
            }
            // No free point in the searched area, so it falls back to a scan of the whole city,
            // which may also return null.
            if (list.Count == 0)
            {
                return city.FindRandomFreePlace(size, rotation);
            }
            // Shuffling before the sort means points at equal distance do not always come out in
            // spiral order. The random pick then takes one of the six closest; e.g. with 15 free
            // points, one of the 6 nearest to pos is returned.
            list.Shuffle();
            list.Sort((p1, p2) => p1.SDistanceTo256(pos) - p2.SDistanceTo256(pos));
            var num = Math.Min(6, list.Count);
            return list[global::Common.Nexus.Random.Next(num)];
        }

        public static FVector? FindRandomFreePlace(this City city, FSize fullSize, Rotation rotation, bool useDistance = true)
        {
            return city.FindRandomFreePlace(fullSize, rotation, new FInt(), useDistance);
        }

        /// <summary>
        /// Scans every whole-unit position where an object of fullSize fits inside the city and
        /// keeps the free ones. With useDistance, a point is kept only if its SDistanceTo from the
        /// centre (the HQ position, else the map middle) lies between min squared and the running
        /// best plus 4. The result is then a random pick among the free points nearest the centre;
        /// without useDistance, any free point may be chosen. Returns null when no point qualifies.
        /// </summary>
        public static FVector? FindRandomFreePlace(this City city, FSize fullSize, Rotation rotation, FInt min, bool useDistance = true)
        {
            var buildings = city.Buildings;
            Building hq = buildings.Hq();
            var citySize = buildings.Config.Building.CitySize;
            FVector center = (hq != null) ? hq.Position : FVector.FromSize(citySize / 2);
            var hsize = fullSize / 2;
            // Starting bound: a free point farther than 20000 by SDistanceTo is never kept.
            var minDist = (FInt)20000;
            var step = (FInt)1;
            var minStep = (FInt)4;
            _bestPoints = _bestPoints ?? new List<FVector>();
            _bestPoints.Clear();
            // min is squared before being compared with SDistanceTo values.
            min *= min;
            var a = hsize.Width;
            while (a < citySize.Width - hsize.Width)
            {
                var b = hsize.Height;
                while (b < citySize.Height - hsize.Height)
                {
                    var p = city.CheckLocation(fullSize, new FVector(a, b), rotation) == ChangeCityReply.Success;
                    if (p)
                    {
                        if (useDistance)
                        {
                            var dist = center.SDistanceTo(new FVector(a, b));
                            // Keeps a band 4 wide above the nearest distance seen. Example: a
                            // point at 100 sets minDist to 104 and is kept. One at 102 is kept
                            // without changing minDist. One at 90 lowers minDist to 94 and drops
                            // the 100 and 102 points, and a later one at 105 is rejected.
                            if (dist <= minDist && dist >= min)
                            {
                                dist += minStep;
                                if (dist < minDist)
                                {
                                    minDist = dist;
                                    _bestPoints.RemoveWhere(c => center.SDistanceTo(c) > dist);
                                }
                                _bestPoints.Add(new FVector(a, b));
                            }
                        }
                        else
                        {
                            _bestPoints.Add(new FVector(a, b));
                        }
                    }
                    b += step;
                }
                a += step;
            }
            if (_bestPoints.Count == 0)
            {
                return null;
            }
            return _bestPoints[global::Common.Nexus.Random.Next(_bestPoints.Count)];
        }

        public static FVector? FindRandomFreePlace(this City city, ICityObjectDescription description, Rotation rotation, bool useDistance = true)
        {
            return city.FindRandomFreePlace(description.Size(rotation), rotation, useDistance);
        }

        /// <summary>
        /// Averages the positions of buildings above level 0, excluding walls, traps and turrets,
        /// weighted by whole width. Example: a width-3 building at (10, 0) and a width-1 one at (2,
        /// 0) give (32, 0) / 4 = (8, 0). With no qualifying buildings the FVector default is
        /// returned.
        /// </summary>
        public static FVector MassCenter(this Buildings buildings)
        {
            FVector dst = new FVector();
            int num = 0;
            foreach (var building in buildings)
            {
                if (building.Description.SpecialType != SpecialBuilding.Wall && !building.Description.Trap && !building.Description.IsTurret && building.Level > 0)
                {
                    int weight = building.Description.Width.ToInt();
                    dst += building.Position * weight;
                    num += weight;
                }
            }
            return num > 1 ? dst / num : dst;
        }
    }
}
