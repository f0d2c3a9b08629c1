/*
 * Two-finger gesture that, after a short delay, decides once whether the fingers are pinching,
 * tilting or rotating, then keeps that mode for the life of the state. Each update first derives
 * the finger separation, each finger's travel and the midpoint shift, all measured from the start
 * positions, and then scores the three modes. A mode wins only when combined travel exceeds 3% of
 * screen height and its score is above 0.2 and twice each other score. Locks block tilt and
 * rotate, but not pinch.
 */
using Common.Nexus;
using Unity.Utils;
using UnityEngine;

namespace Unity.GameEngine
{
    class CameraMoverTwoFinger : CameraMoverState
    {
        private readonly CameraMoverInfo _info;

        /// <summary>
        /// Stays Undefined until DetectState picks a mode; once set, it is not changed.
        /// </summary>
        private TwoFingerState _state;
        private float _prevAngle;

        private float _prevMagnitude = 1;
        private bool _initedTilt;
        private bool _movedTilt;
        private Vector2 _prevPositionTilt;

        // Optimization
        private Vector2 _initialDelta;
        private Vector2 _currentDelta;
        private Vector2 _d0;
        private Vector2 _d1;
        private Vector2 _initialCenter;
        private Vector2 _currentCenter;
        private float _minDy;
        private float _maxDx;
        private float _currentMagnitude;
        private float _initialMagnitude;
        private float _delta0Magnitude;
        private float _delta1Magnitude;
        private float _sumMovement;
        private int _frames;

        public CameraMoverTwoFinger(CameraMoverInfo info)
        {
            _info = info;
            _frames = 0;
        }

        public override void Update()
        {
            // The first two updates are skipped, so classification starts on the third.
            if (_frames++ < 2)
            {
                return;
            }
            Precalc();
            if (_state == TwoFingerState.Undefined)
            {
                DetectState();
            }
            if (_state != TwoFingerState.Undefined)
            {
                Perform();
            }
        }

        private void Precalc()
        {
            _initialDelta = _info[0].InitialScreenPos - _info[1].InitialScreenPos;
            _currentDelta = _info[0].CurrentScreenPos - _info[1].CurrentScreenPos;
            _d0 = _info[0].CurrentScreenPos - _info[0].InitialScreenPos;
            _d1 = _info[1].CurrentScreenPos - _info[1].InitialScreenPos;

            _currentCenter = (_info[0].CurrentScreenPos + _info[1].CurrentScreenPos) / 2;
            _initialCenter = (_info[0].InitialScreenPos + _info[1].InitialScreenPos) / 2;

            _minDy = Mathf.Min(Mathf.Abs(_d0.y), Mathf.Abs(_d1.y));
            _maxDx = Mathf.Max(Mathf.Abs(_d0.x), Mathf.Abs(_d1.x));
            _currentMagnitude = _currentDelta.magnitude;
            _initialMagnitude = _initialDelta.magnitude;
            _delta0Magnitude = _d0.magnitude;
            _delta1Magnitude = _d1.magnitude;
            // Total travel of both fingers in screen heights: 60 and 48 pixels on a 1080-pixel
            // screen give 0.1.
            _sumMovement = (_delta0Magnitude + _delta1Magnitude) / Screen.height;
        }

        private float ScaleProbability()
        {
            // Near 1 when combined travel equals the change in separation, as in a pure pinch:
            // each finger moving 50 pixels apart widens the gap by 100, a ratio of 1 and a score
            // of 1. Separation changes under 1 pixel count as 1.
            var scale = Mathf.Max(0, (1 - Mathf.Abs(1 - (_delta0Magnitude + _delta1Magnitude) / Mathf.Max(1f, Mathf.Abs(_initialMagnitude - _currentMagnitude)))));
            if (_sumMovement < 0.1)
            {
                // Small gestures are damped linearly: at 0.05 screen heights the score is halved.
                scale *= _sumMovement * 5;
            }
            return scale;
        }

        private float RotateProbability()
        {
            var angle = Mathf.Abs(VectorUtils.SignedAngle(_initialDelta, _currentDelta));
            // Rotation scores 0.06 per degree the separation vector has turned, so 10 degrees
            // gives 0.6.
            var rot = angle * 0.06f;
            if (_sumMovement < 0.1)
            {
                // Damped quadratically below 0.1: at 0.05 the factor is 0.25.
                rot *= _sumMovement * _sumMovement * 100;
            }
            var centerShift = (_currentCenter - _initialCenter).magnitude;
            // Each penalty is 1 minus the square of a ratio: first midpoint shift over the larger
            // finger travel, then separation change over total travel.
            var drot = centerShift / Mathf.Max(_delta0Magnitude, _delta1Magnitude);
            rot *= (1 - drot * drot);
            drot = Mathf.Max(1, Mathf.Abs(_initialMagnitude - _currentMagnitude)) / (_delta0Magnitude + _delta1Magnitude);
            rot *= (1 - drot * drot);

            // Fingers closer than a tenth of the screen height score lower, in proportion.
            rot *= Mathf.Min(1f, _currentMagnitude / Screen.height * 10);
            return rot;
        }

