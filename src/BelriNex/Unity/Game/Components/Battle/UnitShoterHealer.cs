/*
 * Keeps the base shooter behaviour, but ignores target changes, so none of the base reaction to a
 * target change runs.
 */
using BelriNex.Model.Battle;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Battle {

	public class UnitShoterHealer : BattleUnitShoterComponent {

		public UnitShoterHealer(BattleUnit unit, GameObject model) : base(unit, model) {
		}

		protected override void UnitOnTargetChanged(LiveBattleObject liveBattleObject) {
			// ignored
		}

	}

}
