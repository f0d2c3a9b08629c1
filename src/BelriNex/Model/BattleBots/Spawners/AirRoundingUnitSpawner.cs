/*
 * Smooth spawner for air units that starts with a spawn-point step of 70 and re-chooses the step
 * on each spawn-point reset: 50 inside sniper or air tower range and 20 elsewhere.
 */
using Common.Geometry;

namespace BelriNex.Model.BattleBots.Spawners
{
    internal class AirRoundingUnitSpawner : SmoothUnitSpawner
    {
        public AirRoundingUnitSpawner(SpawnController spawnController, FightInfo fightInfo, UnitInfo unitInfo, int left)
            : base(spawnController, fightInfo, unitInfo, left)
        {
            Unit.SpawnPoints.ResetStep(70);
        }

        protected override void OnResetSpawnPoint(FVector pos)
        {
            // The base call runs first so the row count and minimum pack size are reset before the
            // step changes.
            base.OnResetSpawnPoint(pos);
            Unit.SpawnPoints.ResetStep(FightInfo.Towers.InSniperAndAirTowersRange(pos)
                ? 50
                : 20);
        }
    }
}
