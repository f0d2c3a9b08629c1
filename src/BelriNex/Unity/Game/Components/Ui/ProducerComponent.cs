/*
 * Drives the production timer icon above a producer building each frame. It derives busy,
 * paused-for-resources and full states from the queue. These go to the timer with remaining time,
 * progress and the current item's sprite. The working animation runs only while the building is
 * busy and not paused.
 */
using System;
using Common.Geometry;
using BelriNex.Model.User;
using BelriNex.Unity.Game.BuildingGameObject;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Home;
using static Unity.Utils.PoolManager;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Ui
{
	public class ProducerComponent : UiOverModel
	{
		private readonly ProducerBuilding _building;
		private readonly BarracksTimer _timerUpdater;
		private int _lastDescriptionId;
		private readonly BuildingWorkingAnimationController _workingAnimationController;

		public ProducerComponent(GameObject buildingModel, ProducerBuilding building, PooledObject icon) : base(buildingModel, icon) {
			_building = building;
			_timerUpdater = icon.Model.GetComponent<BarracksTimer>();
			_workingAnimationController = new BuildingWorkingAnimationController(_building, OwnerTransform);
		}

		public override void Update() {
			bool underConstruction = _building.UnderConstruction;
			Enabled = !underConstruction;
			// Busy needs a non-empty queue and no construction; full applies only when idle with
			// fill Filled; a paused busy queue means it is waiting for resources.
			bool busy = _building.QueueCount > 0 && !underConstruction;
			bool paused = _building.Paused;
			bool full = !busy && _building.Fill == BuildingFill.Filled;
			bool needResource = busy && paused;
			
			var leftTime = TimeSpan.Zero;
			double progressBarValue = 0;
			if (Enabled && !needResource && busy) {
				leftTime = _building.FirstDurationLeft;
				var duration = _building.FirstDuration;
				// Progress is computed in ticks; with 40 s total and 10 s left it is 30 / 40 =
				// 0.75.
				progressBarValue = (duration - leftTime).Ticks / (double) duration.Ticks;
			}

			_timerUpdater.UpdateInfo(needResource, full, !busy, (float)progressBarValue, leftTime, GetSprite);
			_workingAnimationController.Update(busy && !paused);
			
			base.Update();
		}

		/// <summary>
		/// Non-null only when the production id changes and is non-zero, using the learned level of
		/// that item.
		/// </summary>
		private Sprite GetSprite {
			get {
				Sprite icon = null;
				int descriptionId = _building.CurrentProductionDescriptionId;
				if (_lastDescriptionId != descriptionId) {
					_lastDescriptionId = descriptionId;
					if (_lastDescriptionId != 0)
						icon = Share.PrefabLinks.UnitLinks.GetWeaponSprite(_building.ProduceType, _lastDescriptionId, _building.Parent.Research.LearnedLevel(_building.ProduceType, _lastDescriptionId));
				}

				return icon;
			}
		}
	}
}
