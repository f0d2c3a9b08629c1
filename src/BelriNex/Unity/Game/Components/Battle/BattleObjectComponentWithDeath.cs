/*
 * Links a battle model object to its scene model, using type and id joined by "#" as the base
 * name. Update copies the model position into view space every frame, and a spell's death also
 * plays a spell death sound.
 */
using BelriNex.Model.Battle;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Battle
{
	public class BattleObjectComponentWithDeath : ObjectComponentWithDeath, IComponent, IUpdatableComponent
	{
		private readonly BattleObject _obj;

		public BattleObjectComponentWithDeath(BattleObject obj, GameObject model) : base(obj.Type + "#" + obj.Id)
		{
			_obj = obj;
			SetModel(model);
		}

		public void Update()
		{	
			Root.transform.position = View.Model2View(_obj.Position);
		}

		protected override void AnimateDeath()
		{
			base.AnimateDeath();

			if (_obj.Type == BattleObjectType.Spell)
			{
				Share.SoundManager.PlaySpellDeathSound(_obj.Id);
			}
		}
	}
}
