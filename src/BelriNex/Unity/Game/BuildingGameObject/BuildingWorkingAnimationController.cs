/*
 * Finds the BuildingWorkingAnimation under the owner's transform and passes the working flag to it
 * on each call, doing nothing while the building is under construction.
 */
using BelriNex.Model.User;
using UnityEngine;

namespace BelriNex.Unity.Game.BuildingGameObject
{
    public class BuildingWorkingAnimationController
    {
        private BuildingWorkingAnimation _workingAnimations;
        private readonly Transform _ownerTransform;
        private readonly IBuilding _building;

        private bool _inited;

        public BuildingWorkingAnimationController(IBuilding building, Transform ownerTransform)
        {
            _ownerTransform = ownerTransform;
            _building = building;
        }

        public void Update(bool working)
        {
            if (!_building.UnderConstruction)
            {
                // A found component compares equal to null once Unity has destroyed it, for
                // example when the model is replaced; clearing _inited makes the next block search
                // again.
                if (_inited && _workingAnimations == null)
                    _inited = false;

                // The search waits until the owner has children. If none holds the component,
                // _inited stays true with a null result, and the check above resets it so the next
                // call searches again.
                if (!_inited && _ownerTransform != null && _ownerTransform.childCount > 0)
                {
                    _inited = true;
                    _workingAnimations = _ownerTransform.GetComponentInChildren<BuildingWorkingAnimation>();
                }

                if (_workingAnimations != null)
                {
                    _workingAnimations.Working = working;
                }
            }
        }
    }
}
