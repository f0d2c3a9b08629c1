/*
 * Shows a progress bar above a model that fills over a fixed number of seconds from creation, then
 * hides. Elapsed time adds up Time.deltaTime, so the bar follows scaled game time.
 */
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Home;
using static Unity.Utils.PoolManager;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Ui
{
	internal class ProgressByTimeComponent : UiOverModel
	{
		private readonly float _deltaTime;
		private float _time;
		private readonly BuildingProgressBar _progressUpdater;

		public ProgressByTimeComponent(GameObject model, float deltaTime, PooledObject icon) : base(model, icon) {
			_time = 0;
			_deltaTime = deltaTime;
			_progressUpdater = icon.Model.GetComponent<BuildingProgressBar>();
		}

		public override void Update() {
			_time += Time.deltaTime;
			// With a 2 s duration, 0.5 s elapsed gives 0.25.
			var progress = _time / _deltaTime;
			if (progress < 1) {
				_progressUpdater.UpdateInfo(progress, string.Empty);
				Enabled = true;
			}
			else {
				Enabled = false;
			}

			base.Update();
		}
	}
}
