/*
 * Shows a target icon over an object for 0.45 s after its last refresh. A static map from id to
 * end time is shared by all instances, so a repeated request refreshes the existing icon instead
 * of adding another.
 */
using System.Collections.Generic;
using BelriNex.Unity.Game.Ui;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Battle {
	public class UnitTargetComponent : UiOverModel {

		private const float TargetLifeTime = 0.45f;

		private static readonly Dictionary<int, float> TargetIconsEndTime = new Dictionary<int, float>();

		/// <summary>
		/// Returns true only when no entry exists. Otherwise it pushes the end time 0.45 s past now
		/// and returns false.
		/// </summary>
		public static bool CheckCreateTargetAt(int buildingId) {
			float time;
			if (!TargetIconsEndTime.TryGetValue(buildingId, out time)) {
				return true;
			}
			TargetIconsEndTime[buildingId] = (Time.time + TargetLifeTime);
			return false;
		}

		/// <summary>
		/// Entries are never removed one by one, so this is the only way to empty the map.
		/// </summary>
		public static void ClearTargetsTimer() {
			TargetIconsEndTime.Clear();
		}

		private readonly int _buildingId;

		public UnitTargetComponent(int buildingId, GameObject buildingModel, PoolManager.PooledObject targetIcon) : base(buildingModel, targetIcon) {
			_buildingId = buildingId;
			TargetIconsEndTime[buildingId] = Time.time + TargetLifeTime;
			LocalOffsetBoundsScale = 0.5f;
			OffsetFromCamera = 0;
		}

		public override void Update() {
			// For example, a refresh at 10.0 keeps the icon enabled until 10.45.
			Enabled = TargetIconsEndTime[_buildingId] >= Time.time;
			base.Update();
		}

	}

}
