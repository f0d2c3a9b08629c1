/*
 * Base class for unit spawners that send units in packs and then move on to a new spawn-point
 * group. The constructor works out squared weights and two random flags once, and these decide how
 * likely a move is. Update spawns a unit and then resets the group if the spawn failed or
 * RollSpawnPoint asks for a move. Each spawn-point reset works out the minimum pack size again for
 * the new position.
 */
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.BattleBots.SpawnPoints;
using BelriNex.Model.Types;

namespace BelriNex.Model.BattleBots.Spawners
{
    internal abstract class SmoothUnitSpawner : UnitSpawner
    {
        private readonly int _unitWeightSqr;
        /// <summary>
        /// Total weight times itself plus this spawner's whole weight; for example, total 100, 10
        /// left and weight 2 give 100 * 120 = 12000.
        /// </summary>
        private readonly int _totalWeightSqr;
        private int _minUnitsInPack;

        private readonly bool _fractionSpawn;
        private readonly bool _fractionSpawnBlocked;

        protected SmoothUnitSpawner(SpawnController spawnController, FightInfo fightInfo, UnitInfo unitInfo, int left)
            : base(fightInfo, spawnController, unitInfo, left)
        {
            _unitWeightSqr = unitInfo.Weight * unitInfo.Weight;
            _totalWeightSqr = fightInfo.TotalWeight * (fightInfo.TotalWeight + left * unitInfo.Weight);

            // Early moves between points are enabled only for resource stealers against an
            // attacker with defenders, and then only on a random roll below 1.
            _fractionSpawn = FightInfo.AtackerHasDefenders && Unit.Role == UnitRole.ResourceStealer && RandomUtils.Next(FightInfo.Random, 3) < 1;
            // Weight-based moves are turned off when the attacker has no defenders, in robot
            // attacks, or on a random roll below 1.
            _fractionSpawnBlocked = !FightInfo.AtackerHasDefenders || FightInfo.RobotAttack || RandomUtils.Next(FightInfo.Random, 3) < 1;
        }

        public override void Update()
        {
            if (Done || !SpawnController.CanSpawnUnit)
                return;

            // A failed spawn (no position, or the unit was refused) also moves the spawner to a
            // new group, so it does not keep retrying a bad point.
            if (!Spawn() || RollSpawnPoint())
            {
                Unit.SpawnPoints.ResetGroup();
            }
        }

        /// <summary>
        /// Tower attackers with a PosWeight function take their pack size from the position, and
        /// wall attackers take it from the HQ level. Other units go by weight: above 5 gives 2,
        /// above 2 gives 3, and anything lighter gives 5.
        /// </summary>
        internal static int MinUnitsInPack(UnitInfo unit, FVector pos, int hqLevel)
        {
            if (unit.Role == UnitRole.TowerAtacker && unit.PosWeight != null)
                return unit.PosWeight(pos);

            if (unit.Role == UnitRole.WallAtacker)
                return MinBombersInPack(hqLevel);

            if (unit.Weight > 5)
                return 2;

            if (unit.Weight > 2)
                return 3;

            return 5;
        }

        protected override void OnResetSpawnPoint(FVector pos)
        {
            base.OnResetSpawnPoint(pos);
            _minUnitsInPack = MinUnitsInPack(Unit, pos, FightInfo.HqLevel);
        }

        protected bool RollSpawnPoint()
        {
            if (_fractionSpawn)
            {
                if (FightInfo.SafeSpawn || (Unit.Role == UnitRole.ResourceStealer && SpawnController.HasAliveDefenders))
                {
                    // The spawner moves unless the roll is 0, and the range widens as the row
                    // grows. After 1 unit the roll is taken from 3 values, so a move is already
                    // likely.
                    if (RandomUtils.Next(FightInfo.Random, SpawnedInRow + 2) > 0)
                    {
                        return true;
                    }
                }
            }

            if (!_fractionSpawnBlocked && SpawnedInRow > _minUnitsInPack && Left > _minUnitsInPack)
            {
                // A move happens when the roll falls below rowCount² · weight² · 2. With 4 in a
                // row and weight 2 that is 128 out of 12000 in the example above, and the chance
                // grows with the square of the row.
                int finalRes = RandomUtils.Next(FightInfo.Random, _totalWeightSqr);
                if (finalRes < SpawnedInRow * SpawnedInRow * _unitWeightSqr * 2)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Integer division by 3: HQ level 6 gives 4, and level 1 gives 0.
        /// </summary>
        public static int MinBombersInPack(int hqLevel)
        {
            return hqLevel * 2 / 3;
        }
    }
}
