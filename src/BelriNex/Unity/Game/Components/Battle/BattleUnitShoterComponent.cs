/*
 * Presents a battle unit's model and names itself after the unit id. If the unit's graphics config
 * sets PrepareForAttack, it listens for prepare-to-attack and target-change events to flash the
 * weapon and retarget the shooter. Setting Death to true plays the death sound, drops these
 * listeners and hands the model to BattleUnitDeath. When the unit is not over a building, Update
 * then sinks the body to a random ground height and keeps it wobbling.
 */
using UnityEngine;
using Unity.Utils;
using BelriNex.Model.Config;
using BelriNex.Model.Battle;

namespace BelriNex.Unity.Game.Components.Battle
{
	public class BattleUnitShoterComponent : ShoterComponent, IShowDeath
	{
		private const float SpeedDown = 0.4f;
		private const float DeathYPos = 0.16f;
	    private const float WiggleSpeed = 1f;
	    private const float WiggleAngle = 3f;

		protected BattleUnit Unit;

		private readonly bool _hasPrepareForAttack;

		private bool _death;
		private bool _dropDown;
		private float _deathY;
		private bool _resetRotate;
		private float _wiggleTime;

		public BattleUnitShoterComponent(BattleUnit unit, GameObject model)
			: base("unit_#"+unit.Id, null)
		{
			Unit = unit;
			SetModel(model);

			var unitCfg = ConfigGraphics.GetUnitConfig(unit.Description.Name, unit.Level);
			_hasPrepareForAttack = unitCfg.PrepareForAttack;
			if (_hasPrepareForAttack)
			{
				unit.AddEventOnPrepareToAttack(UnitOnPrepareToAttack);
				unit.AddEventOnTargetChanged(UnitOnTargetChanged);
			}
		}

		public override void Destroy()
		{
			base.Destroy();
			RemoveEvents();
		}

		public void PrepareForBattle() {}

		public bool Death
		{
			get { return _death; }
			set
			{
				// Only the first true has any effect and false is ignored, so death can't be
				// undone. RemoveEvents nulls Unit, so the building check and the sound must come
				// before it.
				if (value && !_death)
				{
					_death = true;
					var drop = !Unit.PositionOverBuilding();
					Share.SoundManager.PlayUnitDeathSound(Unit.Description.Id, Unit.Id);
					RemoveEvents();
					ShowDeath(drop);
				}
			}
		}

		public bool NeedDestroyContainer { get { return false; } }

		public void Update()
		{
			if (!_dropDown)
				return;

			var tr = Root.transform;
			var pos = tr.position;
			// The body falls at 0.4 units per second while its rotation eases upright at 90
			// degrees per second; dropping from y 1.0 to a ground height of 0.2 takes 2 seconds.
			// The clamp stops it at the target height.
			if (pos.y > _deathY)
			{
				pos.y -= SpeedDown*Time.deltaTime;
				if (pos.y < _deathY)
					pos.y = _deathY;
				tr.position = pos;
				tr.localRotation = Quaternion.RotateTowards(tr.localRotation, Quaternion.identity, 90*Time.deltaTime);
			}
			else
			{
			    _wiggleTime += Time.deltaTime;

			    // The two sine rates, 0.9 and 1.1, differ, so the tilts around X and Z drift out
			    // of phase, each staying within ±3 degrees.
			    var wiggle = Quaternion.Euler(
			        WiggleAngle*Mathf.Sin(_wiggleTime*WiggleSpeed*0.9f), 
                    0,
			        WiggleAngle * Mathf.Sin(_wiggleTime * WiggleSpeed * 1.1f)
			        );

				// The first frames ease toward the wiggle so the landing pose doesn't snap; once
				// the rotation matches exactly, it follows the wiggle directly.
				if (_resetRotate)
				{
					tr.localRotation = Quaternion.RotateTowards(tr.localRotation, wiggle, 90 * Time.deltaTime);
					if (tr.localRotation== wiggle)
						_resetRotate = false;
				}
				else
				    tr.localRotation = wiggle;
			}
		}

		protected virtual void UnitOnPrepareToAttack(int hitTime, LiveBattleObject liveBattleObject)
		{
			ShowFlash(liveBattleObject);
		}

		protected virtual void UnitOnTargetChanged(LiveBattleObject liveBattleObject)
		{
			var shoter = Shoter;
			if (shoter != null)
				shoter.GotoNextTarget();
		}

		private void RemoveEvents()
		{
			if (Unit == null)
				return;
			if (_hasPrepareForAttack)
			{
				Unit.RemoveEventOnPrepareToAttack(UnitOnPrepareToAttack);
				Unit.RemoveEventOnTargetChanged(UnitOnTargetChanged);
			}
			Unit = null;
		}

		protected virtual void ShowDeath(bool withGrave)
		{
			if (Model == null)
               return;
			if (withGrave)
				StartDropGrave();
			var cmp = Model.GetComponent<BattleUnitDeath>();
		    if (cmp != null)
		    {
				cmp.DoDeath(withGrave);
			}
			else
		    {
				Debug.LogWarning(string.Format("Unit={0} model={1} has not BattleUnitDeath", Unit, Model), Root);
		    }

		}

		protected void StartDropGrave()
		{
			_dropDown = true;
			// Float Random.Range picks a resting height from 0.16 to 0.26.
			_deathY = UnityEngine.Random.Range(DeathYPos, 0.26f);
			_resetRotate = true;
		}
	}
}
