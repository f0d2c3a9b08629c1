/*
 * Moves and orients a flying obstacle's model. Tick runs once per logic tick: it records the
 * position currently shown, samples the model unit's position as the next one, and works out a
 * facing. Update runs every frame: it interpolates between the two positions by the tick progress
 * and adds a sine roll and pitch wiggle. Both the constructor and Tick set height through
 * SetUnitHeight, so the sine bob is part of each sampled position.
 */
using BelriNex.Model.User;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Home {
	public class FlyingObstaclePositionAndRotationComponent : ITickComponent {
		protected const float WiggleSpeed = 1;
		protected const float TreeMaxHeight = 2;
		public readonly UnitObstacleAtHome Unit;
		private readonly Transform _modelTransform;
		private readonly ConfigGraphics.BattleUnitConfig _config;
		private readonly float _flyHeight;
		private float _wiggleTime;
		private Vector3 _nextPosition;
		private Vector3 _prevPosition;
		private Quaternion _nextRotation;
		private Vector3 _face;
		private int _updates;

		public FlyingObstaclePositionAndRotationComponent(
			GameObject obj,
			UnitObstacleAtHome unit,
			ConfigGraphics.BattleUnitConfig config
		) {
			Unit = unit;
			_config = config;
			_modelTransform = obj.transform;
			// Chosen once per instance, so each obstacle keeps its own cruising altitude.
			_flyHeight = Random.Range(config.MinY, config.MaxY);
			// Random phase in [0, 2π), so obstacles do not bob in step with each other.
			_wiggleTime = Random.value * 2 * Mathf.PI;

			var face = Unit.TargetPoint - Unit.Position;
			// LookRotation cannot use a zero vector, so a unit with no direction to its target
			// gets a diagonal facing instead.
			if (face == global::Common.Geometry.FVector.Zero)
				face = global::Common.Geometry.FVector.One;
			_face = new Vector3(face.X.ToFloat(), 0, face.Y.ToFloat());
			// Previous and next start equal, so the first Update interpolates to the spawn point
			// and stays there.
			_modelTransform.position = _nextPosition = _prevPosition = SetUnitHeight(View.Model2View(Unit.Position));
			_modelTransform.rotation = _nextRotation = Quaternion.LookRotation(_face);
			_updates = 0;
		}

		public bool AtPoint(Vector3 position) {
			var posDiff = _modelTransform.position - position;
			posDiff.y = 0;
			// Compares horizontal distance only. With UnitRadius 0.5 the limit is 0.25 squared, so
			// a point 0.4 away (0.16) counts as reached.
			return posDiff.sqrMagnitude <= _config.UnitRadius * _config.UnitRadius;
		}

		public void Update() {
			_wiggleTime += Time.deltaTime;

			var t = Share.Tick.CurrentTickProgress;
			var pos = Vector3.Lerp(_prevPosition, _nextPosition, t);
			_modelTransform.position = pos;
			var rotation =
				_nextRotation *
				Quaternion.Euler(
					_config.WiggleRotX * Mathf.Sin(_wiggleTime * WiggleSpeed * 0.9f),
					0,
					_config.WiggleRotZ * Mathf.Sin(_wiggleTime * WiggleSpeed * 1.1f)
				);
			// For the first three frames the large step snaps straight to the target rotation.
			// After that the turn is limited to RotateSpeed degrees per second.
			_modelTransform.rotation = Quaternion.RotateTowards(_modelTransform.rotation, rotation,
				_updates < 3 ? 10000 : _config.RotateSpeed * Time.deltaTime);
			_updates++;
		}

		public void Tick() {
			// Starting from the displayed position means an unfinished interpolation continues
			// from where the model actually is.
			_prevPosition = _modelTransform.position;

			_nextPosition = UnitPosition();

			// When RotateSpeed is not positive, posDiff stays zero and the obstacle keeps its
			// initial heading.
			var posDiff = Vector3.zero;
			if (_config.RotateSpeed > 0)
				posDiff = _nextPosition - _prevPosition;
			posDiff.y = 0;
			// 0.0001 squared is 0.01 units. Smaller horizontal moves keep the old facing rather
			// than turning on noise.
			if (posDiff.sqrMagnitude > 0.0001f)
				_face = posDiff;
			_nextRotation = Quaternion.LookRotation(_face);
		}

		protected virtual Vector3 UnitPosition() {
			return SetUnitHeight(View.Model2View(Unit.Position));
		}

		protected Vector3 SetUnitHeight(Vector3 pos) {
			// Example: with _flyHeight 3 and WiggleHeight 0.2, y swings between 2.8 and 3.2.
			pos.y = _flyHeight + _config.WiggleHeight * Mathf.Sin(_wiggleTime * WiggleSpeed);
			return pos;
		}
	}
}
