/*
 * Unit spawner with no pacing of its own: each Update spawns one unit while any are left and the
 * spawn controller allows it.
 */
namespace BelriNex.Model.BattleBots.Spawners
{
    internal class SimpleUnitSpawner : UnitSpawner
    {
        public SimpleUnitSpawner(FightInfo fightInfo, SpawnController spawnController, UnitInfo unitInfo, int left)
            : base(fightInfo, spawnController, unitInfo, left)
        {
        }

        public override void Update()
        {
            if (Done || !SpawnController.CanSpawnUnit)
                return;

            Spawn();
        }
    }
}
