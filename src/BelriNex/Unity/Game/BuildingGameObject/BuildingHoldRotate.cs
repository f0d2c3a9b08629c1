/*
 * Sets a building object's Y rotation from its model's rotation.
 */
using BelriNex.Model.User;
using UnityEngine;

namespace BelriNex.Unity.Game.BuildingGameObject
{
    public class BuildingHoldRotate : MonoBehaviour, IBuildingEnvironment
    {
        public void UpdateEnvironment(ICityObject building, NeighborInfo neighbors = null) {
            // Each step is a negated quarter turn: step 1 gives -90 degrees.
            this.transform.localRotation = Quaternion.Euler(0, -(int) building.Rotation * 90.0f, 0);
        }
    }
}
