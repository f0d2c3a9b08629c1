using System;
using System.Collections.Generic;
using Common.Geometry;
using BelriNex.Model.Config;
using BelriNex.Model.User;

namespace BelriNex.Model.Battle.pathf
{
    /// <summary>
    /// The wave map of one unit kind. Zero cells lie within the unit's range of a building it
    /// targets; walls, and the buildings and obstacles the unit does not target, add their weight
    /// to the cells they cover. The map is rebuilt lazily once Invalid is set.
    /// </summary>
    public class UnitNavigatorBase : NavigatorWave, IUnitNavigator, IMapDebug
    {
        /// <summary>
        /// An average wall costs as much as 10 steps; obstacles can't be broken.
        /// </summary>
        private const int WallCost = 100;
        private const int ObstacleWeight = 100000;

        private readonly UnitDescription _desc;
        private readonly PFMap _footprints;

        public UnitNavigatorBase(Battle battle, UnitDescription desc) : base(battle)
        {
            _desc = desc;
            _footprints = new PFMap(battle.Config.Building.CitySize);
            Invalid = true;
        }

        public bool Invalid { get; internal set; }

        /// <summary>
        /// Rebuilds the map from the buildings now on the field.
        /// </summary>
        public void UpdateOnRemove()
        {
            Map.Fill(int.MaxValue);
            BldIds.Fill(0);
            Weights.Fill(0);
            _footprints.Fill(0);
            Front.Clear();
            foreach (var b in Battle.Objs.IterateBuildings())
                foreach (var i in CellRectCells(b))
                    _footprints[i] = b.Id;
            // Half a cell more than the range, so melee units get the cells touching the building.
            var range = (_desc.ModelRange + FInt.FromRaw(64)) * 2;
            foreach (var o in _desc.TargetBuildings(Battle))
            {
                var b = o as BattleBuilding;
                if (b == null || !b.Alive)
                    continue;
                foreach (var i in NavigationCellShapes.Inner(CellRect(b), range, Map.W, Map.H))
                {
                    if (Map[i] != 0)
                    {
                        Map[i] = 0;
                        Front.Add(i % Map.W, i / Map.W);
                    }
                    BldIds[i] = b.Id;
                }
            }
            var averageWallHp = Math.Max(1, Battle.Objs.InitialAverageWallsHp);
            foreach (var o in _desc.Walls(Battle))
            {
                var obj = (BattleObject) o;
                var live = obj as LiveBattleObject;
                var weight = live == null ? ObstacleWeight : Math.Max(1, WallCost * live.HitPoints / averageWallHp);
                if (o.Type == BattleObjectType.BldWall)
                    FillWall(obj.Position, weight, -obj.Id);
                else
                    foreach (var i in CellRectCells(o))
                    {
                        BldIds[i] = -obj.Id;
                        Weights[i] = weight;
                        if (Map[i] == 0)
                            Map[i] = weight;
                    }
            }
            MakeMap();
            Invalid = false;
        }

        /// <summary>
        /// Any building leaving the field can change the targets or open a way.
        /// </summary>
        public void UpdateOnRemove(List<BattleBuilding> removedBuildings)
        {
            if (removedBuildings.Count > 0)
                Invalid = true;
        }

        /// <summary>
        /// The building whose footprint covers p, or 0.
        /// </summary>
        public int BldId(FVector p)
        {
            return _footprints[p];
        }

        public bool IsDestPoint(FVector y)
        {
            return Map.InBounds(y) && Map[y] == 0;
        }

        /// <summary>
        /// The building a unit standing on cell (x, y) would walk to: the map is descended to a zero
        /// cell. 0 when no target is reachable, -1 outside the map.
        /// </summary>
        public int DebugMapValue2(int x, int y)
        {
            if (Map.Debug(x, y) < 0)
                return -1;
            var p = x + y * Map.W;
            for (var i = 0; i < Map.Length && Map[p] > 0; i++)
            {
                var next = Map.PrevPoint(p);
                if (next == p)
                    return 0;
                p = next;
            }
            return Math.Abs(BldIds[p]);
        }

        /// <summary>
        /// The cells under an object's footprint, rounded outward.
        /// </summary>
        internal static Rect CellRect(ICityObject o)
        {
            var r = o.Rect();
            return Rect.FromCorners(r.X1.RawValue >> 7, r.Y1.RawValue >> 7, (r.X2.RawValue + 127) >> 7,
                (r.Y2.RawValue + 127) >> 7);
        }

        private IEnumerable<int> CellRectCells(ICityObject o)
        {
            var r = CellRect(o);
            var x1 = Math.Max(0, r.X1);
            var y1 = Math.Max(0, r.Y1);
            var x2 = Math.Min(Map.W, r.X1 + r.Size.Width);
            var y2 = Math.Min(Map.H, r.Y1 + r.Size.Height);
            for (var y = y1; y < y2; y++)
                for (var x = x1; x < x2; x++)
                    yield return x + y * Map.W;
        }
    }
}
