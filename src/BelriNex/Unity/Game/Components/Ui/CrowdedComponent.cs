/*
 * Icon over a building, shown only when the building is finished and its fill is Filled. Enabled
 * is set on each update before the base update runs.
 */
using BelriNex.Model.User;
using BelriNex.Unity.Game.Ui;
using static Unity.Utils.PoolManager;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Ui {
    public class CrowdedComponent : UiOverModel {
        private readonly Building _building;

        public CrowdedComponent(GameObject buildingModel, Building building, PooledObject icon) : base(buildingModel, icon) {
            _building = building;
        }

        public override void Update() {
            Enabled = !_building.UnderConstruction && _building.Fill == BuildingFill.Filled;
            base.Update();
        }
    }
}
