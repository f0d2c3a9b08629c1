/*
 * Behaviour for a one-shot trap building. Each tick it uses the cached pickup to look for attacker
 * units within activation range whose receive bits match the trap's damage bits. Every candidate
 * scores 0, so the first one found is taken. Once a wind-up starts, the trap is Visible and
 * finishes the attack without rechecking the target. It then marks itself and hits itself for 1000
 * on the next tick. The bullet explodes at the target for targeting traps, otherwise at the trap
 * itself.
 */
using System;
using System.Collections.Generic;
using Common.Geometry;
using BelriNex.Model.Config;

namespace BelriNex.Model.Battle
{
    internal class TrapBehaviour : TargetingBehaviour
    {
        private readonly BattleBuilding _building;
        private readonly TrapLevel _level;
        private bool _killSelf;

        public TrapBehaviour(BattleBuilding building)
            : base(building, ((TrapLevel) building.LevelDescription).ShooterDesc)
        {
            _building = building;
            _level = (TrapLevel) building.LevelDescription;
        }

        public bool Visible
        {
            get { return StartAttack > 0; }
        }

        /// <summary>
        /// The trap counts as activated once it has begun attacking, is marked to die, or is
        /// already destroyed.
        /// </summary>
        public bool Activated
        {
            get { return Visible || _killSelf || !Object.Alive; }
        }

        protected override FInt PickupRange()
        {
            return _level.ActivationRange;
        }

        protected override int PickupDistance(LiveBattleObject victim, FInt sdist)
        {
            return 0;
        }

        public override IEnumerable<LiveBattleObject> AimTargets()
        {
            foreach (var unit in _building.Battle.Objs.IterateAttackerUnits())
                if ((_level.ShooterDesc.DamageBits & unit.Description.ReceiveDamageBits) != 0)
                    yield return unit;
        }

        public override IEnumerable<LiveBattleObject> DamageTargets()
        {
            return AimTargets();
        }

        public override bool TargetInRange(LiveBattleObject target)
        {
            var d = target.Position.SDistanceTo(_building.Position);
            return d <= _level.ActivationSRange;
        }

        public override void Tick(int tick)
        {
            if (_killSelf)
            {
                Object.Hit(1000); // just destroy
                return;
            }
            if (Visible)
            {
                AttackTarget(tick);
                if (StartAttack == 0) // attack is over
                    _killSelf = true;
                return;
            }
            var target = PickupTarget(true);
            if (target != null)
            {
                SetTarget(target);
                // The wind-up starts in the detection tick when the cooldown allows it, which
                // makes the trap Visible.
                AttackTarget(tick);
            }
        }

        protected override Bullet MakeBullet()
        {
            var targetPos = ShooterDesc.Targeting ? Target.Position : Object.Position;
            return new Bullet
            {
                Battle = Object.Battle,
                ShooterUnit = Object,
                ShooterDesc = ShooterDesc,
                CalcDamage = CalcDamage,
                Position = Object.Position,
                Targets = DamageTargets,
                Target = new Explosion(Object.Battle, targetPos, ShooterDesc.ModelSplashRange, ShooterDesc.BulletType),
                TargetPos = targetPos
            };
        }
    }
}
