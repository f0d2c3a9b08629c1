/*
 * Gives this unit type the base position and rotation behaviour unchanged; it only forwards its
 * constructor arguments.
 */
using BelriNex.Model.Battle;
using BelriNex.Unity.Game.Ui.Battle;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Battle {

	public class UnitKamikadzeePositionAndRotationComponent : UnitPositionAndRotationComponent {
		
		public UnitKamikadzeePositionAndRotationComponent(BattleScene scene, GameObject obj, IUnit unit) : base(scene, obj, unit) {
		}

	}

}
