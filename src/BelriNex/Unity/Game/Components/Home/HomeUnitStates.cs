/*
 * Implements the states a home unit passes through. Born places the model at its spawn point and,
 * for a ground unit from a producer, drives it 0.7 units toward -z before flying. Fly steers
 * toward the camp parking slot and routes ground units around city objects by way of their
 * corners. Parked pins the model to its slot. Move-over turns in place toward a new slot in the
 * same camp and then flies there. States switch by assigning Unit.State, often inside OnEnter or
 * Update, and the method then returns.
 */
using BelriNex.Model.User;
using BelriNex.Unity.Game.Ui.Home;
using UnityEngine;
using Common.Geometry;

namespace BelriNex.Unity.Game.Components.Home {
	public abstract class HomeUnitState {
		protected HomeUnitPositionAndRotationComponent Unit;
		protected UnitAtHome UnitModel;

		public abstract void OnEnter();
		public abstract void Update();
		public abstract void OnExit();

		protected HomeUnitState(HomeUnitPositionAndRotationComponent unit) {
			Unit = unit;
			UnitModel = Unit.UnitModel;
		}
	}

	internal class HomeUnitStateBorn : HomeUnitState {
		private Vector3 _targetPos;

		public HomeUnitStateBorn(HomeUnitPositionAndRotationComponent unit)
			: base(unit) {}

		public override void OnEnter() {
			// The sound starts before the AtCamp check. Even an immediate switch to parked
			// therefore starts it, and OnExit then stops it.
			Share.SoundManager.PlayUnitMovementSound(Unit.UnitModel.Description.Id, Unit.UnitModel.Index,
				View.View2Model(Unit.ModelTransform.position));
			if (UnitModel.AtCamp) {
				Unit.State = Unit.ParkedState;
				return;
			}

			var isFree = Unit.Producer == null;
			Unit.ModelTransform.position = isFree ? Unit.FreeSpawnPosition : Unit.ProducerSpawnPosition;
			Unit.EffectsEnabled = true;
			if (!Unit.ModelTransform.gameObject.activeSelf) {
				Unit.ModelTransform.gameObject.SetActive(true);
			}
			if (isFree || Unit.IsFlying) {
				Unit.State = Unit.FlyState;
			}
			else {
				// A ground unit from a producer first drives out to this point, then switches to
				// flying.
				_targetPos = Unit.ModelTransform.position;
				_targetPos.z -= 0.7f;
				Unit.ModelTransform.localRotation = Quaternion.LookRotation(
					Unit.ModelTransform.InverseTransformDirection(Vector3.back));
			}
		}

		public override void Update() {
			var pos = Unit.ModelTransform.position;
			// 0.012 squared is about 0.11 units.
			if ((pos - _targetPos).sqrMagnitude <= 0.012) {
				Unit.State = Unit.FlyState;
			}
			else {
				Unit.MoveTowards(_targetPos);
			}
		}

		public override void OnExit() {
			Share.SoundManager.StopUnitMovementSound(Unit.UnitModel.Description.Id, Unit.UnitModel.Index);
		}
	}

	internal class HomeUnitStateParked : HomeUnitState {
		private CampBuilding _lastCamp;
		private Vector3 _lastCampLocalPosition;
		private bool _underConstruction;

		public HomeUnitStateParked(HomeUnitPositionAndRotationComponent unit)
			: base(unit) {}

		public override void OnEnter() {
			// Parking needs a camp that has a 3D transform. Otherwise the unit flies, and fly
			// waits until a camp transform exists.
			if (UnitModel.Camp == null || Unit.CampTransform == null) {
				Unit.State = Unit.FlyState;
				return;
			}
			_lastCamp = UnitModel.Camp;
			_lastCampLocalPosition = UnitModel.CampLocalPosition;
			_underConstruction = _lastCamp.UnderConstruction;

			SetPositionAndRotation();

			// Parked ground units stop their effects, while flying units keep them running.
			Unit.EffectsEnabled = Unit.IsFlying;
			Unit.SetModelActive(!_underConstruction);
		}

		public override void Update() {
			// A different camp sends the unit flying. A moved slot within the same camp turns it
			// in place first.
			if (UnitModel.Camp != _lastCamp) {
				Unit.State = Unit.FlyState;
				return;
			}
			if (UnitModel.CampLocalPosition != _lastCampLocalPosition) {
				Unit.State = Unit.MoveOverState;
				return;
			}
			Unit.UpdateParticleEffectsActivity();
			SetPositionAndRotation();
			if (_underConstruction != _lastCamp.UnderConstruction) {
				_underConstruction = _lastCamp.UnderConstruction;
				Unit.SetModelActive(!_underConstruction);
			}
		}

		public override void OnExit() {}

