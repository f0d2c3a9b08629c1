/*
 * Checks at a randomized interval whether the building can be upgraded, and refreshes the
 * BuildingUpgradeIcon inside the building's model only when that answer or the home-base ruined
 * state changes. Update must be called regularly, and UpdateNow makes the next call run the check.
 */
using BelriNex.Model.User;
using BelriNex.Client.Net;
using BelriNex.Unity.Game.BuildingGameObject;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.BuildingGameObject
{
    class BuildingUpgradeIconComponent : IUpdatableIcon
    {
        private const float CheckPeriod = 2;

        private readonly CityService _cityService;
        private readonly BuildingModelComponent _object;
        private readonly int _buildingIndex;

        private bool _lastCanUpgrade;
        private float _nextTimeCheck;

        private bool _lastRuined;

        public BuildingUpgradeIconComponent(
            CityService cityService,
            BuildingModelComponent model,
            int buildingIndex)
        {
            _cityService = cityService;
            _object = model;
            _buildingIndex = buildingIndex;
            _lastRuined = _object.RuinedAtHomeBase;
        }

        #region public

        /// <summary>
        /// forces the check on the next update.
        /// </summary>
        public void UpdateNow()
        {
            _nextTimeCheck = 0;
        }

        public void Update()
        {
            if (_object.Model == null || Time.realtimeSinceStartup < _nextTimeCheck)
                return;

            // The interval is 2 × (0.5 to 1.5), that is 1 to 3 seconds, so many buildings do not
            // all check in the same frame.
            _nextTimeCheck = Time.realtimeSinceStartup + CheckPeriod* (Random.value + 0.5f); // не одновременно                
            
            // While the building is under construction the service is not asked at all.
            var canUpgrade = (!_object.Building.UnderConstruction) && (_cityService.Upgrade(_buildingIndex, false) == ChangeCityReply.Success);

            var ruinedChanged = !(_lastRuined == _object.RuinedAtHomeBase);
            if (ruinedChanged)
            {
                // Flipping the flag brings it back in line with the current ruined state.
                _lastRuined = !_lastRuined;
            }

            if (canUpgrade != _lastCanUpgrade || ruinedChanged)
                UpdateIcon(canUpgrade);
        }

        #endregion

        #region private

        private void UpdateIcon(bool canUpgrade)
        {
            if (_object.Model!=null)
            {
                // The last answer is recorded only when a model exists, so a missed refresh is
                // retried on a later check.
                _lastCanUpgrade = canUpgrade;
                var icon = _object.Model.GetComponentInChildren<BuildingUpgradeIcon>();
                if (icon != null)
                    icon.Init(canUpgrade);
            }
        }

        #endregion

    }
}
