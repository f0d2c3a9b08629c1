/*
 * Paces and places a bot's spawns during a fight. SetUnitToSpawn or SetSpellToSpawn assigns a
 * role, picks a spawn point set and sets a delay. Update lowers the delay once per call, and
 * CanSpawnUnit becomes true only when the delay is below zero and no block is set. OnSpawnUnit,
 * OnUnitKilled and OnBuildingDestroyed feed back alive weight and counts, which are measured
 * against fractions of FightInfo.TotalWeight to decide blocking and unblocking. Spawn point sets
 * are built lazily and, once something has spawned, filtered around the first used point.
 */
namespace BelriNex.Model.BattleBots
{
    using System;
    using Battle;
    using global::Common.Geometry;
    using global::Common.Nexus;
    using Config;
    using SpawnPoints;
    using Types;

    internal class SpawnController
    {
        /// <summary>
        /// Sum of the weights passed to OnSpawnUnit minus the weights of killed units; compared
        /// against the TotalWeight fractions below.
        /// </summary>
        private int _aliveUnitsWeight;
        /// <summary>
        /// Ticks left before the next spawn. Update decrements it and spawning waits until it is
        /// negative, so a delay of 1 needs two Update calls.
        /// </summary>
        private int _delay;
        /// <summary>
        /// Set at most once per controller, guarded by _awaited. Cleared when a kill or a building
        /// loss makes the current role spawnable.
        /// </summary>
        private bool _spawnBlocked;

        private int _aliveAirUnits;
        /// <summary>
        /// Grows by the weight of each tower attacker spawned and is never reduced in this class;
        /// it drives later units toward stealing.
        /// </summary>
        private int _defendersWeight;
        private bool _awaited;

        protected readonly FightInfo FightInfo;

        protected BattleObjectInfo SpawnObjectInfo;

        /// <summary>
        /// Squared distance threshold for filtering points around the first used spawn point.
        /// OnUnitKilled also uses it as the upper bound of a random delay.
        /// </summary>
        private const int FilterDistanceSqr = 5 * 5;
        private SpawnPoints.SpawnPoints _towerSpawnPoints;
        private SpawnPoints.SpawnPoints _airSpawnPoints;
        private SpawnPoints.SpawnPoints _resourceStealSpawnPoints;
        internal readonly UsedSpawnPoints UsedSpawnPoints;
        private bool _spawnPointsReseted;

        private int _spawned;
        /// <summary>
        /// Set by SetUnitToSpawn while _spawned is 0, so it is rewritten on every call until
        /// OnSpawnUnit counts the first spawn.
        /// </summary>
        internal FVector FirstUsedSpawnPoint;

        public SpawnController(FightInfo fightInfo)
        {
            FightInfo = fightInfo;
            UsedSpawnPoints = new UsedSpawnPoints(fightInfo);
            AliveUnits = 0;
            _defendersWeight = 0;
        }

        public bool CanSpawnUnit
        {
            get { return !_spawnBlocked && _delay < 0; }
        }

        public bool CanSpawnSpell
        {
            get { return _delay < 0; }
        }

        public int AliveUnits { get; private set; }

        private UnitRole CurrentUnitRole
        {
            get
            {
                var unitInfo = SpawnObjectInfo as UnitInfo;
                return unitInfo != null ? unitInfo.Role : UnitRole.None;
            }
        }

        /// <summary>
        /// The current unit's GetWave as a delegate, or null for spells. The lazy point sets
        /// capture whatever value holds when they are first built.
        /// </summary>
        protected Func<FVector, int> GetWaveForCurrentUnit
        {
            get
            {
                var unitInfo = SpawnObjectInfo as UnitInfo;
                return unitInfo != null ? unitInfo.GetWave : null;
            }
        }

        private SpawnPoints.SpawnPoints TowerSpawnPoints
        {
            get
            {
                if (_towerSpawnPoints == null)
                {
                    // Stealer bots reuse air points for their tower set.
                    var points =
                        FightInfo.Type != BotType.Stealer
                            ? FightInfo.SpawnPointsGetter.TowerDestroyersPoints(4)
                            : FightInfo.SpawnPointsGetter.AirPoints();
                    FilterPoints(points);
                    _towerSpawnPoints = new DefendersSpawnPoints(points, FightInfo, GetWaveForCurrentUnit,
                        FightInfo.UseFarSpawnPoints ? ExpandType.Far : ExpandType.MiddleFar);
                }
                return _towerSpawnPoints;
            }
        }

