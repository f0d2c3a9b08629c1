/*
 * Base for battle objects that have hit points. Alive means HitPoints above zero. Hit clamps the
 * new value into 0..MaxHitPoints, so negative damage heals only up to the maximum. Death runs when
 * a hit brings the object to zero, and hits on a dead object are ignored. Ticks are passed on to
 * the behaviour if one is set.
 */
using System.Text;
using Common.Nexus;
using BelriNex.Model.Config;

namespace BelriNex.Model.Battle
{
    public abstract class LiveBattleObject : BattleObject
    {
        public abstract int MaxHitPoints { get; }

        protected LiveBattleObject()
        {
        }

        public int HitPoints { get; protected set; }

        public override bool Alive
        {
            get { return HitPoints > 0; }
        }

        public IBattleBehaviour Behaviour { get; protected set; }

        public override void Hit(int value)
        {
            if (!Alive)
                return;
            // Защита от инкровов
            HitPoints = MathUtils.Clamp(HitPoints - value, 0, MaxHitPoints);
            if(!Alive)
                Death();
        }

        protected abstract void Death();

        public override void Tick(int tick)
        {
            if (Behaviour != null)
                Behaviour.Tick(tick);
        }

        protected override void AppendFields(StringBuilder builder)
        {
            base.AppendFields(builder);
            builder.Append(",hp=").Append(HitPoints);
        }
    }
}
