/*
 * A delayed area spell. It counts the configured hit time down by 50 ms per tick, then deals the
 * level's damage once to every visible defender within the radius and removes itself.
 */
using Common.Geometry;
using BelriNex.Model.Config;

namespace BelriNex.Model.Battle
{
    public class ExplosionSpell : BattleSpell
    {
        private int _prepareLeft;

        public ExplosionSpell(Battle battle, int description, int level, FVector pos)
            : base(battle, description, level, pos)
        {
            _prepareLeft = Description.HitTime;
        }

        public override void Tick(int tick)
        {
            _prepareLeft -= 50;
            if (_prepareLeft <= 0)
            {
                Battle.Explode(null, Battle.Objs.IterateVisibleDefenders(),
                    Position, Description.Radius, o => Description.Level(Level).Damage);
                Battle.Objs.Remove(this);
            }
        }
    }
}
