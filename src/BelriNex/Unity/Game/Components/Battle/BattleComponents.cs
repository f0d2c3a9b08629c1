/*
 * Drives a tower's turret model from the model-side targeting behaviour, and flashes tower models
 * when they prepare an attack. TurretComponent looks for an ITurretController among the building
 * model's children on each Tick until one is found. After that, each tick compares the behaviour's
 * current target id with the last one seen and resolves a new target's transform through the
 * scene. Before any target appears, the turret idles slowly toward random fake aim points.
 * TurretModelWithPrepareComponent subscribes to the tower's prepare-to-attack event when built and
 * unsubscribes in Destroy.
 */
using BelriNex.Model.Battle;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.BuildingGameObject;
using BelriNex.Unity.Game.Components;
using BelriNex.Unity.Game.Ui.Battle;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Battle {

	internal class TurretComponent : ITickComponent, IComponent {

		/// <summary>
		/// MaxRotate is the yaw spread in degrees, either side of the outward direction, for fake
		/// aim points; MaxY caps their height.
		/// </summary>
		private const float MaxRotate = 60;
		private const float MaxY = 4;

		private readonly BattleScene _scene;
		 
		private readonly ITowerBehaviour _targeting;

		private readonly GameObject _buildingModel;
		
		private Transform _targetModel;

		private Vector3 _lastTargetPos;

		private int _lastTargetId;

		private ITurretController _turretController;

		private float _waitTime;

		private bool _hadAnyTarget;

		private Vector3 _myPos;
		
		private Vector3 _dir;

		private TurretComponent(BattleScene scene, ITowerBehaviour targeting, GameObject buildingModel, Vector3 initTargetPos) {
			_scene = scene;
			_targeting = targeting;
			_buildingModel = buildingModel;
			_lastTargetPos = initTargetPos;
		}

		/// <summary>
		/// Returns null for buildings whose behaviour is not an ITowerBehaviour. The first aim
		/// point is offset from the building along the direction pointing away from the buildings'
		/// mass center, so idle turrets face outward.
		/// </summary>
		public static TurretComponent Create(BattleScene scene, BattleBuilding building, GameObject buildingModel) {
			var targeting = building.Behaviour as ITowerBehaviour;
			if (targeting == null) {
				return null;
			}
			var d = (building.Position - scene.BuildingsMassCenter());
			var initTargetPos = View.Model2View(building.Position + d.Norm(20));
			return new TurretComponent(scene, targeting, buildingModel, initTargetPos);
		}

		public void Tick() {
			// Until the controller exists nothing else runs, so the setup below happens once, on
			// the first tick that finds it.
			if (_turretController == null) {
				_turretController = _buildingModel.GetComponentInChildren<ITurretController>();
				if (_turretController == null) {
					return;
				}
				_turretController.InitTarget(_lastTargetPos);
				// TargetPos is passed as a method group; it returns the tracked target's live
				// position, or the last stored point when no target model is known.
				_turretController.SetTarget(TargetPos);
				_turretController.ScaleSpeed(0.1f);
				// Staggers the first fake rotation by up to one second.
				_waitTime = Time.time + Random.Range(0.0f, 1);
				_myPos = _buildingModel.transform.position;
				// Outward direction in view space, used by SetFakeTarget.
				_dir = _myPos - View.Model2View(_scene.BuildingsMassCenter());
			}
			int targetId = 0;
			var target = _targeting.Target;
			if (target != null) {
				targetId = target.Id;
				if (!_hadAnyTarget) {
					_hadAnyTarget = true;
					_turretController.ScaleSpeed(1);
				}
			}
			if (!_hadAnyTarget) {
				RotateRandomly();
			} else if (targetId != _lastTargetId) {
				_lastTargetId = targetId;
				_targetModel = null;
				if (targetId != 0) {
					var component = _scene.FindObject(targetId);
					if (component != null) {
						var modelComponent = component.Get<I3DModelComponent>();
						_targetModel = (modelComponent.Model == null) ? modelComponent.Root.transform : modelComponent.Model.transform;
					}
				} else if (_hadAnyTarget) {
					_hadAnyTarget = false;
					_turretController.ScaleSpeed(0.1f);
				}
			}
		}

		/// <summary>
		/// Uses _waitTime as a small state machine: 0 schedules a pause of 1 to 3 s, and an elapsed
		/// pause picks a fake target, which resets it to 0. Nothing changes while the controller is
		/// still rotating.
		/// </summary>
		private void RotateRandomly() {
			if (_turretController.Rotating) {
				// ignored
			} else if (_waitTime <= 0) {
				_waitTime = Time.time + Random.Range(1f, 3f);
			} else if (Time.time >= _waitTime) {
				SetFakeTarget();
			}
		}

		private Vector3 TargetPos() {
			if (_targetModel != null) {
				_lastTargetPos = _targetModel.position;
			}
			return _lastTargetPos;
		}

		private void SetFakeTarget() {
			_waitTime = 0;
			// About 70% of the time a new horizontal point is picked, 2 to 20 units out within
			// ±60° of the outward direction; otherwise only the height changes.
			if (Random.value > 0.3) {
				var axis = Quaternion.Euler(0, Random.Range(-MaxRotate, MaxRotate), 0);
				var rotated = axis * (_dir.normalized * Random.Range(2f, 20));
				_lastTargetPos = rotated + _myPos;
			}
			_lastTargetPos.y = Random.Range(0, MaxY);
		}
	}

	public class TurretModelWithPrepareComponent : BuildingModelComponent {

		public TurretModelWithPrepareComponent(BattleBuilding building) : 
			base(building, true, building.Battle.Pve) {
			var towerBehaviour = building.Behaviour as ITowerBehaviour;
			if (towerBehaviour != null) {
				towerBehaviour.AddEventOnPrepareToAttack(OnPrepareToAttack);
			}
		}

		public override void Destroy() {
			base.Destroy();
			// Building is re-checked and cast, because its declared type is not necessarily
			// BattleBuilding.
			if (Building is BattleBuilding) {
				var towerBehaviour = (((BattleBuilding)Building).Behaviour as ITowerBehaviour);
				if (towerBehaviour != null) {
					towerBehaviour.RemoveEventOnPrepareToAttack(OnPrepareToAttack);
				}
			}
		}

		private void OnPrepareToAttack(int hitTime, LiveBattleObject liveBattleObject) {
			ShowFlash(liveBattleObject);
		}

	}

}
