/*
 * Shows a collect effect for a resource and count at a Unity Vector3 position.
 */
using BelriNex.Model.Types;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui
{
    public interface ICollectResources2D
    {
        void ShowResourceCollectEffect2D(ResourceId resourceId, int count, Vector3 unityPosition);
    }
}
