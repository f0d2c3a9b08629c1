/*
 * Shows buildings as damaged when the Home scene starts and counts down until each one is
 * restored. The constructor reads damages in the same order as buildings and adds each entry above
 * zero. Every fully destroyed building adds 0.15 s to the start delay of the ones after it.
 * AddDestroyed attaches a progress component and marks the IHomeRestore parts as ruined. Update is
 * polled each frame and lowers the remaining times; when a time runs out, RemoveDestroyed takes
 * off the progress, clears the ruined state and calls the callback.
 */
using BelriNex.Model.Config;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Components;
using BelriNex.Unity.Game.Components.Ui;
using Unity.Utils;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

namespace BelriNex.Unity.Game.Ui.Home
{
	/// <summary>
	/// Пример: разрушенные здания при старте сцены Home
	/// </summary>
	public class ShowDestroyedBuildingsAtBase
	{
		/// <summary>
		/// Upper ends, in seconds, of the restore time: it runs from 2 s at 0% damage to 7 s, or 10
		/// s for mines, at 100%.
		/// </summary>
		private const float MaxRestoreTime = 7;
		private const float MaxRestoreResourceTime = 10;
		private readonly PoolManager.PoolOne _iconPoolProgressbar;
		private readonly SelectedBuildingSimple.GetBuildingContainer _getBuildingContainer;
		private readonly OnBuildingRestored _onBuildingRestored;
		private readonly List<DestroyedBuilding> _destroyedBuildings = new List<DestroyedBuilding>();

		class DestroyedBuilding
		{
			public Building Bld;
			public IComponent Progress;
			public Container<IComponent> Container;
			public float RestoredTime;
		}

		public delegate void OnBuildingRestored(Building building);

		public ShowDestroyedBuildingsAtBase(bool doRestoring,
			Buildings buildings,
			int[] damages,
			PoolManager.PoolOne iconPoolProgressbar,
			SelectedBuildingSimple.GetBuildingContainer getBuildingContainer,
			OnBuildingRestored onBuildingRestored)
		{
			_iconPoolProgressbar = iconPoolProgressbar;
			_getBuildingContainer = getBuildingContainer;
			_onBuildingRestored = onBuildingRestored;
			var addonTime = 0f;
			// damages[i] refers to buildings[i], so buildings needs at least damages.Length
			// entries.
			for (var i = 0; i < damages.Length; i++)
			{
				var destroyedPercent = damages[i];
				if (destroyedPercent > 0)
				{
					AddDestroyed(buildings[i], destroyedPercent, doRestoring, addonTime);
					// For example, three buildings at 100% get delays of 0, 0.15 and 0.3 s; partly
					// damaged buildings do not add to the delay.
					if (destroyedPercent >= 100)
						addonTime += 0.15f;
				}
			}
		}

		/// <summary>
		/// Обновляет время восстановления разрушенных зданий.
		/// </summary>
		/// <returns>true - нет восстанавливаемых зданий</returns>
		public bool Update()
		{
			var i = _destroyedBuildings.Count;
			var dt = Time.deltaTime;
			// The loop runs backwards so RemoveAt does not shift entries that have not been
			// visited yet.
			while (i-- > 0)
			{
				var x = _destroyedBuildings[i];

				x.RestoredTime -= dt;
				if (x.RestoredTime <= 0)
				{
					RemoveDestroyed(i);
				}
			}
			return _destroyedBuildings.Count == 0;
		}

		public bool IsBuildingRestoring(Building building)
		{
			return _destroyedBuildings.Any(db => db.Bld == building);
		}

		public void AddDestroyed(Building building, int destroyedPercent, bool doRestoring, float addonTime)
		{

			// Traps and walls get no entry, so IsBuildingRestoring returns false for them and the
			// callback never fires for them.
			if (building.Description.SpecialType == SpecialBuilding.Trap)
				return;

			if (building.Description.SpecialType == SpecialBuilding.Wall)
				return;

			var container = _getBuildingContainer(building);
			if (container == null)
			{
				Debug.LogWarning("Undefined container for building: " + building + " destroyedPercent=" + destroyedPercent);
				return;
			}

			container.RemoveAllOf<UiJointTransformComponent>();


			float restoredTime;
			ProgressByTimeComponent progress;
			if (doRestoring)
			{
				// Worked example: a non-mine at 50% gives Lerp(2, 7, 0.5) = 4.5 s, and a mine
				// gives 6 s, plus addonTime; Lerp clamps t, so damage above 100 still gives the
				// maximum.
				restoredTime = addonTime + Mathf.Lerp(2, building is MineBuilding ? MaxRestoreResourceTime : MaxRestoreTime, destroyedPercent / 100f);
				progress = new ProgressByTimeComponent(container.Get<I3DModelComponent>().Root, restoredTime, _iconPoolProgressbar.GetPooledObject());
				container.Add(progress);
			}
			else
			{
				// With no restoring, the time stays float.MaxValue, so the entry never expires and
				// Update keeps returning false.
				restoredTime = float.MaxValue;
				progress = null;
			}
			var dst = new DestroyedBuilding
			{
				Bld = building,
				Container = container,
				RestoredTime = restoredTime,
				Progress = progress
			};
			_destroyedBuildings.Add(dst);

			foreach (var restore in container.AllOf<IHomeRestore>())
			{
				restore.SetRuined(true);
			}

		}

		private void RemoveDestroyed(int index)
		{
			var destroyedBuilding = _destroyedBuildings[index];
			_destroyedBuildings.RemoveAt(index);

			destroyedBuilding.Container.Remove(destroyedBuilding.Progress, true);

			foreach (var restore in destroyedBuilding.Container.AllOf<IHomeRestore>())
			{
				restore.SetRuined(false);
			}

			// The callback is optional and runs only after the building has been removed from the
			// list and its parts are no longer ruined.
			if (_onBuildingRestored != null)
				_onBuildingRestored(destroyedBuilding.Bld);
		}
	}
}
