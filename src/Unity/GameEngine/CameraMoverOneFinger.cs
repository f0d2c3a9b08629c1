/*
 * One-finger gesture: each update pans the camera by the fingers' average movement, which
 * CameraMover then commits.
 */
using Common.Nexus;
using UnityEngine;

namespace Unity.GameEngine
{
    class CameraMoverOneFinger : CameraMoverState
    {
        private readonly CameraMoverInfo _info;

        public CameraMoverOneFinger(CameraMoverInfo info)
        {
            _info = info;
        }

        public override void Update()
        {
            _info.MoveByDelta();
        }
    }
}
