/*
 * Smooths a unit's view between model ticks. Tick records the previous and current model
 * positions, converted to view space, and picks a heading. Each Update blends position by tick
 * progress, lets subclasses adjust height through PatchHeight, and turns toward the heading with
 * pitch, bank and wiggle added. Update also starts or stops the movement sound when the moving
 * state changes. On its first tick with a nonzero HighlightTarget, it also places a target icon on
 * that object.
 */
using Common.Geometry;
using BelriNex.Model.Battle;
using BelriNex.Unity.Game.Ui.Battle;
using Unity.Utils;
using UnityEngine;
using ConfigGraphics = BelriNex.Unity.Game.ConfigGraphics;

namespace BelriNex.Unity.Game.Components.Battle {

	public class UnitPositionAndRotationComponent : ITickComponent, IComponent, IDestroyableComponent, IUpdatableComponent {

		/// <summary>
		/// Stays -1 for units that are not a BattleUnit.
		/// </summary>
		private readonly int _unitId = -1;

		protected const float WiggleSpeed = 1;

		protected const float TreeMaxHeight = 2;

		protected readonly IUnit Unit;
		
		protected readonly Transform ModelTransform;

		protected readonly ConfigGraphics.BattleUnitConfig Config;

		protected readonly float FlyHeight;

		protected bool _haveRotateWiggle;

		protected bool _havePitch;

		protected float _wiggleTime;

		protected Vector3 NextPosition;

		protected Vector3 PrevPosition;

		protected Quaternion _nextRotation;

		private int _updates;

		private readonly BattleScene _scene;

		private bool _targetIconInited;

		private Vector3 _lookDirection;

		private bool _engineSoundActive;

		protected float Pitch;

		private readonly float _maxPitchInverse;

		private bool _pitchUpAfterBraking;

		public UnitPositionAndRotationComponent(BattleScene scene, GameObject obj, IUnit unit) {
			_scene = scene;
			Unit = unit;
			ModelTransform = obj.transform;
			Config = ConfigGraphics.GetUnitConfig(unit.Description.Name, unit.Level);
			// Chosen once per unit, so units of one type fly at different heights.
			FlyHeight = Random.Range(Config.MinY, Config.MaxY);
			// Random starting phase, so wiggles of different units are out of step.
			_wiggleTime = Random.value * 2 * Mathf.PI;
			_haveRotateWiggle = Config.WiggleRotX != 0 || Config.WiggleRotZ != 0;
			_havePitch = Config.JetMaxPitchAngle != 0;
			// Braking target is 75% of the max pitch, opposite in sign: a max of 20 gives -15.
			_maxPitchInverse = -Config.JetMaxPitchAngle * 0.75f;
			NextPosition = PrevPosition = View.Model2View(Unit.Position);
			ModelTransform.position = NextPosition;
			var dir = unit.TargetPoint - unit.Position;
			// LookRotation needs a non-zero direction, so a unit already at its target point faces
			// the diagonal instead.
			if (dir == FVector.Zero) {
				dir = FVector.One;
			}
			// Model X and Y map to view x and z.
			_lookDirection = new Vector3(dir.X.ToFloat(), 0, dir.Y.ToFloat());
			ModelTransform.rotation = _nextRotation = Quaternion.LookRotation(_lookDirection);
			_updates = 0;
			var battleUnit = unit as BattleUnit;
			if (battleUnit != null) {
				_unitId = battleUnit.Id;
			}
		}

		public void Update() {
			// Moving means the two tick positions differ; the sound toggles only when that state
			// changes.
			if ((_engineSoundActive != (NextPosition != PrevPosition))) {
				if (_engineSoundActive) {
					Share.SoundManager.StopUnitMovementSound(Unit.Description.Id, _unitId);
				} else {
					Share.SoundManager.PlayUnitMovementSound(Unit.Description.Id, _unitId, Unit.Position);
				}
				_engineSoundActive = !_engineSoundActive;
			}
			ModelTransform.position = PatchHeight(Vector3.Lerp(PrevPosition, NextPosition, Share.Tick.CurrentTickProgress));
			// The first three updates turn by up to 10000° at once, so a new unit snaps to its
			// heading; later updates turn at RotateSpeed per second.
			ModelTransform.rotation = Quaternion.RotateTowards(ModelTransform.rotation, CalcNextRotation(), _updates < 3 ? 10000 : Config.RotateSpeed * UnityEngine.Time.deltaTime);
			_updates++;
		}