        private SpawnPoints.SpawnPoints AirSpawnPoints
        {
            get
            {
                if (_airSpawnPoints == null)
                {
                    var points = FightInfo.SpawnPointsGetter.AirPoints();
                    FilterPoints(points);
                    _airSpawnPoints = new AirSpawnPoints(points, FightInfo, GetWaveForCurrentUnit,
                        FightInfo.UseFarSpawnPoints ? ExpandType.Far : ExpandType.Middle);
                }
                return _airSpawnPoints;
            }
        }

        private SpawnPoints.SpawnPoints ResourceStealSpawnPoints
        {
            get
            {
                if (_resourceStealSpawnPoints == null)
                {
                    var points = FightInfo.SpawnPointsGetter.ResourcesAttackPoints(false);
                    FilterPoints(points);
                    _resourceStealSpawnPoints = new ResourceSpawnPoints(points, FightInfo, GetWaveForCurrentUnit,
                        ExpandType.Wide);
                }
                return _resourceStealSpawnPoints;
            }
        }

        private IRandom Random
        {
            get { return FightInfo.Random; }
        }

        /// <summary>
        /// With TotalWeight 100, this and the next two properties give 40, 20 and 80.
        /// </summary>
        private int BlockingAliveUnitsWeight
        {
            get { return FightInfo.TotalWeight*2/5; }
        }

        private int AirBlockingAliveUnitsWeight
        {
            get { return FightInfo.TotalWeight/5; }
        }

        private int TowAtkersWeight
        {
            get { return FightInfo.TotalWeight*4/5; }
        }

        internal bool HasAliveDefenders
        {
            get { return _aliveUnitsWeight >= BlockingAliveUnitsWeight; }
        }

        /// <summary>
        /// Stealers are held back while the count of air units is nonzero and at least the air
        /// tower weight, unless land towers are gone. Otherwise they wait until alive weight drops
        /// below the blocking share or AliveBuildingsCoef falls under 400. Air tower attackers wait
        /// until anti-air towers are destroyed or alive weight drops below the air share. Every
        /// other role may always spawn.
        /// </summary>
        private bool CanSpawnUnitOfRole(UnitRole role)
        {
            if (role == UnitRole.ResourceStealer)
            {
                if (_aliveAirUnits > 0 && _aliveAirUnits >= FightInfo.Towers.AirTowersWeight())
                {
                    return FightInfo.Towers.LandTowersDestroyed();
                }
                return !HasAliveDefenders || FightInfo.Towers.AliveBuildingsCoef < 400;
            }
            return role != UnitRole.TowerAtackerAir || FightInfo.Towers.AntiAirTowersDestroyed() ||
                   _aliveUnitsWeight < AirBlockingAliveUnitsWeight;
        }

        private void FilterPoints(PointsCollection points)
        {
            // Before the first spawn there is no reference point to filter by.
            if (_spawned == 0)
            {
                return;
            }
            if (FightInfo.OneSideAttack)
            {
                points.Filter(FirstUsedSpawnPoint.ToVector(), FilterDistanceSqr);
            }
            else if (FightInfo.Type == BotType.Stealer)
            {
                points.Filter(FirstUsedSpawnPoint.ToVector(), 400);
            }
        }

        public void OnBuildingDestroyed()
        {
            if (_spawnBlocked && CanSpawnUnitOfRole(CurrentUnitRole))
            {
                _delay = Random.Next(10);
                _spawnBlocked = false;
            }

            // Once per controller, when AliveBuildingsCoef reaches 500 or less, the air and tower
            // point sets are dropped so that their getters rebuild them from fresh points on next
            // access.
            if (!_spawnPointsReseted && FightInfo.Towers.AliveBuildingsCoef <= 500)
            {
                _airSpawnPoints = null;
                _towerSpawnPoints = null;
                _spawnPointsReseted = true;
            }
        }

        /// <summary>
        /// Undoes OnSpawnUnit's counters. If the current role can now spawn, it unblocks with a
        /// Random.Next(5, 25) delay. If instead the field has emptied while more than 50 ticks of
        /// delay remain, the delay is cut to that same range.
        /// </summary>
        public void OnUnitKilled(BattleUnit u)
        {
            _aliveUnitsWeight -= u.Description.Weight;
            AliveUnits--;
            if (u.Description.Id.Air())
            {
                _aliveAirUnits--;
            }
            if (_spawnBlocked && CanSpawnUnitOfRole(CurrentUnitRole))
            {
                _delay = Random.Next(5, FilterDistanceSqr);
                _spawnBlocked = false;
            }
            else if (AliveUnits == 0 && _delay > 50)
            {
                _delay = Random.Next(5, FilterDistanceSqr);
            }
        }

