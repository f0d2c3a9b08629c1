/*
 * Movement for flying units that shoot or heal. Each unit gets its own attack range: the model
 * range plus a random 0–199 raw units. As a result, units stop at slightly different distances
 * around a target. Each move drops a dead or out-of-range target, picks a new one, and flies
 * toward the target's nearest edge until inside that range. It then holds position and attacks.
 * Healers aim at damage targets, accept only other units below full health, and drop the target
 * after each finished attack so that a new one is chosen.
 */
using System.Collections.Generic;
using BelriNex.Model.Config;

namespace BelriNex.Model.Battle
{
    internal class FlyingUnitBehaviour : FlyingUnitBehaviourBase
    {
        private readonly int _randomizedSRange;

        public FlyingUnitBehaviour(BattleUnit unit) : base(unit)
        {
          
            // фактически распределим по окружности бойцов, идущих в атаку
            var rnd = unit.Battle.Random.Next(0, 200);
            _randomizedSRange = Unit.Description.ModelRange.RawValue + rnd;
            // The range is squared so it can be compared directly with the squared distance in
            // Move. For example, 300 + 100 gives 160000.
            _randomizedSRange *= _randomizedSRange;
        }

        protected override void Move(int tick)
        {
            if (CheckTarget())
            {
                if (!Unit.Description.IsHealer())
                    Paralize = Unit.Battle.Random.Next(0, 450);
                return;
            }
            if (Target == null) 
                SetTarget(PickupTarget());
            if (Target != null)
            {
                var closest = TargetingBehaviour.GetClosestPoint(Unit.Position, Target, false);
                int dist = (Unit.Position - closest).SMagnitude256;
                var inAttackZone = dist <= _randomizedSRange;

                // Inside the zone the destination is the unit's own position, so it stops where it
                // is.
                var target = inAttackZone ? Unit.Position : closest;
                Destpoint = target;

                if (!inAttackZone)
                    ApproachTarget(target );
                else
                {
                    InAttackPoint(tick);
                    if (Unit.Description.IsHealer() && StartAttack == 0)
                    {
                        SetTarget((LiveBattleObject) null);
                    }
                }
            }
        }

        public override IEnumerable<LiveBattleObject> AimTargets()
        {
            return Unit.Description.IsHealer() ? DamageTargets() : base.AimTargets();
        }

        public override bool TargetInRange(LiveBattleObject target)
        {
            // Исцеляем не себя и только тех, кому плохо
            return !Unit.Description.IsHealer() ||
                (target != Unit && target.HitPoints < target.MaxHitPoints);
        }
    }
}
