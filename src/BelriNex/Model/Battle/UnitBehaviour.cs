/*
 * Moves and aims a battle unit each tick on top of TargetingBehaviour. Tick either lets a
 * paralysed unit drift or hands control to the subclass's Move. Move can use MoveByWay to walk the
 * unit's waypoints, ApproachTarget to step toward Destpoint, and InAttackPoint to attack once the
 * last waypoint or melee range is reached. Destpoint, LastV and LastNonZeroV carry state between
 * these calls and feed TargetPoint. Damage is the shooter damage, scaled for primary targets, and
 * targets come from UnitBehaviourUtils.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Config;

namespace BelriNex.Model.Battle {
    internal abstract class UnitBehaviour : TargetingBehaviour {
        public UnitBehaviour(BattleUnit unit) : base(unit, unit.LevelDescription.ShooterDesc) { }
        public bool NearTarget { get; protected set; }
        public BattleUnit Unit => (BattleUnit) Object;

        /// <summary>
        /// Falls back in order: Destpoint when it differs from the unit's position, then the
        /// target's position, then one last non-zero step ahead, and finally a diagonal offset of
        /// FVector.One.
        /// </summary>
        public FVector TargetPoint {
            get {
                if (Destpoint != Unit.Position)
                    return Destpoint;
                if (Target != null)
                    return Target.Position;
                if (LastNonZeroV != FVector.Zero)
                    return Unit.Position + LastNonZeroV;
                return Unit.Position + FVector.One;
            }
        }

        internal FVector Destpoint = FVector.Zero;
        protected FVector LastV;
        protected FVector LastNonZeroV;
        /// <summary>
        /// Counted down by 50 each tick in Tick. While it is positive the unit only drifts by
        /// PushParalized and Move is skipped.
        /// </summary>
        protected int Paralize;
        protected FVector PushParalized;

        public override void SetTarget(LiveBattleObject target) {
            base.SetTarget(target);
            StartAttack = 0;
        }

        protected override int CalcDamage(LiveBattleObject target) {
            var res = ShooterDesc.Damage;
            var desc = Unit.Description;
            // The multiplier is skipped when it is exactly 1, and the scaled result is truncated
            // by IntValue. For example, damage 30 with a multiplier of 1.5 gives 45.
            if (desc.PrimaryTargetDamageMuliplier != 1 && UnitBehaviourUtils.IsTarget(desc, target))
                res = (res*desc.PrimaryTargetDamageMuliplier).IntValue;
            return res;
        }

        public override IEnumerable<LiveBattleObject> AimTargets() {
            return UnitBehaviourUtils.TargetBuildings(Unit.Description, Unit.Battle).Cast<LiveBattleObject>();
        }

        public override IEnumerable<LiveBattleObject> DamageTargets() {
            return UnitBehaviourUtils.DamageTargets(Unit.Description, Unit.Battle, Unit.Side);
        }

        public override bool TargetInRange(LiveBattleObject target) {
            // Always in range, so range never filters targets here; units reach them by moving
            // instead.
            return true;
        }

        /// <summary>
        /// Destpoint is refreshed for every unit, but only a melee unit outside ModelSRange256
        /// (squared distance) takes a step. The method returns true only in that case.
        /// </summary>
        protected bool TryApproachTarget() {
            Destpoint = GetClosestPoint(Unit.Position, Target, Unit.Description.IsMelee());
            if (Unit.Description.IsMelee())
                if ((Destpoint - Unit.Position).SMagnitude256 > Unit.Description.ModelSRange256) {
                    ApproachTarget(Destpoint);
                    return true;
                }
            return false;
        }

        protected void ApproachTarget(FVector p) {
            if (p == FVector.Zero)
                Unit.Battle.Log.Warn("unit moving to zero point! id={0}, target={1}, ticks left={2}, enemies={3}",
                    Unit.Description.Id, Target, Unit.Battle.TicksLeft, AimTargets().Count());

            // The step length is ModelSpeed*50/1000, matching the 50 units per tick that Paralize
            // loses, and it is capped at the remaining distance so the unit cannot overshoot p.
            // For example, with 3 left and a speed of 5, the unit moves 3.
            var v = p - Unit.Position;
            var dest = FInt.FromRaw(v.Magnitude256Bad());
            var mspeed = Unit.Description.ModelSpeed*50/1000;
            var spd = dest < mspeed ? dest : mspeed;
            if (spd > 0) {
                // MulDiv scales v by spd/dest, giving a vector of length spd in v's direction.
                LastNonZeroV = LastV = v.MulDiv(spd.RawValue, dest.RawValue);
                Unit.Position += LastV;
            } else if (Target == null) Unit.Battle.Log.Warn("Strange, no target but in dest point");

            // Uses dest as measured before the step: the unit counts as near when that distance is
            // within ModelRange + 1.
            NearTarget = Target != null && dest - Unit.Description.ModelRange <= 1;
        }

        public override void Tick(int tick) {
            Unit.PrevPosition = Unit.Position;
            if (Paralize > 0) {
                Paralize -= 50;
                Unit.Position += PushParalized;
                // The push decays to 90% each tick, so the drift slows geometrically.
                PushParalized = PushParalized.MulDiv(9, 10);
                return;
            }
            Move(tick);
        }

        protected override int PickupDistance(LiveBattleObject victim, FInt sdist) {
            // Ignores sdist and uses the squared distance to the victim's nearest point instead.
            return GetClosestDelta(Object.Position, victim, false).SMagnitude256;
        }

        protected void MoveByWay(int tick) {
            if (Unit.CurrentWayPoint < Unit.WayPoints.Count) {
                var dst = Unit.Position.SDistanceTo256(Unit.WayPoints[Unit.CurrentWayPoint]);
                // A waypoint counts as reached under a squared distance of 900 in the 256-scaled
                // units. GetOrLast then keeps Destpoint on the last waypoint after the index
                // passes the end.
                if (dst < 900)
                    Unit.CurrentWayPoint++;
                Destpoint = Unit.WayPoints.GetOrLast(Unit.CurrentWayPoint);
            }

            // The unit attacks when every waypoint is consumed, or early if it is melee and
            // already within range of the target's nearest point.
            if (Unit.CurrentWayPoint == Unit.WayPoints.Count || Unit.Description.IsMelee() &&
                GetClosestDelta(Unit.Position, Target, true).SMagnitude256 <= Unit.Description.ModelSRange256)
                InAttackPoint(tick);
            else
                ApproachTarget(Destpoint);
        }

        protected abstract void Move(int tick);

        protected virtual void InAttackPoint(int tick) {
            // A ranged unit aims Destpoint at the target itself, while a melee unit keeps the
            // closest point set elsewhere.
            if (!Unit.Description.IsMelee())
                Destpoint = Target.Position;
            AttackTarget(tick);
            // Only LastV is cleared. LastNonZeroV survives, so TargetPoint still has a facing.
            LastV = FVector.Zero;
            NearTarget = true;
        }

        public int FutureTarget() {
            // 0 stands for "no target".
            return Target == null ? 0 : Target.Id;
        }

        public virtual void Death() {}
    }
}
