/*
 * Right-drag gesture using finger 0. Horizontal distance from the start point rotates the camera
 * and vertical distance tilts it. Each step applies only the change since the last applied value.
 */
using Common.Nexus;
using UnityEngine;

namespace Unity.GameEngine
{
    class CameraMoverRightMouse : CameraMoverState
    {
        private readonly CameraMoverInfo _info;
        private float _prevAngle;
        private float _prevTilt;

        public CameraMoverRightMouse(CameraMoverInfo info)
        {
            _info = info;
        }

        public override void Update()
        {
            var distance = _info[0].CurrentScreenPos - _info[0].InitialScreenPos;
            var performed = false;

            if (!_info.LockRotate)
            {
                // 0.3 per pixel: a 100-pixel drag to the right gives 30, so the first step rotates
                // by -30.
                var angle = distance.x * 0.3f;
                if (Mathf.Abs(_prevAngle - angle) > 0.1f)
                {
                    _info.Rotate(_prevAngle - angle);
                    _prevAngle = angle;
                    performed = true;
                }
            }

            if (!_info.LockTilt)
            {
                // 0.2 per pixel; steps of 0.1 or less wait until they add up.
                var tilt = distance.y * 0.2f;
                if (Mathf.Abs(_prevTilt - tilt) > 0.1f)
                {
                    // Tilt overwrites _move, so the rotation's pan is committed first and a fresh
                    // frame is prepared.
                    if (performed)
                    {
                        _info.Commit();
                        _info.Prepare();
                    }
                    _info.Tilt(tilt - _prevTilt);
                    _prevTilt = tilt;
                }
            }
        }
    }
}
