/*
 * Keeps the bot's view of one group of defender buildings. The constructor wraps each living
 * BattleBuilding in a TowerInfo, and OnBuildingDestroyed later drops it from Alive only. All and
 * the id lookup keep every building from the start, so GetBuildingInfo still finds destroyed ones
 * and AliveBuildingsCoef compares against the first count. The other queries read Alive.
 * BattleTowers adds range and damage-type checks on the standing towers.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Geometry;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;

namespace BelriNex.Model.BattleBots
{
    /// <summary>
    /// A set of defender buildings of one battle type, followed as they are destroyed.
    /// </summary>
    internal abstract class BattleBuildingSet : IBuildingSet
    {
        protected readonly List<TowerInfo> All = new List<TowerInfo>();
        private readonly Dictionary<int, TowerInfo> _byId = new Dictionary<int, TowerInfo>();
        protected readonly List<TowerInfo> Alive = new List<TowerInfo>();

        protected BattleBuildingSet(BuildingConfig config, IList<BattleObject> buildings)
        {
            // Non-building objects and buildings already destroyed are skipped. With a repeated
            // id, the lookup keeps the last one while All keeps both.
            foreach (var o in buildings)
            {
                var b = o as BattleBuilding;
                if (b == null || !b.Alive)
                    continue;
                var info = new TowerInfo(b);
                All.Add(info);
                Alive.Add(info);
                _byId[info.Id] = info;
            }
            foreach (var info in All)
            {
                // Nearest other building by squared distance. Ties keep list order because OrderBy
                // is stable, and a lone building gets None. Each building sorts the whole list, so
                // the cost grows as n² log n.
                var next = All.Where(o => o != info).OrderBy(o => o.Position.SDistanceTo(info.Position)).FirstOrDefault();
                info.NextBuildingType = next != null ? next.Building : SpecialBuilding.None;
            }
        }

        public IEnumerable<IBuildingInfo> Buildings { get { return Alive.Cast<IBuildingInfo>(); } }
        public int BuildingsNum { get { return Alive.Count; } }
        public IBuildingInfo Empty { get { return TowerInfo.Empty; } }

        /// <summary>
        /// Per mille of the buildings still standing; 0 for an empty set.
        /// </summary>
        public int AliveBuildingsCoef { get { return All.Count == 0 ? 0 : Alive.Count * 1000 / All.Count; } }

        public IBuildingInfo GetBuildingInfo(int id)
        {
            TowerInfo info;
            return _byId.TryGetValue(id, out info) ? info : null;
        }

        public void OnBuildingDestroyed(BattleBuilding building)
        {
            // Only Alive shrinks; a building that is not in the set changes nothing.
            Alive.RemoveAll(info => info.Id == building.Id);
        }

        /// <summary>
        /// Zero when nothing stands.
        /// </summary>
        public FVector AveragePos()
        {
            if (Alive.Count == 0)
                return FVector.Zero;
            var sum = FVector.Zero;
            foreach (var info in Alive)
                sum += info.Position;
            // Standing buildings at (2,4) and (6,8) give (4,6).
            return sum / Alive.Count;
        }

        /// <summary>
        /// Squared distance from v to the nearest standing building other than building, or
        /// int.MaxValue when there is none.
        /// </summary>
        public int SDistToOtherBuildings(FVector v, IBuildingInfo building)
        {
            var min = int.MaxValue;
            foreach (var info in Alive)
            {
                // Skipped by reference, so a different object with the same id still counts.
                if (info == building)
                    continue;
                // The squared distance is truncated to an int before comparing.
                var d = v.SDistanceTo(info.Position).IntValue;
                if (d < min)
                    min = d;
            }
            return min;
        }
    }

    /// <summary>
    /// The defender's towers.
    /// </summary>
    internal class BattleTowers : BattleBuildingSet
    {
        public BattleTowers(BuildingConfig config, IList<BattleObject> towers) : base(config, towers)
        {
        }

        /// <summary>
        /// Standing towers that can hit air units.
        /// </summary>
        public int AirTowersWeight()
        {
            // One per standing tower with the air bit; tower strength is not weighed.
            return Alive.Count(t => (t.DamageBits & DamageBits.Air) != 0);
        }

        public bool LandTowersDestroyed()
        {
            // Also true when nothing stands.
            return Alive.All(t => (t.DamageBits & DamageBits.Ground) == 0);
        }

        public bool AntiAirTowersDestroyed()
        {
            return Alive.All(t => (t.DamageBits & DamageBits.Air) == 0);
        }

        public bool InSplashTowerRange(FVector p)
        {
            // InRange also requires the tower to be alive and p to lie within its squared range
            // SRange.
            return Alive.Any(t => t.Splash && (t.DamageBits & DamageBits.Ground) != 0 && t.InRange(p));
        }

        public bool InSniperAndAirTowersRange(FVector p)
        {
            // Chosen by building type, whatever their damage bits.
            return Alive.Any(t => (t.Building == SpecialBuilding.TurretSniper || t.Building == SpecialBuilding.TurretAir) && t.InRange(p));
        }
    }

    /// <summary>
    /// The defender's storages and mines.
    /// </summary>
    internal class BattleResources : BattleBuildingSet
    {
        public BattleResources(BuildingConfig config, IList<BattleObject> resources) : base(config, resources)
        {
        }
    }
}
