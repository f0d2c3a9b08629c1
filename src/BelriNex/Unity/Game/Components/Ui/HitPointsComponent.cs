/*
 * Shows a health bar over a battle object and plays a heal highlight on its model. Tick compares
 * current hit points with the last seen value and triggers UnitRecovered when they rise. It shows
 * the bar only while the fraction is strictly between 0 and 1. The bar starts hidden and is
 * initialised the first time it is shown.
 */
using System;
using Common.Geometry;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Unity.Game.Ui;
using Unity.Utils;
using static Unity.Utils.PoolManager;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Ui
{
	public class HitPointsComponent : UiOverModel, ITickComponent
	{
		private readonly LiveBattleObject _object;
		private readonly BelriNex.Unity.Game.Ui.Battle.HitPointsBar _hitPointsBar;
		private readonly float _biggerUnit;
		private UnitRecovered _unitRecovered;
		/// <summary>
		/// -1 marks that no reading was taken yet, so the first Tick always goes on past the change
		/// check.
		/// </summary>
		private int _lastHp = -1;

		public HitPointsComponent(LiveBattleObject obj, GameObject model, PooledObject hitpoints, float biggerUnit) : base(model, hitpoints) {
			_object = obj;
			_biggerUnit = biggerUnit;
			_hitPointsBar = hitpoints.Model.GetComponent<BelriNex.Unity.Game.Ui.Battle.HitPointsBar>();
			Enabled = false;
		}

		/// <summary>
		/// Traps get no bar and yield null; the HQ passes bigger-unit value 1, all other buildings
		/// 0.
		/// </summary>
		public static HitPointsComponent Create(BelriNex.Model.Battle.BattleBuilding building, GameObject model) {
			var trap = building.Description.SpecialType == SpecialBuilding.Trap;
			if (trap)
				return null;
			var hp = Share.Pools.BattlePool.GetPooledObject(BattlePoolManager.Effect.BuildingHitPointsBar, 4);
			var biggerUnit = building.Description.SpecialType == SpecialBuilding.Hq ? 1f : 0f;
			return new HitPointsComponent(building, model, hp, biggerUnit);
		}
		
		public void Tick() {
			int hp = _object.HitPoints;
			if (hp == _lastHp) return;// no change
			// анимация лечения
			if (_lastHp > 0) {// нет анимации при первом запуске
				if (hp > _lastHp)
					ShowRecovered();
			}
			_lastHp = hp;

			// Example: 30 of 120 hit points gives 0.25, so the bar shows; 120 of 120 gives 1 and
			// hides it.
			float value = (float) hp / _object.MaxHitPoints;
			// Values within 0.001 of what the bar already shows are skipped, so the bar is not
			// rewritten.
			if (Math.Abs(_hitPointsBar.Hp - value) < 0.001f) return; // no change
			if (value > 0 && value < 1) { // > 0 and < 1
				if (!Enabled) {
					Enabled = true;
					_hitPointsBar.Init(_biggerUnit);
				}

				_hitPointsBar.Hp = value;
			}
			else if (Enabled) { // <= 0 or >= 1
				Enabled = false;
			}
		}
		
		#region Recovered Animation

		/// <summary>
		/// Looks up UnitRecovered once among the model's children and caches it; if none exists it
		/// only logs a warning.
		/// </summary>
		private void ShowRecovered() {
			if (OwnerTransform == null) return; // NB: бывает
			if (_unitRecovered == null) {
				_unitRecovered = OwnerTransform.GetComponentInChildren<UnitRecovered>();
				if (_unitRecovered == null) {
					Debug.LogWarning("Undefined UnitRecovered at " + OwnerTransform.gameObject, OwnerTransform.gameObject);
					return;
				}
			}

			_unitRecovered.StartRecovery();
		}

		#endregion
	}
}
