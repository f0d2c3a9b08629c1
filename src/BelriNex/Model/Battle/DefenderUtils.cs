/*
 * Converts a player's city into the Defender snapshot that a battle is fought against.
 * MakeBuildings copies each building into a parallel array, flags disarmed traps and buildings
 * being worked on, then assigns lootable amounts to storages and mines. Obstacles are copied one
 * for one. Storage loot is scaled by the attacker-defender HQ level gap and capped by the
 * defender's HQ level, both through the raid config. Helpers also find the HQ and a width-weighted
 * centre of the base.
 */
namespace BelriNex.Model.Battle
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using global::Common.Geometry;
    using global::Common.Nexus;
    using Config;
    using Types;
    using User;

    public static class DefenderUtils
    {
        /// <summary>
        /// The level gap passed on is the attacker's HQ level minus the defender's.
        /// </summary>
        public static Defender Make(ObjectId id, int attackerHqLevel, int hqLevel, int league, int rating, City city, Weapon[] clanUnits)
        {
            var result = new Defender
            {
                Id = id,
                HqLevel = hqLevel,
                League = league,
                Rating = rating,
                Buildings = MakeBuildings(city, attackerHqLevel - hqLevel),
                ClanUnits = clanUnits,
            };
            var obstacleCount = city.Obstacles.Count;
            result.Obstacles = new DefenderObstacle[obstacleCount];
            for (int i = 0; i != obstacleCount; ++i)
            {
                var obstacle = city.Obstacles[i];
                result.Obstacles[i] = new DefenderObstacle
                {
                    DescriptionId = obstacle.DescriptionId,
                    Position = obstacle.Position,
                    Rotation = obstacle.Rotation
                };
            }
            return result;
        }

        public static DefenderBuilding[] MakeBuildings(City input, int levelDelta)
        {
            // InitBuildings fixes the array order. The later steps index into it by Building.Index
            // and by storage position, so they must run after it.
            var result = InitBuildings(input.Buildings);
            FillUnderConstruction(result, input);
            FillStorages(result, input.Buildings.HqLevel(), input.Config, input.Resources.Value, levelDelta);
            FillMines(result, input);
            return result;
        }

        public static DefenderBuilding Hq(this DefenderBuilding[] buildings, Config config)
        {
            // Returns the first building with the HQ description id, or null when none is present.
            var hq = config.Building[SpecialBuilding.Hq].Id;
            for (var i = 0; i < buildings.Length; ++i)
            {
                var building = buildings[i];
                if(building.DescriptionId == hq)
                {
                    return building;
                }
            }
            return null;
        }

        /// <summary>
        /// Averages building positions weighted by description width, skipping walls, traps and the
        /// listed turret types. Example: a width-3 building at (0,0) and a width-1 one at (4,0)
        /// give (4,0)/4 = (1,0). With no counted buildings the zero vector is returned, and with a
        /// total weight of 1 the sum is already the answer.
        /// </summary>
        public static FVector MassCenter(this DefenderBuilding[] buildings, Config config)
        {
            var top = new FVector();
            var i = 0;
            foreach (var building in buildings)
            {
                var desc = config.Building[building.DescriptionId];
                if (desc.SpecialType == SpecialBuilding.Wall || desc.SpecialType == SpecialBuilding.Trap || desc.SpecialType == SpecialBuilding.TurretAir || desc.SpecialType == SpecialBuilding.TurretCannon || desc.SpecialType == SpecialBuilding.TurretMortar || desc.SpecialType == SpecialBuilding.TurretSniper || desc.SpecialType == SpecialBuilding.TurretSungun) continue;
                var w = desc.Width.ToInt();
                top += building.Position * w;
                i += w;
            }
            return i > 1 ? top / i : top;
        }
        
        /// <summary>
        /// For each resource, the lootable amount is the smaller of cap and the amount held.
        /// Positive amounts are split by BuildingUtils.FillStorages over the storages that accept
        /// that resource, and each share is written to its building by array index.
        /// </summary>
        public static void FillStorages(DefenderBuilding[] buildings, Config config, int cap, Resources resources)
        {
            foreach(var resource in Resources.All)
            {
                var allRes = Math.Min(cap, resources[resource]);
                if(allRes > 0)
                {
                    var allocated = BuildingUtils.FillStorages(buildings.Depositories(config.Building, resource), allRes);
                    foreach(var p in allocated)
                    {
                        buildings[p.Key].Resources[resource] = p.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Result index i follows the enumeration order of input, and disarmed traps keep that
        /// flag.
        /// </summary>
        private static DefenderBuilding[] InitBuildings(ICollection<Building> input)
        {
            var buildingCount = input.Count;
            var result = new DefenderBuilding[buildingCount];
            var i = 0;
            foreach(var building in input)
            {
                var db = new DefenderBuilding
                {
                    DescriptionId = building.Description.Id,
                    Level = building.Level,
                    Position = building.Position,
                    Rotation = building.Rotation
                };
                var trap = building as TrapBuilding;
                if(trap != null && trap.Disarmed)
                {
                    db.Flags |= DefenderBuildingFlags.Disarmed;
                }
                result[i] = db;
                ++i;
            }
            return result;
        }

        private static void FillUnderConstruction(DefenderBuilding[] result, City input)
        {
            foreach(var worker in input.Workers)
            {
                var wb = worker as WorkerBuilding;
                if(wb != null)
                {
                    // Indexes by the worked building's Index, which must equal the position
                    // InitBuildings gave it.
                    result[wb.Building.Index].Flags |= DefenderBuildingFlags.UnderConstruction;
                }
            }
        }

        /// <summary>
        /// Yields (array index, capacity) pairs for built storages (level above 0) whose level
        /// description is a StorageLevel with positive capacity for the resource.
        /// </summary>
        private static IEnumerable<KeyValuePair<int, int>> Depositories(this DefenderBuilding[] buildings, BuildingConfig buildingConfig, ResourceId resource)
        {
            for(var i = 0; i != buildings.Length; ++i)
            {
                if(buildings[i].Level <= 0)
                {
                    continue;
                }
                var description = buildingConfig[buildings[i].DescriptionId].Level(buildings[i].Level) as StorageLevel;
                if(description == null)
                {
                    continue;
                }
                var capacity = description.ResourceCapacity(resource);
                if(capacity > 0)
                {
                    yield return new KeyValuePair<int, int>(i, capacity);
                }
            }
        }

        private static void FillStorages(DefenderBuilding[] buildings, int hqLevel, Config config, Resources resources, int levelDelta)
        {
            var raid = config.Raid;
            // Shifts the level gap by LootMultiplierBase and clamps it to the table, so gaps below
            // the base use the first multiplier and large gaps the last. Multipliers and
            // StoragePercent are percentages. With Limit 100000, multiplier 80 and StoragePercent
            // 20, the cap becomes 80000, and held resources are scaled by 20 * 80 / 10000, so
            // 50000 becomes about 8000.
            levelDelta -= raid.LootMultiplierBase;
            var multipliers = raid.LootMultipliers;
            var finalLootMultiplier = multipliers[Math.Max(0, Math.Min(multipliers.Length - 1, levelDelta))];
            var caps = raid.LootCaps;
            // HQ levels past the end of LootCaps use its last entry.
            var cap = caps[Math.Min(hqLevel, caps.Length - 1)];
            FillStorages(buildings, config, cap.Limit * finalLootMultiplier / 100, resources * cap.StoragePercent * finalLootMultiplier / 10000);
        }

        private static void FillMines(DefenderBuilding[] result, City city)
        {
            var mineLootCap = city.Config.Raid.MineLootCap;
            foreach(var mine in city.Buildings.ConstructedBuildings<MineBuilding>())
            {
                // Mines under construction give nothing. Otherwise MineLootCap is a percentage of
                // the available amount, e.g. 30 of 1000 gives 300, truncated toward zero. The
                // result replaces whatever that building already holds for its production
                // resource.
                var ar = mine.UnderConstruction ? 0 : mine.ResourceAvailable() * mineLootCap / 100;
                if(ar == 0)
                {
                    continue;
                }
                result[mine.Index].Resources[mine.MineLevel.ProductionResource] = ar;
            }
        }
    }
}