        /// <summary>
        /// nextUnitDelay replaces the delay SetUnitToSpawn computed. Tower attacker groups are
        /// recorded in UsedSpawnPoints so later units can follow them; stealer bots record every
        /// unit's group.
        /// </summary>
        public void OnSpawnUnit(FVector p, PointsGroupRounding group, UnitInfo unit, int weight, int nextUnitDelay)
        {
            _delay = nextUnitDelay;
            _aliveUnitsWeight += weight;
            AliveUnits++;
            if (unit.Air)
            {
                _aliveAirUnits++;
            }
            _spawned++;
            if (unit.Role == UnitRole.TowerAtacker)
            {
                _defendersWeight += weight;
                UsedSpawnPoints.AddPointsGroup(group, p);
            }
            else if (FightInfo.Type == BotType.Stealer)
            {
                UsedSpawnPoints.AddPointsGroup(group, p);
            }
        }

        public void OnSpawnSpell(FVector p, SpellInfo spell)
        {
            _delay = Random.Next(1, 3);
        }

        /// <summary>
        /// When the attack is not a robot attack and the unit is the resource stealer, the wait is
        /// Random.Next(20, 100) whenever Random.Next(5) &lt; 1. Every other switch waits
        /// Random.Next(20, 30).
        /// </summary>
        public void OnChangeSpawnPoint(int unit)
        {
            if (!FightInfo.RobotAttack && unit == FightInfo.ResourcesStealer && Random.Next(5) < 1)
            {
                _delay = Random.Next(20, 100);
            }
            else
            {
                _delay = Random.Next(20, 30);
            }
        }

        /// <summary>
        /// Needs defender weight above two thirds of the tower attacker share, then a random draw.
        /// With TotalWeight 100 the share is 80 and the floor is 53; at _defendersWeight 60 it
        /// succeeds only if Random.Next(60) + 30 &gt; 80. The draw happens only when the first test
        /// passes.
        /// </summary>
        private bool RollStealerRole()
        {
            return _defendersWeight > TowAtkersWeight*2/3 &&
                   Random.Next(_defendersWeight) + _defendersWeight/2 > TowAtkersWeight;
        }

        /// <summary>
        /// Maps a unit id to its role; ids not listed become tower attackers. Some branches call
        /// RollStealerRole, which draws from the shared Random and so shifts every later draw.
        /// </summary>
        public UnitRole Role(int unit)
        {
            switch (unit)
            {
                case 4:
                    return UnitRole.ResourceStealer;
                case 2:
                case 7:
                    return (FightInfo.ResourcesStealer == unit && FightInfo.TowerAttacker != unit) ||
                           RollStealerRole()
                        ? UnitRole.ResourceStealer
                        : UnitRole.TowerAtacker;
                case 1:
                case 10:
                case 12:
                case 13:
                case 14:
                case 16:
                    // Once tower attackers already exceed their share, these ids always steal.
                    if (_defendersWeight > TowAtkersWeight)
                    {
                        return UnitRole.ResourceStealer;
                    }
                    if (unit == FightInfo.ResourcesStealer && RollStealerRole())
                    {
                        return UnitRole.ResourceStealer;
                    }
                    return UnitRole.TowerAtacker;
                case 3:
                    return UnitRole.TowerAtacker;
                case 5:
                    return UnitRole.WallAtacker;
                case 8:
                    return _defendersWeight > TowAtkersWeight ? UnitRole.ResourceStealer : UnitRole.TowerAtacker;
                case 6:
                case 9:
                case 15:
                    return UnitRole.TowerAtackerAir;
                default:
                    return UnitRole.TowerAtacker;
            }
        }

