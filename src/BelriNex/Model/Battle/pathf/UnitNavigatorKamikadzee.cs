using System.Collections.Generic;
using Common.Geometry;

namespace BelriNex.Model.Battle.pathf
{
    /// <summary>
    /// Wall bombers look for the nearest wall in reach, preferring walls no other bomber has
    /// claimed, and walk to a cell next to it. Each bomber owns its navigator.
    /// </summary>
    public class UnitNavigatorKamikadzee : NavigatorWave, IUnitNavigator
    {
        /// <summary>
        /// The navigator that searched last, for the debug overlay.
        /// </summary>
        public static IUnitNavigator last;

        public UnitNavigatorKamikadzee(Battle battle) : base(battle)
        {
        }

        /// <summary>
        /// radius is in world units around from. target is 0, and result empty, when no wall is in
        /// reach.
        /// </summary>
        public void MakeWay(FVector from, int radius, List<FVector> result, out int target)
        {
            last = this;
            result.Clear();
            target = 0;
            Map.Fill(int.MaxValue);
            BldIds.Fill(0);
            Weights.Fill(0);
            Front.Clear();
            var reach = (FInt) (radius * radius);
            if (!SeedWalls(from, reach, true) && !SeedWalls(from, reach, false))
                return;
            var averageWallHp = System.Math.Max(1, Battle.Objs.InitialAverageWallsHp);
            foreach (BattleBuilding wall in Battle.Objs.IterateObjs(BattleObjectType.BldWall))
                FillWall(wall.Position, System.Math.Max(1, 100 * wall.HitPoints / averageWallHp), -wall.Id);
            MakeMap();
            int mainTarget;
            var targetZero = FVector.Zero;
            MakePath(false, true, from, result, out target, out mainTarget, ref targetZero);
        }

        /// <summary>
        /// Makes the cells around each wall in reach zero cells; with onlyFree, walls already
        /// claimed by a bomber are skipped.
        /// </summary>
        private bool SeedWalls(FVector from, FInt reach, bool onlyFree)
        {
            var found = false;
            foreach (BattleBuilding wall in Battle.Objs.IterateObjs(BattleObjectType.BldWall))
            {
                if (!wall.Alive || (onlyFree && wall.TargetedByWallBombers > 0) || wall.Position.SDistanceTo(from) > reach)
                    continue;
                found = true;
                foreach (var i in NavigationCellShapes.Inner(UnitNavigatorBase.CellRect(wall), 1, Map.W, Map.H))
                {
                    if (Map[i] != 0)
                    {
                        Map[i] = 0;
                        Front.Add(i % Map.W, i / Map.W);
                    }
                    BldIds[i] = wall.Id;
                }
            }
            return found;
        }

        public bool IsDestPoint(FVector y)
        {
            return Map.InBounds(y) && Map[y] == 0;
        }

        /// <summary>
        /// Each MakeWay builds a fresh map, so nothing is kept to update.
        /// </summary>
        public void UpdateOnRemove(List<BattleBuilding> removedBuildings)
        {
        }
    }
}
