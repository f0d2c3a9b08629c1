/*
 * Shows the collect icon over a mine and reacts to clicks on it. Update polls the mine at most
 * every half second of real time and shows the icon when the mine can be collected. It marks the
 * icon crowded when storage of the produced resource is full. It also pushes fill changes to every
 * IBuildingChangeFill under the model and runs the working animation while the mine is full or
 * filled. A click calls the collect callback and forces a check on the next Update.
 */
using Common.Geometry;
using BelriNex.Model.User;
using BelriNex.Unity.Game.BuildingGameObject;
using BelriNex.Unity.Game.Ui;
using Unity.Utils;
using static Unity.Utils.PoolManager;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Ui
{
	internal class MineBuildingCollectIconComponent : UiOverModel, IUpdatableIcon
	{
		/// <summary>
		/// Seconds of real time between checks of the mine state.
		/// </summary>
		private const float CheckPeriod = 0.5f;

		private readonly MineBuilding _building;
		private readonly MineBuildingCollectIconComponent.MineBuildingCollect _onCollect;
		private readonly MineBuildingCollectIconSwitcher _iconSwitcher;

		public delegate void MineBuildingCollect(MineBuilding mine);

		public MineBuildingCollectIconComponent(MineBuilding building, MineBuildingCollectIconComponent.MineBuildingCollect onCollect, GameObject buildingModel, PooledObject icon) : base(buildingModel, icon) {
			_building = building;
			_onCollect = onCollect;
			_iconSwitcher = icon.Model.GetComponent<MineBuildingCollectIconSwitcher>();
			_iconSwitcher.SetButtonAction(OnIconClick);
			_workingAnimationController = new BuildingWorkingAnimationController(_building, OwnerTransform);
			ScaleIconByDistance = MineIconScaleByDistance;
		}

		/// <summary>
		/// Icon scale is 1.5 at distance 10 and 0.55 at distance 60.
		/// </summary>
		public static readonly UiJointTransformComponent.ScaleByDistance MineIconScaleByDistance = new UiJointTransformComponent.ScaleByDistance {
			MinDistance = 10f,
			ScaleOnMinDistance = 1.5f,
			MaxDistance = 60f,
			ScaleOnMaxDistance = 0.55f,
		};

		private float _nextTimeCheck;
		private BuildingFill _lastFill;
		private readonly BuildingWorkingAnimationController _workingAnimationController;

		/// <summary>
		/// Resetting the deadline to zero makes the next Update run the check at once.
		/// </summary>
		public void UpdateNow() {
			_nextTimeCheck = 0f;
		}

		private void OnIconClick() {
			_onCollect(_building);
			UpdateNow();
		}

		public override void Update() {
			if (Time.realtimeSinceStartup >= _nextTimeCheck) {
				_nextTimeCheck = Time.realtimeSinceStartup + CheckPeriod;
				Enabled = _building.CanBeCollected;
				if (Enabled) {
					// A filled capacity of 1 or more means storage is full and switches to the
					// crowded sprite.
					_iconSwitcher.Crowded = Share.City.ResourceCapacityFilled(_building.MineLevel.ProductionResource) >= 1f;
				}
				
				if (_lastFill != _building.Fill) {
					_lastFill = _building.Fill;
					var changers = OwnerTransform.GetComponentsInChildren<IBuildingChangeFill>();
					foreach (var fill in changers) {
						fill.SetFill(_lastFill);
					}
				}
				_workingAnimationController.Update(Enabled && (_lastFill == BuildingFill.Full || _lastFill == BuildingFill.Filled));
			}
			base.Update();
		}
	}
}