		private void SetPositionAndRotation() {
			Unit.ModelTransform.position = Unit.CampParkingPosition;
			var rotate = Unit.CampParkingRotation;
			if (Unit.IsFlying) {
				rotate = Unit.AddWiggleRotation(rotate);
			}
			// Turns at half the configured speed.
			Unit.ModelTransform.rotation = Unit.RotateTowards(Unit.ModelTransform.rotation, rotate, 0.5f);
		}
	}

	/// <summary>
	/// Reuses the fly logic: once the in-place turn is used up, base.Update flies the unit to the
	/// new slot.
	/// </summary>
	internal class HomeUnitStateMoveOver : HomeUnitStateFly {
		private float _angularSpeedCoeff;
		private float _rotationLeft;
		private Quaternion _targetRotation;
		private Vector3 _distanceToLocalCampPosition;

		private CampBuilding _lastCamp;

		public HomeUnitStateMoveOver(HomeUnitPositionAndRotationComponent unit)
			: base(unit) {}

		public override void OnEnter() {
			// Resets the fly fields, because base.Update takes over after the turn.
			InitCommonParams();

			if (UnitModel.Camp == null || Unit.CampTransform == null) {
				Unit.State = Unit.FlyState;
				return;
			}

			_lastCamp = UnitModel.Camp;

			// Stores the horizontal offset to the new slot. SetPositionAndRotation keeps the model
			// at that offset from the slot, so it follows the slot's bob.
			_distanceToLocalCampPosition = Unit.CampParkingPosition - Unit.ModelTransform.position;
			_distanceToLocalCampPosition.y = 0;
			if (_distanceToLocalCampPosition == Vector3.zero) {
				Unit.State = Unit.ParkedState;
				return;
			}

			_targetRotation = Quaternion.LookRotation(_distanceToLocalCampPosition);
			_rotationLeft = Quaternion.Angle(Unit.ModelTransform.rotation, _targetRotation);
			// The speed factor grows with the angle, so a turn of any size takes about the same
			// time. Example: 90 degrees gives 0.5, which takes as long as 180 degrees at full
			// speed.
			_angularSpeedCoeff = Mathf.Min(_rotationLeft / 180, 1);
		}

		public override void Update() {
			if (UnitModel.Camp != _lastCamp) {
				Unit.State = Unit.FlyState;
				return;
			}

			if (_rotationLeft <= 0)
				base.Update();
			else {
				SetPositionAndRotation();
			}
		}

		public override void OnExit() {}

		private void SetPositionAndRotation() {
			Unit.ModelTransform.position = Unit.CampParkingPosition - _distanceToLocalCampPosition;
			var rotate = _targetRotation;
			if (Unit.IsFlying) {
				rotate = Unit.AddWiggleRotation(rotate);
			}

			float rot;
			Unit.ModelTransform.rotation = Unit.RotateTowards(Unit.ModelTransform.rotation, rotate,
				out rot, _angularSpeedCoeff);
			// Uses the step reported by RotateTowards. Once the remainder reaches zero, the fly
			// logic takes over.
			_rotationLeft -= rot;
		}
	}

	internal class HomeUnitStateFly : HomeUnitState {
		private const float SpeedCoeffMin = 0.6f;
		private const float SpeedCoefMax = 1;
		/// <summary>
		/// A squared radius of 4 means landing starts within 2 units horizontally.
		/// </summary>
		private const float LandingRadiusSqr = 4f;

		private bool _landing;
		private Vector3 _nextWayPoint;
		private float _speedCoeff = SpeedCoeffMin;

		public HomeUnitStateFly(HomeUnitPositionAndRotationComponent unit)
			: base(unit) {}

		public override void OnEnter() {
			InitCommonParams();
			Share.SoundManager.PlayUnitMovementSound(Unit.UnitModel.Description.Id, Unit.UnitModel.Index,
				View.View2Model(Unit.ModelTransform.position));
		}

		protected void InitCommonParams() {
			_landing = false;
			_nextWayPoint = Unit.ModelTransform.position;
			_speedCoeff = SpeedCoeffMin;
			Unit.EffectsEnabled = true;
		}

