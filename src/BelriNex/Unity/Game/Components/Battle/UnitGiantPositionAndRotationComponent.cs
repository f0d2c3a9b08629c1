/*
 * Positions a giant unit. When the unit prepares to attack a building that is not a wall, it lands
 * the unit, and it eases the height between flying height and ground by a fixed step. It
 * subscribes to the unit's prepare-to-attack event when built and unsubscribes in Destroy.
 */
using BelriNex.Model.Battle;
using BelriNex.Unity.Game.Ui.Battle;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Battle {
	
	public class UnitGiantPositionAndRotationComponent : UnitPositionAndRotationComponent, IComponent, IDestroyableComponent {

		private const float HeightDeltaByTick = 0.15f;

		private GiantAnimatorUnity _animator;

		private float _currentHeight;
		
		public UnitGiantPositionAndRotationComponent(BattleScene scene, GameObject obj, BattleUnit unit) : base(scene, obj, unit) {
			unit.AddEventOnPrepareToAttack(UnitOnPrepareToAttack);
			UnityAnimator.SetFlyFast();
			_currentHeight = Config.FlyingHeight;
		}

		/// <summary>
		/// Looks up the animator lazily, and looks again on later reads while none is found.
		/// </summary>
		private GiantAnimatorUnity UnityAnimator {
			get {
				if (_animator == null) {
					_animator = ModelTransform.GetComponentInChildren<GiantAnimatorUnity>();
				}
				return _animator;
			}
		}
		
		/// <summary>
		/// True only for a BattleUnit whose target is a BattleBuilding of any special type but
		/// Wall.
		/// </summary>
		public bool TargetIsBigBuilding {
			get {
				return Unit is BattleUnit && ((BattleUnit)Unit).Target is BattleBuilding
				       && !(((BattleBuilding)((BattleUnit)Unit).Target).Description.SpecialType == BelriNex.Model.Config.SpecialBuilding.Wall);
			}
		}

		private void UnitOnPrepareToAttack(int hitTime, LiveBattleObject liveBattleObject) {
			if (TargetIsBigBuilding) {
				UnityAnimator.Flying = false;
			}
		}

		protected override Vector3 PatchHeight(Vector3 pos) {
			// Aims for the ground while the animator is not flying or is attacking.
			var target = UnityAnimator.Flying && !UnityAnimator.Attack ? Config.FlyingHeight : 0;
			// The step is 0.15 per call and is not scaled by deltaTime. For example, a flying
			// height of 3 is left after 20 calls.
			_currentHeight = Mathf.MoveTowards(_currentHeight, target, HeightDeltaByTick);
			pos.y = FlyHeight + _currentHeight;
			return pos;
		}

		public override void Destroy() {
			base.Destroy();
			var battleUnit = Unit as BattleUnit;
			if (battleUnit != null) {
				battleUnit.RemoveEventOnPrepareToAttack(UnitOnPrepareToAttack);
			}
		}

	}

}
