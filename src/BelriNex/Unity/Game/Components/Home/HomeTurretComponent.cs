/*
 * Gives a building's turret an idle aiming loop. Whenever the building's model changes, it finds a
 * turret controller among the model's children, hands it TargetPos as its target source, scales
 * its speed to 0.1 and seeds a target. TargetPos chooses a new point only after the turret has
 * stopped rotating and a random 1 to 4 second pause has passed. Targets point away from the mass
 * center of the building's parent, within 60 degrees either side, 2 to 20 units out, at a height
 * of 0 to 4. Destroy unsubscribes from model updates.
 */
using UnityEngine;
using Unity.Utils;
using BelriNex.Model.User;

namespace BelriNex.Unity.Game.Components.Home {
	public class HomeTurretComponent : IComponent, IDestroyableComponent {
		private const float MaxRotate = 60;
		private const float MaxY = 4;
		private readonly Model.User.Building _building;
		private ITurretController _turretController;
		private float _waitTime;
		private Vector3 _lastTargetPos;
		private ObjectComponent _modelComponent;

		public HomeTurretComponent(Model.User.Building building, ObjectComponent modelComponent) {
			_building = building;
			_modelComponent = modelComponent;
			_modelComponent.ModelUpdated += OnModelUpdated;
			OnModelUpdated();
		}
		private void OnModelUpdated() {
			if (_modelComponent.Model != null) {
				var turretController = _modelComponent.Model.GetComponentInChildren<ITurretController>();
				// Compared by reference, so setup runs again only when a different controller
				// appears.
				if (_turretController != turretController) {
					_turretController = turretController;
					if (_turretController != null) {
						_turretController.SetTarget(TargetPos);
						_turretController.ScaleSpeed(0.1f);
						SetRandomTarget(true);
						_turretController.InitTarget(_lastTargetPos);
					}
				}
			}
		}

		private void SetRandomTarget(bool fullPos) {
			_waitTime = 0;
			// fullPos forces a new horizontal point. Otherwise about 70% of calls pick a new point
			// and the rest change only the height.
			if (fullPos || Random.value > 0.3) {
				var pos = View.Model2View(_building.Position);
				// The direction runs from the parent's mass center to this building, so aim points
				// lie outward.
				var dir = pos - View.Model2View(BuildingsUtils.MassCenter(_building.Parent));
				_lastTargetPos = pos +
				                 Quaternion.Euler(0, Random.Range(-MaxRotate, MaxRotate), 0)*
				                 (dir.normalized*Random.Range(2f, 20f));
			}
			_lastTargetPos.y = Random.Range(0f, MaxY);
		}
		
		private Vector3 TargetPos() {
			if (!_turretController.Rotating) {
				// A _waitTime of zero means no pause is scheduled. SetRandomTarget resets it, so
				// each new target starts a fresh wait. Example: at time 10 with a random 2.5, the
				// first call at or after 12.5 picks the next target.
				if (_waitTime <= 0) {
					_waitTime = Time.time + Random.Range(1f, 4f);
				}
				else if (Time.time >= _waitTime) {
					SetRandomTarget(false);
				}
			}
			return _lastTargetPos;
		}

		public void Destroy() {
			if (_modelComponent != null) {
				_modelComponent.ModelUpdated -= OnModelUpdated;
				_modelComponent = null;
			}
		}
	}
}