		public override void Update() {
			var camp = UnitModel.Camp;
			// Without a camp or its transform, the unit stays where it is.
			if (camp == null || Unit.CampTransform == null) {
				return;
			}
			var campParkingPosition = Unit.CampParkingPosition;

			var distanceToCampPosition = campParkingPosition - Unit.ModelTransform.position;
			// 0.0001 squared is 0.01 units, close enough to park.
			if (distanceToCampPosition.sqrMagnitude < 0.0001) {
				Unit.State = Unit.ParkedState;
				return;
			}
			// Hidden while over the area of a camp that is under construction.
			Unit.SetModelActive(!(camp.UnderConstruction &&
			                     camp.Rect().Contains(View.View2Model(Unit.ModelTransform.position))));

			distanceToCampPosition.y = 0;
			_landing = distanceToCampPosition.sqrMagnitude <= LandingRadiusSqr;

			// Flying and landing units head straight for the slot. Ground units take a new
			// waypoint once within 0.2 units of the current one.
			if (Unit.IsFlying || _landing) {
				_nextWayPoint = campParkingPosition;
			}
			else {
				if ((_nextWayPoint - Unit.ModelTransform.position).sqrMagnitude <= 0.04f) {
					SetNextWayPoint(distanceToCampPosition);
				}
				_nextWayPoint = Unit.SetUnitFlyingHeight(_nextWayPoint);
				// Recomputed so the facing below points at the waypoint rather than at the camp.
				distanceToCampPosition = _nextWayPoint - Unit.ModelTransform.position;
			}

			// The factor ramps by 0.02 per frame between 0.6 and 1, so going from 0.6 to full
			// speed takes 20 frames.
			_speedCoeff = Mathf.MoveTowards(_speedCoeff, _landing ? SpeedCoeffMin : 1, 0.02f);
			Unit.MoveTowards(_nextWayPoint, _speedCoeff);

			distanceToCampPosition.y = 0;
			var rotate = Unit.AddWiggleRotation(Quaternion.LookRotation(distanceToCampPosition));
			rotate = Unit.AddBankRotation(rotate);
			if (!_landing) {
				rotate = Unit.AddPitchRotation(rotate);
			}
			Unit.ModelTransform.rotation = Unit.RotateTowards(Unit.ModelTransform.rotation, rotate, _speedCoeff);
		}

		private void SetNextWayPoint(Vector3 distanceToCamp) {
			distanceToCamp.y = 0;
			var dir = distanceToCamp.normalized;
			var pos = Unit.ModelTransform.position;
			// By default the next step is 1 unit straight toward the camp.
			_nextWayPoint = pos + dir;

			var overObject = Unit.GetCityObjectOverPoint(_nextWayPoint);
			if (overObject != null) {
				var overCampBuilding = overObject as CampBuilding;
				// Any object other than the unit's own camp blocks the step.
				if (overCampBuilding == null || overCampBuilding != UnitModel.Camp) {
					var add = distanceToCamp.x > 0;
					var up = distanceToCamp.z < 0;
					var dirObject = pos - View.Model2View(overObject.Position);
					// The corners are taken in order: p1 (X1,Y1), p2 (X2,Y1), p3 (X2,Y2), p4
					// (X1,Y2).
					var rect = FRect.FromCenterAndSize(overObject.Position, overObject.Size);
					var rectPoint = rect.LeftBottomCorner;
					var p1 = View.Model2View(rectPoint);
					rectPoint.X = rect.X2;
					var p2 = View.Model2View(rectPoint);
					rectPoint.Y = rect.Y2;
					var p3 = View.Model2View(rectPoint);
					rectPoint.X = rect.X1;
					var p4 = View.Model2View(rectPoint);
					// The side of the object is chosen by the larger axis of the offset from its
					// center. A unit already within 0.2 of a corner on that axis moves to the
					// neighbouring corner. Otherwise it picks a corner by the sign of the
					// direction to the camp.
					if (Mathf.Abs(dirObject.x) > Mathf.Abs(dirObject.z)) {
						if (dirObject.x >= 0) {
							if ((Mathf.Abs(pos.z - p3.z) <= 0.2f)) {
								_nextWayPoint = p4;
							}
							else if ((Mathf.Abs(pos.z - p2.z) <= 0.2f)) {
								_nextWayPoint = p1;
							}
							else {
								_nextWayPoint = up ? p2 : p3;
							}
						}
						else {
							if (Mathf.Abs(pos.z - p4.z) <= 0.2f) {
								_nextWayPoint = p3;
							}
							else if (Mathf.Abs(pos.z - p1.z) <= 0.2f) {
								_nextWayPoint = p2;
							}
							else {
								_nextWayPoint = up ? p1 : p4;
							}
						}
					}
					else {
						if (dirObject.z >= 0) {
							if ((Mathf.Abs(pos.x - p3.x) <= 0.2f)) {
								_nextWayPoint = p2;
							}
							else if ((Mathf.Abs(pos.x - p4.x) <= 0.2f)) {
								_nextWayPoint = p1;
							}
							else {
								_nextWayPoint = add ? p3 : p4;
							}
						}
						else {
							if (Mathf.Abs(pos.x - p2.x) <= 0.2f) {
								_nextWayPoint = p3;
							}
							else if (Mathf.Abs(pos.x - p1.x) <= 0.2f) {
								_nextWayPoint = p4;
							}
							else {
								_nextWayPoint = add ? p2 : p1;
							}
						}
					}
				}
			}
		}

		public override void OnExit() {
			Share.SoundManager.StopUnitMovementSound(Unit.UnitModel.Description.Id, Unit.UnitModel.Index);
		}
	}
}
