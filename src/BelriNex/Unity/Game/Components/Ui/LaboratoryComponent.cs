/*
 * Drives the research timer icon above a laboratory and hides it during construction. Each frame
 * it feeds the timer the text, progress fraction and research sprite. It also toggles the
 * building's working animation by whether research is running.
 */
using Common.Geometry;
using BelriNex.Model.User;
using BelriNex.Unity.Game.BuildingGameObject;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Home;
using Unity.Localization;
using static Unity.Utils.PoolManager;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Ui
{
	public class LaboratoryComponent : UiOverModel
	{
		private readonly LaboratoryBuilding _building;
		private readonly LaboratoryTimer _timerUpdater;
		private int _lastDescriptionId;
		private readonly BuildingWorkingAnimationController _workingAnimationController;

		public LaboratoryComponent(GameObject buildingModel, LaboratoryBuilding building, PooledObject icon) : base(buildingModel, icon) {
			_building = building;
			_timerUpdater = icon.Model.GetComponent<LaboratoryTimer>();
			_workingAnimationController = new BuildingWorkingAnimationController(_building, OwnerTransform);
		}

		/// <summary>
		/// Caches the formatted time so it is rebuilt only when the whole-second value changes.
		/// </summary>
		private int _lastSeconds;
		private string _lastStr;

		public override void Update() {
			Enabled = !_building.UnderConstruction;
			string timeString = null;
			if (_building.Busy) {
				var duration = _building.TimeLeft;
				int seconds = (int) duration.TotalSeconds;
				if (seconds != _lastSeconds) {
					_lastSeconds = seconds;
					_lastStr = TimeUtils.ToUiString(duration);
				}

				timeString = _lastStr;
			}

			float progressBar = 0f;
			if (timeString != null) {
				var required = _building.RequiredDuration;
				// Example: 60 s required with 15 s left gives 45 / 60 = 0.75.
				progressBar = (float) ((required - _building.DurationLeft()).TotalSeconds / required.TotalSeconds);
			}

			// The first argument tells the timer the lab is idle; the bar stays 0 whenever no
			// research runs.
			_timerUpdater.UpdateInfo(!_building.Busy, progressBar, timeString, GetSprite());
			_workingAnimationController.Update(_building.Busy);

			base.Update();
		}

		/// <summary>
		/// Returns a sprite only on the call where the research id changes and is non-zero; on
		/// every other call it returns null.
		/// </summary>
		private Sprite GetSprite() {
			Sprite icon = null;
			int researchId = _building.ResearchId;
			if (_lastDescriptionId != researchId) {
				_lastDescriptionId = researchId;
				if(_lastDescriptionId != 0)
					icon = Share.PrefabLinks.UnitLinks.GetWeaponSprite(_building.ResearchType, _lastDescriptionId, _building.ResearchLevel);
			}
			return icon;
		}
	}
}
