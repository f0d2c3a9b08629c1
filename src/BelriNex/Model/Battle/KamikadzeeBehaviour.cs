using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Battle.pathf;

namespace BelriNex.Model.Battle
{
    /// <summary>
    /// Behaviour for units that walk to a building and blow themselves up there. The navigator
    /// picks both the target and the waypoints. The behaviour keeps each building's
    /// TargetedByWallBombers count in step: it decrements the old target, increments the new one,
    /// and decrements again on death. Once an attack has begun it is carried through. When it
    /// completes, the unit hits itself for 1000000 to die. Its bullet explodes at the unit's own
    /// position.
    /// </summary>
    internal class KamikadzeeBehaviour : UnitBehaviour
    {
        private readonly UnitNavigatorKamikadzee _nav;

        public KamikadzeeBehaviour(BattleUnit unit) : base(unit)
        {
            if (Unit.Battle != null)
                _nav = new UnitNavigatorKamikadzee(unit.Battle);
            Unit.WayPoints = new System.Collections.Generic.List<FVector>();
            MakePath(true);
        }

        private void MakePath(bool wideSearch)
        {
            int target;
            // The wide search passes 20 instead of 10 to MakeWay; only the constructor asks for
            // it.
            _nav.MakeWay(Unit.Position, wideSearch ? 20 : 10, Unit.WayPoints, out target);
            Unit.CurrentWayPoint = 0;
            // If no target is found, the old target and its counter are left unchanged.
            if (target != 0)
            {
                Destpoint = Unit.WayPoints.GetOrLast(1);
                var building = Unit.Battle.Objs.Building(target);
                var prevBuilding = Target as BattleBuilding;
                if (prevBuilding != null)
                    prevBuilding.TargetedByWallBombers--;
                SetTarget(building);
                prevBuilding = Target as BattleBuilding;
                if (prevBuilding != null)
                    prevBuilding.TargetedByWallBombers++;
            }
        }

        public override void Death()
        {
            var prevBuilding = Target as BattleBuilding;
            if (prevBuilding != null)
                prevBuilding.TargetedByWallBombers--;
            base.Death();
        }

        protected override void Move(int tick)
        {
            // An attack in progress is finished before the target is checked, even if the target
            // has died in the meantime.
            if (StartAttack > 0)
            {
                AttackTarget(tick);            
                // self-destroy after attack
                if (StartAttack == 0)
                    Object.Hit(1000000);
                return;
            }
            if (CheckTarget())
            {
                MakePath(false);
                return;
            }
            if (Target == null) // means nowhere to go
                return;

            // The unit attacks once it is within model range plus 128 raw units of the target's
            // centre.
            if ((Unit.Position - Target.Position).Magnitude256Bad() < Unit.Description.ModelRange.RawValue + 128)
                InAttackPoint(tick);
            else
                MoveByWay(tick);
        }

        /// <summary>
        /// Unlike the base bullet, the explosion is always centred on the bomber itself.
        /// </summary>
        protected override Bullet MakeBullet()
        {
            return new Bullet
            {
                Battle = Object.Battle,
                ShooterUnit = Object,
                ShooterDesc = ShooterDesc,
                CalcDamage = CalcDamage,
                Position = Object.Position,
                Targets = DamageTargets,
                Target = new Explosion(Object.Battle, Unit.Position, ShooterDesc.ModelSplashRange, ShooterDesc.BulletType),
                TargetPos = Unit.Position
            };
        }
    }
}
