/*
 * Picks spawn cells for bots around defender buildings. Each public getter chooses a target set
 * (towers, resource buildings plus the HQ, or the HQ alone) and a per-building limit, and Points
 * does the work. For every living target it scores each usable cell of the city grid by its
 * whole-cell distance to the building's rectangle. It then takes the closest cells greedily while
 * keeping them spread apart. All targets' points go into one PointsCollection, so a cell can
 * appear once per building.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Geometry;
using BelriNex.Model.Config;
using BelriNex.Model.User;

namespace BelriNex.Model.Battle
{
    /// <summary>
    /// Spawn points for bots: free cells next to the buildings a bot wants to attack. A point's
    /// weight is its distance in cells to the building, plus 10 per wall on the way when walls count.
    /// </summary>
    public class BattleSpawnPoints : ISpawnPointsGetter
    {
        /// <summary>
        /// Points chosen for one building lie at least this many cells apart.
        /// </summary>
        private const int MinSpread = 3;

        private readonly Battle _battle;

        public BattleSpawnPoints(Battle battle)
        {
            _battle = battle;
        }

        public PointsCollection TowerDestroyersPoints(int maxPtsForBuilding = 4)
        {
            // Ground units with walls ignored, so a weight is the plain distance.
            return Points(Towers(), maxPtsForBuilding, false, true);
        }

        /// <summary>
        /// Air units fly over obstacles, so cells under them count as free.
        /// </summary>
        public PointsCollection AirPoints()
        {
            // Same targets and limit as TowerDestroyersPoints; only the air flag differs.
            return Points(Towers(), 4, true, true);
        }

        public PointsCollection ResourcesAttackPoints(bool ignoreWalls)
        {
            var targets = _battle.Objs.IterateObjs(BattleObjectType.BldResource).Cast<BattleBuilding>().Concat(Hq());
            // The HQ is appended to the resource buildings, so it also gets up to 4 points.
            return Points(targets, 4, false, ignoreWalls);
        }

        public PointsCollection HqAttackPoints()
        {
            return Points(Hq(), 10, false, true);
        }

        public int CheckPos(Vector pos)
        {
            return _battle.Objs.CheckPos(pos);
        }

        private IEnumerable<BattleBuilding> Towers()
        {
            return _battle.Objs.IterateObjs(BattleObjectType.BldTower).Cast<BattleBuilding>();
        }

        private IEnumerable<BattleBuilding> Hq()
        {
            return _battle.Objs.IterateBuildings().Where(b => b.Description.SpecialType == SpecialBuilding.Hq);
        }

        private PointsCollection Points(IEnumerable<BattleBuilding> targets, int maxPts, bool air, bool ignoreWalls)
        {
            var width = _battle.Config.Building.CitySize.WidthInt;
            var height = _battle.Config.Building.CitySize.HeightInt;
            var result = new List<SpawnPointInfo>();
            var candidates = new List<KeyValuePair<int, Vector>>();
            foreach (var b in targets)
            {
                if (!b.Alive)
                    continue;
                var rect = b.Rect();
                candidates.Clear();
                for (var y = 0; y < height; y++)
                    for (var x = 0; x < width; x++)
                    {
                        var cell = new Vector(x, y);
                        // Mode 1 cells are never used; mode 2 cells are used only for air units.
                        var mode = CheckPos(cell);
                        if (mode == 1 || (mode == 2 && !air))
                            continue;
                        var centre = new FVector(cell) + FVector.Half;
                        // Distance from the cell centre to the nearest point of the building's
                        // rectangle, truncated to whole cells.
                        var d = FInt.SqrtI(rect.NearestPointTo(centre).SDistanceTo(centre)).IntValue;
                        candidates.Add(new KeyValuePair<int, Vector>(d, cell));
                    }
                var chosen = new List<Vector>();
                // OrderBy is stable, so cells at equal distance keep scan order, row by row from y
                // = 0. A candidate is dropped when its squared distance to a cell already chosen
                // for this building is below 9: with (5,5) chosen, (7,6) gives 4+1=5 and is
                // skipped, while (8,5) gives 9 and is kept.
                foreach (var c in candidates.OrderBy(c => c.Key))
                {
                    if (chosen.Count >= maxPts)
                        break;
                    if (chosen.Any(v => (v.X - c.Value.X) * (v.X - c.Value.X) + (v.Y - c.Value.Y) * (v.Y - c.Value.Y) < MinSpread * MinSpread))
                        continue;
                    chosen.Add(c.Value);
                    // Walls are counted on the line from the cell centre to the building's
                    // position, 10 per wall.
                    var weight = c.Key + (ignoreWalls ? 0 : 10 * WallsOnLine(new FVector(c.Value) + FVector.Half, b.Position));
                    result.Add(new SpawnPointInfo {Pos = c.Value, Bld = b.Id, Weight = weight});
                }
            }
            return new PointsCollection(result);
        }

        /// <summary>
        /// Walls met on the straight line, sampled every half cell.
        /// </summary>
        private int WallsOnLine(FVector from, FVector to)
        {
            // Samples lie at i/steps of the way for i from 1 to steps−1, so both ends are left
            // out. A length of 3.7 truncates to 3, which gives steps 6 and five samples. Lengths
            // under 1 give no samples and 0 walls.
            var steps = (to - from).Magnitude.IntValue * 2;
            var count = 0;
            var last = new Vector(-1, -1);
            for (var i = 1; i < steps; i++)
            {
                var p = from + (to - from) * i / steps;
                var cell = p.ToVector();
                // Consecutive samples in one cell count that cell once.
                if (cell == last)
                    continue;
                last = cell;
                if (_battle.Objs.HasWall(p))
                    count++;
            }
            return count;
        }
    }
}
