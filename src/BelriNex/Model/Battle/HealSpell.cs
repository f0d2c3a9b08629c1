/*
 * A healing area that lasts for the level's duration. Every second 50 ms tick it applies negative
 * damage to attacker units inside the radius, splitting the level's Damage into Duration·10
 * pulses. Example: Damage 200 over 2 s is 40 ticks, which gives 20 pulses of 10 each, 200 in
 * total.
 */
using System.Linq;
using Common.Geometry;
using BelriNex.Model.Config;

namespace BelriNex.Model.Battle
{
    public class HealSpell : BattleSpell
    {
        private int _timeLeft;
        private int _period;

        public HealSpell(Battle battle, int description, int level, FVector pos)
            : base(battle, description, level, pos)
        {
            _timeLeft = (int)(Description.Level(level).Duration.TotalMilliseconds);
            _period = 0;
        }

        public override void Tick(int tick)
        {
            _period -= 50;
            if (_period < 0)
            {
                _period += 100;
                Battle.Explode(null, Battle.Objs.IterateAttackerUnits().Cast<LiveBattleObject>(),
                    Position, Description.Radius,
                    o =>
                    {
                        var lvl = Description.Level(Level);
                        return -(int) (lvl.Damage/(lvl.Duration.TotalSeconds*10));
                    });
            }
            _timeLeft -= 50;
            if (_timeLeft <= 0)
                Battle.Objs.Remove(this);
        }
    }
}
