/*
 * Movement for flying melee units. When a target is set, the unit picks a random attack point near
 * the target's centre, scattered by half the target width minus 256 raw units (clamped to 0–400),
 * so that attackers spread around it. Each move re-picks a target when needed, flies to that point
 * and attacks once close enough.
 */
using Common.Geometry;
using Common.Nexus;

namespace BelriNex.Model.Battle
{
    internal class FlyingMeleeUnitBehaviour : FlyingUnitBehaviourBase
    {
        public FlyingMeleeUnitBehaviour(BattleUnit unit) : base(unit)
        {
        }

        public override void SetTarget(LiveBattleObject target)
        {
            base.SetTarget(target);
            if (target != null)
                Destpoint = Target.Position.Rand(FInt.FromRaw(MathUtils.Clamp(target.Size.Width.RawValue/2 - 256, 0, 400)), Unit.Battle.Random);
        }

        protected override void Move(int tick)
        {
            if (CheckTarget())
            {
                Paralize = Unit.Battle.Random.Next(0, 450);
                return;
            }
            if (Target == null)
                SetTarget(PickupTarget());
            if (Target != null)
            {
                var dist = Unit.Position.SDistanceTo256(Destpoint);
                // Example: a target 2048 raw wide gives 768, which is clamped to 512, so the
                // attack zone is a squared distance of 262144.
                int maxdist = MathUtils.Clamp(Target.Size.Width.RawValue/2 - 256, 128, 512);
                var inAttackZone = dist <= maxdist*maxdist;

                if (!inAttackZone)
                    ApproachTarget(Destpoint);
                else
                {
                    // The unit is inside the zone but still beyond 2500 squared units of its
                    // point, so it keeps closing in while attacking.
                    if (dist > 2500)
                        ApproachTarget(Destpoint);
                    InAttackPoint(tick);
                }
            }
        }
    }
}
