/*
 * Plays a theft animation each time the unit prepares to attack a building that still holds gold
 * or steam. It hides the animation on a target change or on death.
 */
using BelriNex.Model.Battle;
using UnityEngine;
using RT = BelriNex.Model.Types.ResourceId;

namespace BelriNex.Unity.Game.Components.Battle {

	public class UnitShoterThief : BattleUnitShoterComponent {

		private ThiefAnimatorUnity _animator;

		private LiveBattleObject _lastTarget;

		private bool _lastHaveRes;

		public UnitShoterThief(BattleUnit unit, GameObject model) : base(unit, model) {
		}

		private ThiefAnimatorUnity UnityAnimator {
			get {
				if (_animator == null) {
					_animator = Model.GetComponentInChildren<ThiefAnimatorUnity>();
				}
				return _animator;
			}
		}

		/// <summary>
		/// Whether the target is a building is cached per target. HaveGoldOrSteam returning 1 means
		/// gold, and any other positive value means steam. A non-positive value stops checks until
		/// the target changes.
		/// </summary>
		protected override void UnitOnPrepareToAttack(int hitTime, LiveBattleObject liveBattleObject) {
			if (liveBattleObject != _lastTarget) {
				_lastTarget = liveBattleObject;
				_lastHaveRes = liveBattleObject is BattleBuilding;
			}
			if (_lastHaveRes) {
				var haveRes = ((BattleBuilding)_lastTarget).HaveGoldOrSteam();
				if (haveRes > 0) {
					UnityAnimator.AnimateTheftResource(haveRes == 1 ? RT.Gold : RT.Steam, View.Model2View(_lastTarget.Position));
				} else {
					_lastHaveRes = false;
				}
			}
		}

		/// <summary>
		/// Hides the theft animation before the base handles the new target.
		/// </summary>
		protected override void UnitOnTargetChanged(LiveBattleObject liveBattleObject) {
			UnityAnimator.HideAnimation();
			base.UnitOnTargetChanged(liveBattleObject);
		}

		protected override void ShowDeath(bool withGrave) {
			UnityAnimator.HideAnimation();
			base.ShowDeath(withGrave);
		}

	}

}