        public static bool CanStealResources(int unit)
        {
            switch (unit)
            {
                case 1:
                case 2:
                case 4:
                case 7:
                case 8:
                case 12:
                case 13:
                case 14:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Fallback chain used when the chosen set has no groups. Reading each property builds and
        /// caches that set as a side effect. The last resort is a new, uncached set built from
        /// resource attack points with no wave function.
        /// </summary>
        protected SpawnPoints.SpawnPoints GetNotEmptySpawnPoints()
        {
            if (UsedSpawnPoints != null && UsedSpawnPoints.HasGroups)
            {
                return UsedSpawnPoints;
            }
            if (TowerSpawnPoints != null && TowerSpawnPoints.HasGroups)
            {
                return TowerSpawnPoints;
            }
            if (AirSpawnPoints != null && AirSpawnPoints.HasGroups)
            {
                return AirSpawnPoints;
            }
            if (ResourceStealSpawnPoints != null && ResourceStealSpawnPoints.HasGroups)
            {
                return ResourceStealSpawnPoints;
            }
            var points = FightInfo.SpawnPointsGetter.ResourcesAttackPoints(false);
            return new SimpleSpawnPoints(points, FightInfo, FightInfo.HqPos, null, ExpandType.None);
        }

        protected virtual SpawnPoints.SpawnPoints GetSpawnPoints(UnitInfo unit)
        {
            var role = unit.Role;
            if (role == UnitRole.TowerAtackerAir)
            {
                return AirSpawnPoints;
            }
            if (role == UnitRole.TowerAtacker)
            {
                if (AliveUnits > 0 && UsedSpawnPoints.HasGroups)
                {
                    // The reuse chance grows with the unit's index in DefenceAttackersPriority:
                    // index 2 gives a bound of 3, so Random.Next(5) results of 0 to 2 reuse. An id
                    // missing from the list gives IndexOf -1 and a bound of 0.
                    if (Random.Next(5) < Array.IndexOf(FightInfo.Priorities.DefenceAttackersPriority, unit.DescId) + 1)
                    {
                        return UsedSpawnPoints;
                    }
                }
                return TowerSpawnPoints;
            }
            // Stealers and other roles follow recorded groups first, then fall back to the
            // resource steal set.
            return UsedSpawnPoints.HasGroups ? UsedSpawnPoints : ResourceStealSpawnPoints;
        }

        private int NextUnitDelay(int unit, UnitRole role, UnitRole prevRole)
        {
            // The first unit, or one that follows a spell (whose role reads as None), waits only
            // 1.
            if (prevRole == UnitRole.None)
            {
                return 1;
            }
            int d1;
            int d2;
            // The checks run in order, so unit 5 keeps its Random.Next(30, 60) bounds even when
            // the role repeats.
            if (unit == 5)
            {
                d1 = 30;
                d2 = 60;
            }
            else if (prevRole == role)
            {
                d1 = 50;
                d2 = 150;
            }
            else if (FightInfo.RobotAttack)
            {
                d1 = 50;
                d2 = 250;
            }
            else if (FightInfo.Type == BotType.Stealer)
            {
                d1 = 30;
                d2 = 80;
            }
            else
            {
                d1 = 50;
                d2 = 500;
            }
            return Random.Next(d1, d2);
        }

        public void SetUnitToSpawn(UnitInfo unit, out bool targetInsideWalls)
        {
            // Read before SpawnObjectInfo is replaced. The new object and its role must be set
            // before GetSpawnPoints, because it and the lazy point getters read them.
            var prevRole = CurrentUnitRole;
            SpawnObjectInfo = unit;
            unit.Role = Role(unit.DescId);

            var spawnPoints = GetSpawnPoints(unit);
            if (!spawnPoints.HasGroups)
            {
                spawnPoints = GetNotEmptySpawnPoints();
            }
            var p = spawnPoints.Prepare();

            // _spawned rises only in OnSpawnUnit, so until then each call records its prepared
            // point as the first one. One-side attacks narrow the set to points near it.
            if (_spawned == 0)
            {
                FirstUsedSpawnPoint = p;
                if (FightInfo.OneSideAttack)
                {
                    spawnPoints.FilterPoints(FirstUsedSpawnPoint, FilterDistanceSqr);
                }
            }
            unit.SpawnPoints = spawnPoints;

            // A bot not flagged WeakBot and not a stealer may block spawning when the role cannot
            // spawn yet, with a Random.Next(4) < 3 chance. This happens at most once per
            // controller, guarded by _awaited. OnUnitKilled or OnBuildingDestroyed lifts the
            // block.
            _delay = NextUnitDelay(unit.DescId, unit.Role, prevRole);
            if (!FightInfo.WeakBot &&
                FightInfo.Type != BotType.Stealer &&
                !_awaited &&
                !CanSpawnUnitOfRole(unit.Role) &&
                Random.Next(4) < 3)
            {
                _spawnBlocked = true;
                _awaited = true;
            }

            // Without PosWeight the weight is -1, so the target counts as outside the walls; a
            // weight of 5 or more counts as inside.
            var weight = unit.PosWeight != null ? unit.PosWeight(p) : -1;
            targetInsideWalls = weight >= 5;
        }

        public void SetSpellToSpawn(SpellInfo spell)
        {
            // Replacing the unit with a spell makes CurrentUnitRole None and the wave function
            // null for anything built next.
            SpawnObjectInfo = spell;
            _delay = Random.Next(5, 10);
        }

        public void Update()
        {
            // Decrements without a floor; CanSpawnUnit and CanSpawnSpell only check that the value
            // is negative.
            _delay--;
        }
    }
}
