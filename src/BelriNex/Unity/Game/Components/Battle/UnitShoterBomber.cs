/*
 * Routes a bomber unit's attack and death events to a BomberAnimatorUnity found among the model's
 * children. On attack, the bomb drops at the target's view position and the body flies away.
 * Nothing happens when no animator is found.
 */
using BelriNex.Model.Battle;
using BelriNex.Unity.Game.Components;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Battle {

	public class UnitShoterBomber : BattleUnitShoterComponent {

		private BomberAnimatorUnity _animator;

		public UnitShoterBomber(BattleUnit unit, GameObject model) : base(unit, model) {
		}

		private BomberAnimatorUnity UnityAnimator {
			get {
				if (_animator == null) {
					_animator = Model.GetComponentInChildren<BomberAnimatorUnity>();
				}
				return _animator;
			}
		}

		protected override void UnitOnPrepareToAttack(int hitTime, LiveBattleObject liveBattleObject) {
			if (UnityAnimator != null) {
				var pos = View.Model2View(liveBattleObject.Position);
				UnityAnimator.DropBomb(pos);
				UnityAnimator.StartFlyAway();
			}
		}

		/// <summary>
		/// Does not call the base. A grave drops only when an animator exists and withGrave is set.
		/// </summary>
		protected override void ShowDeath(bool withGrave) {
			if (UnityAnimator != null) {
				UnityAnimator.ShowDeath(withGrave);
				if (withGrave) {
					StartDropGrave();
				}
			}
		}

	}

}
