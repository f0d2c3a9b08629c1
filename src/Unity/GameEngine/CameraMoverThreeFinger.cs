/*
 * Three-finger gesture that tilts the camera by the vertical movement of the fingers' centroid. It
 * reads fingers 0 to 2, so three must be present.
 */
using UnityEngine;

namespace Unity.GameEngine
{
    class CameraMoverThreeFinger : CameraMoverState
    {
        private readonly CameraMoverInfo _info;

        private bool _inited;
        private bool _moved;
        private Vector2 _prevPosition;

        public CameraMoverThreeFinger(CameraMoverInfo info)
        {
            _info = info;
        }

        public override void Update()
        {
            if (_info.LockTilt)
            {
                return;
            }

            var screenPos = (_info[0].CurrentScreenPos + _info[1].CurrentScreenPos + _info[2].CurrentScreenPos) / 3f;
            if (!_inited)
            {
                _inited = true;
                _prevPosition = screenPos;
            }
            else
            {
                // Percent of screen height: 54 pixels up on a 1080-pixel screen gives 5. Moves
                // under 0.2 are ignored until the first tilt; after that every frame tilts.
                var tilt = (screenPos - _prevPosition).y / Screen.height * 100;
                if (_moved || Mathf.Abs(tilt) > 0.2)
                {
                    _info.Tilt(tilt);
                    _prevPosition = screenPos;
                    _moved = true;
                }
            }
        }

        public override void Release()
        {
        }
    }
}
