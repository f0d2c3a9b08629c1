/*
 * Shows a countdown bar above a building under construction or an obstacle being collected. The
 * first constructor sets the building and the second only the obstacle; Update reads whichever one
 * is set.
 */
using Common.Geometry;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Home;
using Unity.Localization;
using Unity.Utils;
using static Unity.Utils.PoolManager;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Ui
{
	internal class ProgressComponent : UiOverModel
	{
		private readonly Building _building;
		private readonly Obstacle _obstacle;
		private readonly BuildingProgressBar _progressUpdater;

		public ProgressComponent(GameObject buildingModel, Building building, PooledObject icon) : base(buildingModel, icon) {
			_building = building;
			_progressUpdater = icon.Model.GetComponent<BuildingProgressBar>();
		}

		public ProgressComponent(GameObject buildingModel, Obstacle obstacle, PooledObject icon) : this(buildingModel, (Building) null, icon) {
			_obstacle = obstacle;
		}

		private int _lastSeconds;
		private string _lastStr;

		public override void Update() {
			// The building takes priority; with neither set, the bar hides.
			var needUpdate = _building != null ? _building.UnderConstruction : _obstacle != null && _obstacle.InCollectProgress();
			if (needUpdate) {
				var timeLeft = _building != null ? _building.BuildTimeLeft() : _obstacle.CollectTimeLeft();
				var fullBuildTime = _building != null ? _building.NextLevelDescription.BuildTime : _obstacle.CollectDuration();

				int seconds = (int) timeLeft.TotalSeconds;
				if (seconds != _lastSeconds) {
					_lastSeconds = seconds;
					_lastStr = TimeUtils.ToUiString(timeLeft);
				}
				// progress is the fraction remaining, so the bar shows 1 - progress; with 100 s
				// total and 25 s left it shows 0.75, and the clamp keeps at least 0.04 visible.
				var progress = (float) (timeLeft.Ticks / (double) fullBuildTime.Ticks);

				_progressUpdater.UpdateInfo(Mathf.Clamp(1f - progress, 0.04f, 1f), _lastStr);
				Enabled = true;
			}
			else {
				Enabled = false;
			}

			base.Update();
		}
	}
}
