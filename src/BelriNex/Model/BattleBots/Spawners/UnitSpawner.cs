/*
 * Base class for spawners that place units. It registers OnResetSpawnPoint and the unit's wave
 * lookup with the unit's spawn points, takes the next position from them, and spawns the unit
 * there. Each success is reported to the spawn controller together with the delay before the next
 * unit. SpawnedInRow counts successful spawns since the last spawn-point reset.
 */
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Battle;
using BelriNex.Model.BattleBots.SpawnPoints;
using BelriNex.Model.Types;

namespace BelriNex.Model.BattleBots.Spawners
{
    internal abstract class UnitSpawner : Spawner
    {
        protected readonly UnitInfo Unit;
        protected int SpawnedInRow;

        protected UnitSpawner(FightInfo fightInfo, SpawnController spawnController, UnitInfo unitInfo, int left)
            : base(fightInfo, spawnController, left)
        {
            Unit = unitInfo;
            Unit.SpawnPoints.Init(OnResetSpawnPoint, Unit.GetWave);
        }

        protected override bool Spawn()
        {
            PointsGroupRounding pointsGroup;
            FVector pos;
            if (!Unit.SpawnPoints.TryGetNextPos(out pos, out pointsGroup))
                return false;

            var res = Unit.Spawn(pos + FVector.Half);
            if (res == BattleActionResult.Ok)
            {
                // Counts change only on success; a refused spawn returns false with Left and
                // SpawnedInRow unchanged.
                --Left;
                ++SpawnedInRow;
                SpawnController.OnSpawnUnit(pos, pointsGroup, Unit, Unit.Weight, NextUnitDelay());
                FightInfo.LogSpawnUnit(Unit.DescId, pos);
                return true;
            }
            return false;
        }

        protected virtual int NextUnitDelay()
        {
            // The first three units of a row get the longer Next(3, 5) delay. Later ones get
            // Next(1, 3), or a fixed 1 when the bot type is Stealer.
            return SpawnedInRow >= 3
                ? FightInfo.Type != BotType.Stealer ? Random.Next(1, 3) : 1
                : Random.Next(3, 5);
        }

        /// <summary>
        /// Resetting the row count here restarts pack logic and delays at each new spawn point.
        /// </summary>
        protected virtual void OnResetSpawnPoint(FVector pos)
        {
            SpawnedInRow = 0;
            SpawnController.OnChangeSpawnPoint(Unit.DescId);
        }
    }
}