		protected Quaternion CalcNextRotation() {
			_wiggleTime += Time.deltaTime;
			var nextRotation = _nextRotation;
			if (_havePitch) {
				UpdatePitch();
				nextRotation = nextRotation * Quaternion.Euler(Pitch, 0, 0);
			}
			if (!Config.Bank.Equals(0)) {
				// The yaw gap to the target heading sets the bank: more than 4° one way banks by
				// -Bank, less than -4° banks by +Bank.
				var sign = (_nextRotation.eulerAngles.y - ModelTransform.rotation.eulerAngles.y);
				if (sign > 4) {
					nextRotation = nextRotation * Quaternion.Euler(0f, 0, -Config.Bank);
				} else if (sign < -4) {
					nextRotation = nextRotation * Quaternion.Euler(0f, 0, Config.Bank);
				}
			}
			if (_haveRotateWiggle) {
				// X and Z use 0.9 and 1.1 times the wiggle rate, so the two axes drift in and out
				// of phase.
				nextRotation = nextRotation 
					* Quaternion.Euler(Config.WiggleRotX * Mathf.Sin(_wiggleTime * WiggleSpeed * 0.9f), 0,
						Config.WiggleRotZ * Mathf.Sin(_wiggleTime * WiggleSpeed * 1.1f));
			}
			return nextRotation;
		}

		/// <summary>
		/// While the unit moves, the nose tips toward the max pitch. Once it stops, it swings to
		/// the inverse braking pitch at triple speed. After reaching that pitch,
		/// _pitchUpAfterBraking latches and it settles to 0 until it moves again.
		/// </summary>
		protected virtual void UpdatePitch() {
			var targetDir2 = View.Model2View(Unit.Position) - PrevPosition;
			if (targetDir2.sqrMagnitude > 0.0001f) {
				_pitchUpAfterBraking = false;
				Pitch = Mathf.MoveTowardsAngle(Pitch, Config.JetMaxPitchAngle, Config.JetPitchSpeed * UnityEngine.Time.deltaTime);
			} else if (_pitchUpAfterBraking || ((_maxPitchInverse < 0) && Pitch <= _maxPitchInverse) || ((_maxPitchInverse > 0) && Pitch >= _maxPitchInverse)) {
				_pitchUpAfterBraking = true;
				Pitch = Mathf.MoveTowardsAngle(Pitch, 0, Config.JetPitchSpeed * UnityEngine.Time.deltaTime);
			} else {
				Pitch = Mathf.MoveTowardsAngle(Pitch, _maxPitchInverse, Config.JetPitchSpeed * 3 * UnityEngine.Time.deltaTime);
			}
		}

		public void Tick() {
			if (!_targetIconInited) {
				ShowTargetIcon();
			}
			PrevPosition = View.Model2View(Unit.PrevPosition);
			NextPosition = View.Model2View(Unit.Position);
			var lookDir = Vector3.zero;
			// With RotateSpeed 0, lookDir stays zero and the old heading is kept.
			if (Config.RotateSpeed > 0) {
				// LookToMove always returns false, so the heading is toward the target point,
				// measured from the previous position.
				lookDir = (LookToMove() ? (NextPosition - PrevPosition) : View.Model2View(Unit.TargetPoint)) - PrevPosition;
			}
			lookDir.y = 0;
			var sqrMagnitude = lookDir.sqrMagnitude;
			// Very small directions are ignored, keeping the last usable heading.
			if (sqrMagnitude > 0.0001f) {
				_lookDirection = lookDir;
			}
			_nextRotation = Quaternion.LookRotation(_lookDirection);
		}

		/// <summary>
		/// Retries every tick while HighlightTarget is 0. Once it is set, the icon is marked done
		/// even if no icon gets created.
		/// </summary>
		private void ShowTargetIcon() {
			var unit = (BattleUnit) Unit;
			if (unit.HighlightTarget == 0) {
				// ignored
			} else {
				_targetIconInited = true;
				var targetIdId = unit.HighlightTarget;
				// A false result means an icon already exists for that id; the check has just
				// extended its timer instead.
				if (targetIdId != 0 && UnitTargetComponent.CheckCreateTargetAt(targetIdId)) {
					var component = _scene.FindObject(targetIdId);
					if (component != null) {
						var model = component.Get<I3DModelComponent>();
						var unitTarget = new UnitTargetComponent(targetIdId, model.Root, Share.Pools.BattlePool.GetPooledObject(BattlePoolManager.Effect.UnitTargetIcon, 4));
						component.Add(unitTarget);
					}
				}
			}
		}

		protected virtual Vector3 PatchHeight(Vector3 pos) {
			pos.y = FlyHeight + Config.WiggleHeight * Mathf.Sin(_wiggleTime * WiggleSpeed);
			return pos;
		}

		protected bool LookToMove() {
			return false;
		}

		/// <summary>
		/// Stops the movement sound only if Update had started it.
		/// </summary>
		public virtual void Destroy() {
			if (_engineSoundActive) {
				Share.SoundManager.StopUnitMovementSound(Unit.Description.Id, _unitId);
			}
		}

	}

}
