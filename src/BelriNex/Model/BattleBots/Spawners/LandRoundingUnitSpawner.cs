/*
 * Smooth spawner for land units whose spawn-point step starts at 70, or at 200 for a weak bot. The
 * step is chosen again each time the spawn point is reset.
 */
using Common.Geometry;
using Common.Nexus;

namespace BelriNex.Model.BattleBots.Spawners
{
    internal class LandRoundingUnitSpawner : SmoothUnitSpawner
    {
        public LandRoundingUnitSpawner(SpawnController spawnController, FightInfo fightInfo, UnitInfo unitInfo, int left)
            : base(spawnController, fightInfo, unitInfo, left)
        {
            Unit.SpawnPoints.ResetStep(!fightInfo.WeakBot ? 70 : 200);
        }

        protected override void OnResetSpawnPoint(FVector pos)
        {
            base.OnResetSpawnPoint(pos);
            bool inSplash = FightInfo.Towers.InSplashTowerRange(pos);
            // A weak bot always uses 200. Small land units use 200 when the point is in splash
            // tower range or when the random roll comes out below 1, and 80 otherwise. All other
            // units use 80.
            int pointsStep = FightInfo.WeakBot
                ? 200
                : Unit.SmallLand
                    ? (inSplash || RandomUtils.Next(FightInfo.Random, 3) < 1)
                        ? 200
                        : 80
                    : 80;
            Unit.SpawnPoints.ResetStep(pointsStep);
        }
    }
}
