/*
 * Root of every spawner: it holds the fight info, the spawn controller and the Left count, leaves
 * Spawn and Update to subclasses, and reports Done once Left drops to zero or below.
 */
namespace BelriNex.Model.BattleBots.Spawners
{
    internal abstract class Spawner
    {
        protected readonly FightInfo FightInfo;
        protected int Left;
        protected readonly SpawnController SpawnController;

        protected abstract bool Spawn();

        public abstract void Update();

        protected Spawner(FightInfo fightInfo, SpawnController spawnController, int left)
        {
            FightInfo = fightInfo;
            Left = left;
            SpawnController = spawnController;
        }

        public virtual bool Done { get { return Left <= 0; } }
    }
}
