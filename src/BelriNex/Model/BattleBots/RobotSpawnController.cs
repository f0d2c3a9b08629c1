/*
 * Chooses where a robot bot spawns its units whenever it has no live units, and lets surviving
 * units' spawns follow the groups the base controller recorded. The HQ-side point set is built on
 * first need and then cached. The constructor flag picks GetSpawnPointsForVictory or
 * GetSpawnPoitnsForDefeat. Each one scores candidate points, keeps the single best one through
 * GetFilteredGroups and wraps it in SimpleSpawnPoints. When scoring yields nothing, each falls
 * back to a broader point set.
 */
namespace BelriNex.Model.BattleBots
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Battle;
    using global::Common.Geometry;
    using Config;
    using SpawnPoints;
    using Types;

    internal class RobotSpawnController : SpawnController
    {
        /// <summary>
        /// Filled lazily by HqSpawnPoints and never cleared, so the chosen points stay fixed even
        /// if towers are destroyed later.
        /// </summary>
        private SpawnPoints.SpawnPoints _hqSpawnPoints;
        private readonly bool _firstAttempt;

        public RobotSpawnController(FightInfo fightInfo, bool first)
            : base(fightInfo)
        {
            _firstAttempt = first;
        }

        private SpawnPoints.SpawnPoints HqSpawnPoints
        {
            get
            {
                return _hqSpawnPoints ?? (_hqSpawnPoints = GetSpawnPoints());
            }
        }

        private SpawnPoints.SpawnPoints GetSpawnPoints()
        {
            // True selects the victory strategy and false the defeat one; the flag is fixed at
            // construction.
            return _firstAttempt ? GetSpawnPointsForVictory() : GetSpawnPoitnsForDefeat();
        }

        /// <summary>
        /// The formula treats Ang as 2048 units per full turn: a difference of 1024 gives
        /// 1024*180/1024/2 = 90 degrees. Each division truncates. Results above 180 are folded
        /// back, so a difference of 2200 gives 193, which is returned as 167.
        /// </summary>
        private static int Angle(FVector v1, FVector v2)
        {
            var delta = (v1.Ang - v2.Ang)*180/1024/2;
            var ang = Math.Abs(delta);
            return ang <= 180 ? ang : 360 - ang;
        }

        /// <summary>
        /// Scans every point that filter does not reject (filter returning true skips the point; a
        /// null filter skips none) and keeps the one with the highest pointWeight, with the first
        /// point winning ties. That single point is grouped around the towers' average position
        /// using the current unit's wave function. Returns null when the collection is empty or
        /// every point is filtered out, which callers use as the signal to fall back.
        /// </summary>
        private List<PointsGroupRounding> GetFilteredGroups(PointsCollection pts, Func<int, bool> filter, Func<Vector, int> pointWeight)
        {
            var maxWeight = int.MinValue;
            SpawnPointInfo? nearestPt = null;
            foreach (var p in pts.Points)
            {
                if (filter != null && filter(p.Bld))
                {
                    continue;
                }
                var weight = pointWeight(p.Pos);
                if (weight > maxWeight)
                {
                    nearestPt = p;
                    maxWeight = weight;
                }
            }

            if (nearestPt != null)
            {
                var nearestGroup = new List<SpawnPointInfo> {nearestPt.Value};
                return GroupPointUtils.GroupPoints(nearestGroup, FightInfo.Towers,
                    FightInfo.Towers.AveragePos(), GetWaveForCurrentUnit, FightInfo.CanUseForSpawn,
                    ExpandType.FarSameTarget, FightInfo.Random);
            }
            return null;
        }

        /// <summary>
        /// With towers present, scores resource attack points against the first tower. When there
        /// are exactly two towers more than 120 degrees apart as seen from HQ, it scores them
        /// against both towers. With no towers, or when scoring yields nothing, it uses
        /// TowerDestroyersPoints(4) expanded far from HQ.
        /// </summary>
        private SpawnPoints.SpawnPoints GetSpawnPoitnsForDefeat()
        {
            if (FightInfo.Towers.BuildingsNum > 0)
            {
                var pts = FightInfo.SpawnPointsGetter.ResourcesAttackPoints(true);
                var towers = FightInfo.Towers.Buildings.ToArray();

                var atk1Pos = towers[0].Position;
                if (FightInfo.Towers.BuildingsNum == 2)
                {
                    var atk2Pos = towers[1].Position;
                    // Both vectors run from HQ to a tower, so Angle gives the spread of the two
                    // towers around HQ.
                    var towToHq = atk1Pos - FightInfo.HqPos;
                    var towToTow = atk2Pos - FightInfo.HqPos;
                    var towersAngle = Angle(towToHq, towToTow);
                    if (towersAngle > 120)
                    {
                        var groups = GetFilteredGroups(pts, null, p =>
                        {
                            var v = new FVector(p);
                            // Negated so that the max-weight search picks the point whose summed
                            // distance to both towers, minus its distance to HQ, is smallest:
                            // close to both towers and far from HQ.
                            return -(v.SDistanceTo(atk1Pos).IntValue + v.SDistanceTo(atk2Pos).IntValue - v.SDistanceTo(FightInfo.HqPos).IntValue);
                        });
                        if (groups != null)
                        {
                            return new SimpleSpawnPoints(groups, FightInfo);
                        }
                    }
                }

                var othersGroups = GetFilteredGroups(pts, null, p =>
                {
                    var v = new FVector(p);
                    // Higher when the point is farther from HQ and nearer the first tower.
                    return v.SDistanceTo(FightInfo.HqPos).IntValue - v.SDistanceTo(atk1Pos).IntValue;
                });
                if (othersGroups != null)
                {
                    return new SimpleSpawnPoints(othersGroups, FightInfo);
                }
            }
            var points = FightInfo.SpawnPointsGetter.TowerDestroyersPoints(4);
            return new SimpleSpawnPoints(points, FightInfo, FightInfo.HqPos, GetWaveForCurrentUnit,
                ExpandType.Far);
        }

        /// <summary>
        /// Only with exactly two towers spread more than 120 degrees around HQ does it target a
        /// single tower. Otherwise it groups HQ attack points around the towers' average position.
        /// </summary>
        private SpawnPoints.SpawnPoints GetSpawnPointsForVictory()
        {
            List<PointsGroupRounding> groups;
            if (FightInfo.Towers.BuildingsNum == 2)
            {
                var towers = FightInfo.Towers.Buildings.ToArray();

                var atk1Pos = towers[0].Position - FightInfo.HqPos;
                var atk2Pos = towers[1].Position - FightInfo.HqPos;
                var towersAngle = Angle(atk1Pos, atk2Pos);
                if (towersAngle > 120)
                {
                    IBuildingInfo filterTower;
                    var pts = FightInfo.SpawnPointsGetter.TowerDestroyersPoints(10);
                    var sd1 = atk1Pos.SMagnitude.IntValue;
                    var sd2 = atk2Pos.SMagnitude.IntValue;
                    // Magnitudes within 20 of each other count as equal; then towers[1] is chosen
                    // only if it is a sniper turret, and towers[0] otherwise. When they differ
                    // more, the tower nearer HQ is chosen, e.g. sd1 = 100 and sd2 = 70 picks
                    // towers[1].
                    if (Math.Abs(sd1 - sd2) <= 20)
                    {
                        filterTower = towers[1].Building != SpecialBuilding.TurretSniper ? towers[0] : towers[1];
                    }
                    else
                    {
                        filterTower = sd1 >= sd2 ? towers[1] : towers[0];
                    }

                    // The filter skips points whose building is not filterTower, so only that
                    // tower's points compete. The winner is the point with the largest
                    // SDistToOtherBuildings value relative to the remaining buildings.
                    groups = GetFilteredGroups(pts, bldId => FightInfo.Towers.GetBuildingInfo(bldId) != filterTower, p =>
                    {
                        var v = new FVector(p);
                        var sdist = FightInfo.Towers.SDistToOtherBuildings(v, filterTower);
                        return sdist;
                    });
                    if (groups != null)
                    {
                        return new SimpleSpawnPoints(groups, FightInfo);
                    }
                }
            }
            groups = GroupPointUtils.GroupPoints(FightInfo.SpawnPointsGetter.HqAttackPoints(),
                FightInfo.Towers, FightInfo.Towers.AveragePos(), GetWaveForCurrentUnit, FightInfo.CanUseForSpawn,
                ExpandType.FarSameTarget, FightInfo.Random);
            return new SimpleSpawnPoints(groups, FightInfo);
        }

        protected override SpawnPoints.SpawnPoints GetSpawnPoints(UnitInfo unit)
        {
            // With no live units, a fresh wave starts from the cached HQ-side points; otherwise
            // units follow the groups the base class recorded.
            return AliveUnits <= 0 ? HqSpawnPoints : UsedSpawnPoints;
        }
    }
}
