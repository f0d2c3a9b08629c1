using System;
using System.Collections.Generic;
using Common.Geometry;
using BelriNex.Model.Config;

namespace BelriNex.Model.Battle
{
    /// <summary>
    /// Shared targeting and attack logic for units, towers and traps. Subclasses supply Tick, the
    /// aim and damage target lists, the range test and a ranking score. PickupTarget scans the aim
    /// targets inside the pickup ring and keeps the lowest score. AttackTarget runs the cooldown,
    /// the wind-up and the firing. A fired bullet either explodes at once or is queued in the
    /// battle with an explode tick worked out from distance, speed and pause. One tick counts as 50
    /// ms throughout, and the events let others react to a target change or to an upcoming hit.
    /// </summary>
    internal abstract class TargetingBehaviour : IBattleBehaviour, ITargetingBehaviour
    {
        protected readonly LiveBattleObject Object;
        protected readonly ShooterDescription ShooterDesc;
        /// <summary>
        /// The tick of the last shot; the cooldown is measured from it.
        /// </summary>
        protected int LastAttack;
        /// <summary>
        /// The tick the current wind-up began, or 0 when no attack is in progress. Subclasses read
        /// it to see that an attack has finished.
        /// </summary>
        protected int StartAttack;
        private int _lastPickup = -10000;
        /// <summary>
        /// The distance to the nearest alive aim target found by the last caching pickup, or
        /// FInt.MaxValue after a non-caching one.
        /// </summary>
        private FInt _lastNearest;

        public event Action<int, LiveBattleObject> OnPrepareToAttack;
        public event Action<LiveBattleObject> OnTargetChanged;

        public LiveBattleObject Target { get; private set; }

        public TargetingBehaviour(LiveBattleObject obj, ShooterDescription shooterDesc)
        {
            Object = obj;
            ShooterDesc = shooterDesc;
        }

        public abstract void Tick(int tick);

        /// <summary>
        /// OnTargetChanged fires only on a real change, and it fires before Target is updated.
        /// </summary>
        public virtual void SetTarget(LiveBattleObject target)
        {
            if (Target != target && OnTargetChanged != null)
                OnTargetChanged(target);
            Target = target;
        }

        /// <summary>
        /// With colliders, this returns the nearest point on the closest collider rectangle of a
        /// building. Otherwise, each axis uses FInt.GetClosest against the victim's centre and half
        /// its size.
        /// </summary>
        public static FVector GetClosestPoint(FVector from, BattleObject victim, bool withColliders)
        {
            if (withColliders)
            {
                var building = victim as BattleBuilding;
                if (building != null && building.Colliders != null && building.Colliders.Length > 0) 
                {
                    var colliders = building.Colliders;
                    var closest = new FVector();
                    var dist = 10000000;
                    for (int i=0; i < colliders.Length; i++)
                    {
                        var p = colliders[i].NearestPointTo(from);
                        var d = p.SDistanceTo256(@from);
                        if (d < dist)
                        {
                            dist = d;
                            closest = p;
                        }
                    }
                    return closest;
                }
            }
            var size = victim.Size;
            return new FVector(FInt.GetClosest(from.X, victim.Position.X, size.Width/2),
                FInt.GetClosest(from.Y, victim.Position.Y, size.Height/2));
        }

        /// <summary>
        /// Runs the same search as GetClosestPoint but returns the closest collider itself, or the
        /// victim's bounding rectangle when colliders are not used.
        /// </summary>
        public static FRect GetClosestRect(FVector from, BattleObject victim, bool withColliders)
        {
            if (withColliders)
            {
                var building = victim as BattleBuilding;
                if (building != null && building.Colliders != null && building.Colliders.Length > 0)
                {
                    var colliders = building.Colliders;
                    var closest = new FRect();
                    var dist = 10000000;
                    for (int i = 0; i < colliders.Length; i++)
                    {
                        var d = colliders[i].NearestPointTo(from).SDistanceTo256(@from);
                        if (d < dist)
                        {
                            dist = d;
                            closest = colliders[i];
                        }
                    }
                    return closest;
                }
            }
            return FRect.FromCenterAndSize(victim.Position, victim.Size);
        }

        public static FVector GetClosestDelta(FVector from, BattleObject victim, bool withColliders)
        {
            return GetClosestPoint(from, victim, withColliders) - from;
        }

        /// <summary>
        /// Drops a dead or out-of-range target and returns true, so callers can react to the loss
        /// in the same tick.
        /// </summary>
        protected bool CheckTarget()
        {
            if(Target != null && (!Target.Alive || !TargetInRange(Target)))
            {
                SetTarget(null);
                return true;
            }
            return false;
        }

        protected abstract int PickupDistance(LiveBattleObject victim, FInt sdist);

        protected virtual int CalcDamage(LiveBattleObject target)
        {
            return ShooterDesc.Damage;
        }

        public abstract IEnumerable<LiveBattleObject> AimTargets();

        public abstract IEnumerable<LiveBattleObject> DamageTargets();

        public abstract bool TargetInRange(LiveBattleObject target);

