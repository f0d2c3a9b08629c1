/*
 * Holds a finger's id with its initial and current screen and plane positions; Delta points from
 * the current plane position back to the initial one.
 */
namespace Unity.GameEngine
{
    using UnityEngine;

    public struct FingerInfo
    {
        internal int Id;
        
        internal Vector2 InitialScreenPos;
        internal Vector3 InitialPlanePos;
        
        internal Vector2 CurrentScreenPos;
        internal Vector3 CurrentPlanePos;

        public Vector3 Delta => InitialPlanePos - CurrentPlanePos;
    }
}
