/*
 * Three weighted spawn-point sets, each a subclass of WeightedSpawnPoints that only supplies a
 * weight for each building type. The defenders and air sets are built over the fight's towers and
 * the resource set over its resources. Each constructor passes the points, the fight info, that
 * building collection, the wave lookup and the expand mode to the base class. Every weight table
 * falls back to a default for building types it does not list.
 */
using System;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Battle;
using BelriNex.Model.BattleBots.Spawners;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

// ReSharper disable once CheckNamespace
namespace BelriNex.Model.BattleBots.SpawnPoints
{
    #region WeightedSpawnPoints

    internal class DefendersSpawnPoints : WeightedSpawnPoints
    {
        public DefendersSpawnPoints(PointsCollection pts, FightInfo fightInfo, Func<FVector, int> getWave, ExpandType expand)
            : base(pts, fightInfo, fightInfo.Towers, getWave, expand)
        {
        }

        /// <summary>
        /// Used only when the fight's bot type is Stealer, so these weights ignore the attacker's
        /// army. A sungun weighs 50 against 1 for an air turret, and any unlisted building weighs
        /// 10.
        /// </summary>
        private static int GetBuildingWeightForStealerAttack(SpecialBuilding type)
        {
            switch (type)
            {
                case SpecialBuilding.TurretAir: return 1;
                case SpecialBuilding.TurretSniper: return 15;
                case SpecialBuilding.TurretMortar: return 30;
                case SpecialBuilding.TurretSungun: return 50;
                default: return 10;
            }
        }

        /// <summary>
        /// For bot types other than Stealer the weight depends on what the attacker brings. Air
        /// turrets weigh 150 against an air attacker and 2 otherwise, and the sungun moves the
        /// other way (10 with air, 25 without). Mortars depend on small land units instead (22 or
        /// 13), and any unlisted building weighs 10.
        /// </summary>
        protected override int GetBuildingWeight(SpecialBuilding type)
        {
            if (FightInfo.Type == BotType.Stealer)
                return GetBuildingWeightForStealerAttack(type);

            switch (type)
            {
                case SpecialBuilding.TurretAir:
                    return FightInfo.AtackerHasAir ? 150 : 2;
                case SpecialBuilding.TurretSniper:
                    return FightInfo.AtackerHasAir ? 30 : 15;
                case SpecialBuilding.TurretMortar:
                    return FightInfo.AtackerHasSmallLand ? 22 : 13;
                case SpecialBuilding.TurretSungun:
                    return FightInfo.AtackerHasAir ? 10 : 25;
            }
            return 10;
        }
    }

    internal class AirSpawnPoints : WeightedSpawnPoints
    {
        public AirSpawnPoints(PointsCollection pts, FightInfo fightInfo, Func<FVector, int> getWave, ExpandType expand)
            : base(pts, fightInfo, fightInfo.Towers, getWave, expand)
        {
        }

        /// <summary>
        /// Fixed weights that do not depend on the fight: air turret 45, sniper 11, sungun 4, and 2
        /// for every other building.
        /// </summary>
        protected override int GetBuildingWeight(SpecialBuilding type)
        {
            switch (type)
            {
                case SpecialBuilding.TurretAir:
                    return 45;
                case SpecialBuilding.TurretSniper:
                    return 11;
                case SpecialBuilding.TurretSungun:
                    return 4;
            }
            return 2;
        }
    }

    internal class ResourceSpawnPoints : WeightedSpawnPoints
    {
        public ResourceSpawnPoints(PointsCollection pts, FightInfo fightInfo, Func<FVector, int> getWave, ExpandType expand)
            : base(pts, fightInfo, fightInfo.Resources, getWave, expand)
        {
        }

        /// <summary>
        /// Storages weigh 10, the HQ 8 and mines 4, while every other resource building weighs 1.
        /// </summary>
        protected override int GetBuildingWeight(SpecialBuilding type)
        {
            switch (type)
            {
                case SpecialBuilding.GoldStorage:
                case SpecialBuilding.SteamStorage:
                    return 10;
                case SpecialBuilding.GoldMine:
                case SpecialBuilding.SteamMine:
                    return 4;
                case SpecialBuilding.Hq:
                    return 8;
            }
            return 1;
        }
    }

    #endregion
}
