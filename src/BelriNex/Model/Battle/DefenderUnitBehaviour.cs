/*
 * Per-tick movement for a defending unit. When CheckTarget returns true, or no target is found,
 * the unit is paralysed for a random span and the target is flagged invalid. A target is picked
 * again when it was flagged invalid, or when more than 40 ticks have passed since the last search
 * and no attack has started. With a target, the unit approaches it until within range and then
 * attacks.
 */
namespace BelriNex.Model.Battle
{
    using System.Collections.Generic;
    using global::Common.Geometry;

    internal class DefenderUnitBehaviour : UnitBehaviour
    {
        private bool _invalidTarget;
        private int _lastSearch;

        public DefenderUnitBehaviour(BattleUnit unit) : base(unit)
        { }

        protected override void Move(int tick)
        {
            if(CheckTarget())
            {
                Paralize = Unit.Battle.Random.Next(100, 400);
                _invalidTarget = true;
                return;
            }            
            if(_invalidTarget || (StartAttack == 0 && tick - _lastSearch > 40))
            {
                _lastSearch = tick;
                _invalidTarget = false;
                var newTarget = PickupTarget(false);
                SetTarget(newTarget);
            }
            if(Target == null)
            {
                Paralize = Unit.Battle.Random.Next(100, 200);
                _invalidTarget = true;
                return;
            }
            if(Target != null)
            {
                Destpoint = Target.Position;
                var d = Unit.Position.SDistanceTo256(Destpoint);
                var r = Unit.Description.ModelRange.RawValue;
                if(StartAttack > 0)
                {
                    // Once an attack has started the range grows by 20%, so a target drifting
                    // slightly out keeps being attacked. For example, raw range 1000 becomes 1200,
                    // and its square, 1440000, is compared with the squared distance d.
                    r = (r * 12 / 10);
                }
                r *= r;
                var far = d > r;
                if(far)
                {
                    ApproachTarget(Destpoint);
                }
                else
                {
                    InAttackPoint(tick);
                }
            }
        }

        public override IEnumerable<LiveBattleObject> AimTargets()
        {
            return UnitBehaviourUtils.DamageTargets(Unit.Description, Unit.Battle, Unit.Side);
        }

        protected override int PickupDistance(LiveBattleObject victim, FInt sdist)
        {
            return sdist.RawValue;
        }
    }
}
