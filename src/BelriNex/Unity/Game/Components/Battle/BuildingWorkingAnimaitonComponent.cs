/*
 * Drives a gold mine's working animation in battle. It polls the building's fill state twice a
 * second and tells the controller whether the mine counts as working.
 */
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Unity.Game.BuildingGameObject;
using BelriNex.Model.User;
using UnityEngine;
using Unity.Utils;

namespace BelriNex.Unity.Game.Components.Battle
{
    internal class BuildingWorkingAnimaitonComponent : IComponent, IUpdatableComponent
    {
        private const float CheckPeriod = 0.5f;
        private readonly BuildingWorkingAnimationController _workingAnimationController;
        private float _nextTimeCheck;
        private readonly BattleBuilding _building;

        public BuildingWorkingAnimaitonComponent(BattleBuilding building, GameObject buildingModel)
        {
            _building = building;
            _workingAnimationController = new BuildingWorkingAnimationController(building, buildingModel.transform );
        }

        public void Update()
        {
            // Real time makes the period ignore time scale; _nextTimeCheck starts at 0, so the
            // first Update checks at once.
            if (Time.realtimeSinceStartup >= _nextTimeCheck)
            {
                _nextTimeCheck = Time.realtimeSinceStartup + CheckPeriod;
                // Full and Filled both count as working; any other fill state passes false.
                _workingAnimationController.Update(_building.Fill == BuildingFill.Full || _building.Fill == BuildingFill.Filled);
            }
        }

        public static BuildingWorkingAnimaitonComponent Create(BattleBuilding building, GameObject buildingModel)
        {
            var special = building.Description.SpecialType;
            // Only gold mines get this component, and every other building returns null, which
            // callers must handle.
            if (special == SpecialBuilding.GoldMine)
                return new BuildingWorkingAnimaitonComponent(building, buildingModel);
            return null;
        }
    }
}
