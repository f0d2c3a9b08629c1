/*
 * Movement for ground units that follow a computed path of waypoints toward a building. The
 * navigator fills the unit's waypoint list and returns two things: the immediate target, which is
 * often a wall in the way, and the main target. Move replans after a kill or when no target
 * exists. It also replans when a wall target stops making sense, either because a nearby wall was
 * removed or because the main target died. Walls within reach are attacked directly; in every
 * other case the unit walks its waypoints. Push throws a non-heavy unit away from a blast and
 * pauses it.
 */
using System;
using System.Collections.Generic;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Battle.pathf;

namespace BelriNex.Model.Battle
{
    internal class GroundUnitBehaviour : UnitBehaviour
    {
        /// <summary>
        /// The navigator built for this unit's description. It is only created when the unit
        /// belongs to a battle.
        /// </summary>
        private readonly UnitNavigatorBase _nav;
        /// <summary>
        /// A point the navigator fills in by reference. It is read back against the navigator's map
        /// when the last waypoint of a ranged unit is placed.
        /// </summary>
        private FVector _targetZero;
        /// <summary>
        /// The building the path leads to. If it dies, a wall target is abandoned and the path is
        /// rebuilt.
        /// </summary>
        private BattleBuilding _mainTarget;
        /// <summary>
        /// Starts true so that the first Move replans. It is set again after a kill or whenever no
        /// target exists.
        /// </summary>
        private bool _invalidTarget = true;

        public GroundUnitBehaviour(BattleUnit unit) : base(unit)
        {
            if (Unit.Battle != null)
                _nav = Unit.Battle.Nav.Navigator(Unit.Description);
            Unit.WayPoints = new List<FVector>();
            MakePath(true);
        }

        /// <summary>
        /// Writes a new path into Unit.WayPoints, restarts at waypoint 0 and heads for the second
        /// waypoint, or the last one if the path is shorter. Ids from the navigator are building
        /// ids, and 0 means none.
        /// </summary>
        private void MakePath(bool first)
        {
            // Карта может устареть, опираться нужно только на информацию внутри юнитов, потому обновим ее
            if (_nav.Invalid)
                _nav.UpdateOnRemove();
            int target;
            int mainTarget;
            _nav.MakePath(Unit.Description.IsMelee(), first, Unit.Position, Unit.WayPoints, out target, out mainTarget, ref _targetZero);
            Unit.CurrentWayPoint = 0;
            if (target != 0)
            {
                Destpoint = Unit.WayPoints.GetOrLast(1);
                // For ranged units: if the unit stands on a non-zero map cell while the
                // navigator's point and the last waypoint sit on zero cells, the last waypoint is
                // moved to random points within 50 raw units until one also lands on a zero cell.
                if (!Unit.Description.IsMelee())
                {
                    var lastWaypoint = Unit.WayPoints[Unit.WayPoints.Count - 1];
                    if (_nav.Map[Unit.Position] != 0 && _nav.Map[_targetZero] == 0 && _nav.Map[lastWaypoint] == 0)
                        do
                        {
                            Unit.WayPoints[Unit.WayPoints.Count - 1] =
                                lastWaypoint.Rand(FInt.FromRaw(50), Unit.Battle.Random);
                        } while (_nav.Map[Unit.WayPoints[Unit.WayPoints.Count - 1]] != 0);
                }
                var building = Unit.Battle.Objs.Building(target);
                SetTarget(building);
            }
            else
                SetTarget(null);
            // A zero main id leaves the previous main target in place.
            if (mainTarget != 0)
                _mainTarget = Unit.Battle.Objs.Building(mainTarget);
        }

        protected override void Move(int tick)
        {
            if (CheckTarget())
            {
                Paralize = Unit.Battle.Random.Next(0, 400); // Пауза после убийства
                _invalidTarget = true; 
                return;
            }
            if (_invalidTarget)
            {
                _invalidTarget = false;
                MakePath(false);
            }
            if (Target == null)
            {
                _invalidTarget = true;
                return;
            }
            var isWall = Target.Type == BattleObjectType.BldWall;
            if (isWall)
            {
                if (Object.Battle.Objs.RemovedWallNear(Object.Position) || !_mainTarget.Alive)
                {
                    // Нашли путь к новому зданию или стена наша опознана как отработавшее направление, чтоб ушел
                    var temp = Target;
                    var tempStartAttack = StartAttack; // Начали аттаковать. если путь к той же цели, не нужно ждать начала атаки снова
                    MakePath(false);
                    if (Target == null)
                    {
                        _invalidTarget = true;
                        return;
                    }
                    if (temp == Target)
                        StartAttack = tempStartAttack;
                    isWall = Target.Type == BattleObjectType.BldWall;
                }
            }
            if (isWall && !((BattleBuilding)Target).RecentlyTargeted()) //Когда стена невредима, команды перестали быть достоверными.. Надо их перерасчитать при попытке полома
                Unit.Battle.Nav.Invalidate();
            ((BattleBuilding)Target).LastTickAsTarget = tick;

            // A wall within model range plus 128 raw units is attacked on the spot; every other
            // case goes through MoveByWay.
            if (isWall && (Unit.Position - Target.Position).Magnitude256Bad() < Unit.Description.ModelRange.RawValue + 128)
                InAttackPoint(tick);          
            else
                MoveByWay(tick);
        }

        /// <summary>
        /// Pushes the unit away from pos. The distance is floored at 50. The push length is the
        /// larger of 50·radius/dist and radius − dist/2, scaled by 3/2 if the landing spot is free,
        /// then spread over the 600 pause. Example: radius 400 at distance 100 gives max(200, 350)
        /// = 350. A blocked spot leaves only the pause.
        /// </summary>
        public void Push(FVector pos, FInt radius)
        {
            if (Unit.Description.IsHeavy())
                return;
            PushParalized = FVector.Zero;
            var delta = Unit.Position - pos;
            var dist = delta.Magnitude256Bad();
            if (dist < 50)
                dist = 50;
            var radiusRaw = radius.RawValue;
            delta = delta.Norm(FInt.FromRaw(Math.Max((50*radiusRaw)/dist, radiusRaw-dist/2)));
            FRect rect;
            if (!IsBadPos(Unit.Position + delta, out rect))
                PushParalized = delta.MulDiv(3, 2);
            Paralize = 600;
            PushParalized = PushParalized.MulDiv(50, Paralize);
            SetTarget(null);
        }

        /// <summary>
        /// A point is bad if it is outside the map or inside a collider of the building on that
        /// cell, using a 100 raw margin. An id with no building behind it is logged and treated as
        /// free.
        /// </summary>
        private bool IsBadPos(FVector p, out FRect rect)
        {
            rect = new FRect();
            if (!_nav.Map.InBounds(p))
                return true;
            int id = _nav.BldId(p);
            if (id == 0)
                return false;
            var building = Unit.Battle.Objs.Building(id);
            if (building == null)
            {
                DebugLog.Log.Error("Strange. No building on id {0}", id);
                return false;
            }
            return building.CollidersContain(p, FInt.FromRaw(100), out rect);
        }
    }
}