        private float TiltProbability()
        {
            // Tilt needs both fingers moving vertically the same way; opposite or no vertical
            // movement scores 0.
            if (_d0.y * _d1.y <= 0)
            {
                return 0;
            }

            var tilt = _minDy / Screen.height * 5;
            // Penalises unequal vertical travel: 30 and 60 pixels give dtilt 0.5 and a factor of
            // 0.75.
            var dtilt = Mathf.Abs(1 - _d0.y / _d1.y);
            tilt *= Mathf.Max(0, 1 - dtilt * dtilt);
            // Next, horizontal travel is weighed against mean vertical travel, then separation
            // change against total travel.
            dtilt = _maxDx / Mathf.Max(1, Mathf.Abs((_d0.y + _d1.y) / 2f));
            tilt *= Mathf.Max(0, 1 - dtilt * dtilt);

            dtilt = Mathf.Max(1, Mathf.Abs(_initialMagnitude - _currentMagnitude)) / (_delta0Magnitude + _delta1Magnitude);
            tilt *= (1 - dtilt * dtilt);
            return tilt;
        }

        private void DetectState()
        {
            if (_sumMovement > 0.03)
            {
                var scale = ScaleProbability();
                var rot = RotateProbability();
                var tilt = TiltProbability();
                // Scale is checked first. If no score clears its bar, the state stays Undefined
                // and detection runs again on the next update.
                if (scale > 0.2f && scale > rot * 2 && scale > tilt * 2)
                {
                    _state = TwoFingerState.Scale;
                    // Zoom steps are measured from the separation at gesture start.
                    _prevMagnitude = _initialMagnitude;
                }
                else if (!_info.LockTilt && tilt > 0.2f && tilt > rot * 2 && tilt > scale * 2)
                {
                    _state = TwoFingerState.Tilt;
                }
                else if (!_info.LockRotate && rot > 0.2f && rot > tilt * 2 && rot > scale * 2)
                {
                    _state = TwoFingerState.Rotate;
                }
            }
        }

        private void Perform()
        {
            if (_state == TwoFingerState.Scale)
            {
                if (_prevMagnitude < 0)
                {
                    _prevMagnitude = _initialDelta.magnitude;
                }
                if (_currentMagnitude < 0)
                {
                    _currentMagnitude = _currentDelta.magnitude;
                }

                // Ratio of the current to the last applied separation: 220 over 200 gives
                // Zoom(1.1). Changes under 1% wait until they add up.
                var relation = Relation(_prevMagnitude, _currentMagnitude);
                if (!MathUtils.IsZero(relation) && Mathf.Abs(relation - 1f) > 0.01f)
                {
                    _info.Zoom(relation);
                    _prevMagnitude = _currentMagnitude;
                }
            }
            else if (_state == TwoFingerState.Tilt)
            {
                if (!_initedTilt)
                {
                    _initedTilt = true;
                    _prevPositionTilt = _currentCenter;
                }
                else
                {
                    // Same as the three-finger tilt but using the two-finger midpoint: percent of
                    // screen height, with a 0.2 threshold until the first step.
                    var tilt = (_currentCenter - _prevPositionTilt).y / Screen.height * 100;
                    if (_movedTilt || Mathf.Abs(tilt) > 0.2)
                    {
                        _info.Tilt(tilt);
                        _prevPositionTilt = _currentCenter;
                        _movedTilt = true;
                    }
                }
            }
            else if (_state == TwoFingerState.Rotate)
            {
                // Angle of the separation vector from its start. Rotation is applied in steps once
                // it differs by more than 1 from the last applied angle.
                var angle = VectorUtils.SignedAngle(_initialDelta, _currentDelta);
                if (Mathf.Abs(_prevAngle - angle) > 1)
                {
                    _info.Rotate(_prevAngle - angle);
                    _prevAngle = angle;
                }
            }
        }

        private static float Relation(float initial, float current)
        {
            // Returns initial itself when it is near zero, so Perform's IsZero check skips the
            // zoom instead of dividing by zero.
            var r = initial;
            if (!MathUtils.IsZero(initial))
            {
                r = current / initial;
            }
            return r;
        }

        public override void Release()
        {
        }
    }
}
