/*
 * Targeting for defensive towers. Each tick it drops an invalid target and, if it has none, picks
 * a new one through the cached pickup. Candidates are attacker units whose receive bits match the
 * tower's damage bits. It then records the target's position and advances the attack. Range checks
 * use the level's squared min and max range. Ranking adds half the turn from the last target
 * direction to the distance, so the tower prefers targets it barely has to rotate toward. Outside
 * code subscribes to the wind-up event through the Add and Remove methods.
 */
using System;
using System.Collections.Generic;
using Common.Geometry;
using BelriNex.Model.Config;

namespace BelriNex.Model.Battle
{
    internal class TowerBehaviour : TargetingBehaviour, ITowerBehaviour
    {
        private readonly BattleBuilding _building;
        private readonly TowerLevel _level;

        /// <summary>
        /// The position of the target at the last tick the tower had one; it acts as the turret's
        /// facing.
        /// </summary>
        private FVector _lastTargetPoint;

        public TowerBehaviour(BattleBuilding building)
            : base(building, ((TowerLevel) building.LevelDescription).ShooterDesc)
        {
            _building = building;
            _level = (TowerLevel) building.LevelDescription;
        }

        public override bool TargetInRange(LiveBattleObject target)
        {
            var d = target.Position.SDistanceTo(_building.Position);
            return d <= _level.ModelSRange && d >= _level.ModelSMinRange;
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

        public override void Tick(int tick)
        {
            // The result is ignored because a lost target is simply replaced below in the same
            // tick.
            CheckTarget();
            if (Target == null)
                SetTarget(PickupTarget(true));
            if (Target != null)
            {
                _lastTargetPoint = Target.Position;
                AttackTarget(tick);
            }
        }

        protected override FInt PickupMinRange()
        {
            return _level.MinRange;
        }

        protected override FInt PickupRange()
        {
            return _level.Range;
        }

        protected override int PickupDistance(LiveBattleObject victim, FInt sdist)
        {
            // Прикидываем "расстояние", которое башне накрутит её поворот, чтобы цель оказалась в башне. чуть-чуть учитвается
            // инерция башни, чтоб она не скакала по ближайшим целям при равном расстоянии
            var towerPos = Object.Position;
            var vect = victim.Position - towerPos;
            // If two targets are at equal distance, the one needing the smaller turn wins; a turn
            // difference D adds D/2 to the score.
            return vect.Magnitude256Bad() + AngMath.Dif((_lastTargetPoint - towerPos).Ang, vect.Ang)/2;
        }

        public void AddEventOnPrepareToAttack(Action<int, LiveBattleObject> action)
        {
            OnPrepareToAttack += action;
        }

        public void RemoveEventOnPrepareToAttack(Action<int, LiveBattleObject> action)
        {
            OnPrepareToAttack -= action;
        }
    }
}