        /// <summary>
        /// Called every tick while attacking. Nothing happens until (tick − LastAttack)·50 ms
        /// reaches Cooldown − HitTime. Then a wind-up starts, and the shot fires HitTime ms later.
        /// Example: with Cooldown 1000 and HitTime 400, the wind-up starts 12 ticks after the last
        /// shot and the shot fires 8 ticks later, so shots are 20 ticks (1000 ms) apart.
        /// </summary>
        protected void AttackTarget(int tick)
        {
            if ((tick - LastAttack)*50 < ShooterDesc.Cooldown - ShooterDesc.HitTime)
                return;
            if (StartAttack == 0)
            {
                StartAttack = tick;
                if (OnPrepareToAttack != null)
                    OnPrepareToAttack(ShooterDesc.HitTime, Target);
            }
            if ((tick - StartAttack)*50 >= ShooterDesc.HitTime)
            {
                LastAttack = tick;
                StartAttack = 0; // Чтобы не обсчитывать в следующий раз  AttackTarget
                var bullet = MakeBullet();

                // A bullet with no speed and no pause hits in the same tick. Any other bullet
                // waits distance·4/(speed·50) ticks, rounded up, plus pause·1000/50 ticks, rounded
                // up, and never less than 1 tick.
                if (ShooterDesc.ModelBulletSpeed != 0 || ShooterDesc.ModelBulletPause != 0)
                {
                    var travelTime = (ShooterDesc.ModelBulletSpeed != 0
                                         ? ((bullet.TargetPos - bullet.Position).Magnitude256Bad()*4/
                                            (ShooterDesc.ModelBulletSpeed*50)).Ceil()
                                         : 0) +
                                     (ShooterDesc.ModelBulletPause*1000/50).Ceil();
                    if (travelTime < 1)
                        travelTime = 1;
                    bullet.ExplodeTick = tick + travelTime;
                    Object.Battle.Objs.Add(bullet);
                }
                else
                    bullet.Explode();
            }
        }

        /// <summary>
        /// A non-targeting shot hits an Explosion placed 70 raw units from the target's centre,
        /// toward the shooter. For attacker units the aim point is that spot, or the centre for
        /// targeting shots. For other targets it is a random point within 0.5 of the centre.
        /// </summary>
        protected virtual Bullet MakeBullet()
        {          
            return new Bullet
            {
                Battle = Object.Battle,
                ShooterUnit = Object,
                ShooterDesc = ShooterDesc,
                CalcDamage = CalcDamage,
                Position = Object.Position,
                Targets = DamageTargets,
                Target = ShooterDesc.Targeting ? Target : 
                new Explosion(Object.Battle, Target.Position + (Object.Position - Target.Position).NormBad(FInt.FromRaw(70)),
                                            ShooterDesc.ModelSplashRange, ShooterDesc.BulletType),
                TargetPos = Target.Type == BattleObjectType.AttackerUnit ? 
                    ShooterDesc.Targeting ? Target.Position : Target.Position + (Object.Position - Target.Position).NormBad(FInt.FromRaw(70))
                    : Target.Position.Rand((FInt)0.5f, Object.Battle.Random)
            };
        }

        protected virtual FInt PickupMinRange()
        {
            return FInt.FromRaw(0);
        }

        protected virtual FInt PickupRange()
        {
            return FInt.FromRaw(32768);
        }

        /// <summary>
        /// With caching, the scan is skipped when no unit has spawned since the last pickup, fewer
        /// than 20 ticks have passed, and the nearest enemy was beyond the range plus what the
        /// fastest attacker can cover. Otherwise every alive aim target inside [min range, range]
        /// by squared distance is scored, and the lowest score wins; on a tie the earlier target is
        /// kept.
        /// </summary>
        protected LiveBattleObject PickupTarget(bool caching=false)
        {
            if (caching && _lastPickup > Object.Battle.LastSpawnTick && Object.Battle.CurrentTick - _lastPickup < 20 &&
                _lastNearest > PickupRange() + Object.Battle.MaxAttackerSpeed * FInt.FromRaw(384))
                return null;
            
            int minDist = int.MaxValue;
            LiveBattleObject closest = null;
            // The smallest squared distance over all alive targets, whether or not they are in
            // range; it feeds the cache check.
            FInt minlen = FInt.FromRaw(0x7fffff);
            var range = PickupRange()*PickupRange();
            var minRange = PickupMinRange()*PickupMinRange();
            foreach (var enemy in AimTargets())
            { 
                if(enemy.Alive)
                {
                    var sdist = enemy.Position.SDistanceTo(Object.Position);
                    if (sdist < minlen)
                        minlen = sdist;
                    if (sdist <= range && sdist >= minRange)
                    {
                        int distance = PickupDistance(enemy, sdist);
                        if (minDist > distance)
                        {
                            minDist = distance;
                            closest = enemy;
                        }
                    }
                }
            }

            // The cache stores the real distance, the square root of the squared minimum.
            _lastNearest = caching
                ? FInt.SqrtI(minlen)
                : FInt.MaxValue;
            return closest;
        }
    }
}
