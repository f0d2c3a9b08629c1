/*
 * Makes a unit bob up to 0.25 above its fly height while it moves and drop back when it is near
 * its target. It also pitches the unit forward while it moves.
 */
using BelriNex.Model.Battle;
using BelriNex.Unity.Game.Ui.Battle;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Battle {

	public class UnitMeleePositionAndRotationComponent : UnitPositionAndRotationComponent {

		private const float MaxHeightDelta = 0.25f;
		private const float YoyoSpeedUp = 0.6f;
		private const float YoyoSpeedDown = 0.3f;

		/// <summary>
		/// Set at the top of a bob and cleared once back at FlyHeight, so each rise is followed by
		/// a full descent.
		/// </summary>
		private bool _moveDown;
		private float _currentHeight;
		private readonly float _maxFlyHeight;

		public UnitMeleePositionAndRotationComponent(BattleScene scene, GameObject obj, IUnit unit) : base(scene, obj, unit) {
			_currentHeight = FlyHeight;
			_maxFlyHeight = FlyHeight + MaxHeightDelta;
		}

		protected override void UpdatePitch() {
			// Levels to zero pitch when the unit is near its target or did not move this tick.
			Pitch = Mathf.MoveTowardsAngle(Pitch, Unit.NearTarget || Unit.PrevPosition == Unit.Position ? 0 : Config.JetMaxPitchAngle, Config.JetPitchSpeed * UnityEngine.Time.deltaTime);
		}

		protected override Vector3 PatchHeight(Vector3 pos) {
			if (Unit.NearTarget || _moveDown) {
				// At 0.3/s, the full 0.25 descent takes about 0.83 s; the rise at 0.6/s takes
				// about 0.42 s.
				_currentHeight = Mathf.MoveTowards(_currentHeight, FlyHeight, YoyoSpeedDown * UnityEngine.Time.deltaTime);
				if (_moveDown) {
					if (_currentHeight.Equals(FlyHeight) || _currentHeight < FlyHeight) {
						_moveDown = false;
					}
				}
			} else if (Unit.PrevPosition != Unit.Position) {
				_currentHeight = Mathf.MoveTowards(_currentHeight, _maxFlyHeight, YoyoSpeedUp * UnityEngine.Time.deltaTime);
				if (_currentHeight.Equals(_maxFlyHeight) || _currentHeight > _maxFlyHeight) {
					_moveDown = true;
				}
			}
			// Replaces y entirely: the bob height plus the shared sine wiggle.
			pos.y = _currentHeight + Config.WiggleHeight * Mathf.Sin(_wiggleTime * WiggleSpeed);
			return pos;
		}

	}

}
