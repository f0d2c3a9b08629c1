/*
 * Shared base for flying units. A target is picked as soon as the behaviour is built, and the
 * destination is set to the target's centre. Candidates are ranked by the distance to their
 * nearest edge plus random jitter that grows with that distance, so distant units spread their
 * choices. Victims that fail TargetInRange score 32768.
 */
using Common.Geometry;

namespace BelriNex.Model.Battle
{
    internal abstract class FlyingUnitBehaviourBase : UnitBehaviour
    {
        protected FlyingUnitBehaviourBase(BattleUnit unit) : base(unit)
        {
            SetTarget(PickupTarget());
        }

        public override void SetTarget(LiveBattleObject target)
        {
            base.SetTarget(target);
            if (target != null)
                Destpoint = target.Position;
        }

        protected override int PickupDistance(LiveBattleObject victim, FInt sdist)
        {
            if (!TargetInRange(victim))
                return 32768;
            else
            {
                var delta = TargetingBehaviour.GetClosestDelta(Object.Position, victim, false);
                var dist = delta.Magnitude256Bad();
                if (dist > 2000)
                    dist += Object.Battle.Random.Next(0, 1624);
                else if (dist > 1000)
                    dist += Object.Battle.Random.Next(0, 1224);
                else if (dist > 200)
                    dist += Object.Battle.Random.Next(0, 768);
                return dist;
            }
        }
    }
}
