/*
 * Flies Target from a start point placed relative to the main camera to this object's position
 * plus Target's original local position, which is optionally jittered. OnEnable hides Target and
 * schedules the start PauseBeforeFly seconds ahead. The first Update at or after that time calls
 * StartFly, which computes the start point and the end time. Later Updates interpolate, optionally
 * turn Target to face its motion, and call FlyDone at full progress. FlyDone clears _endTime, can
 * hide Target and raises OnFlyDone.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;


namespace BelriNex.Unity.Game.Components
{
    public class AnimMoveFromBackSideCamera : MonoBehaviour
    {
        public Transform Target;
        public float DistFromCamera;
        public Vector3 RandomRadiusPosition;
        public float LeftRightOffsetStartPosition;
        public bool RotateToMove = true;
        public float PauseBeforeFly;
        public float DurationFly;
        public bool DisableAtDone;
        public UnityEvent OnFlyDone;

        private Vector3 _startPosition;

        private float _startTime;
        private float _endTime;
        private Transform _transform;

        private Vector3 _lastPos;

        private Vector3 _localOffset;

        private bool _doInit;
        /// <summary>
        /// Target's local position captured once in Awake; StartFly adds it to this object's world
        /// position as an offset, with no rotation or scale applied.
        /// </summary>
        private Vector3 _startLocalPosition;

        public void Awake()
        {
            _startLocalPosition = Target.localPosition;
        }

        public void OnEnable()
        {
            // Scheduled time, not the frame the flight actually begins; it is also the
            // interpolation origin, so a late Update skips part of the path.
            _startTime = Time.time + PauseBeforeFly;
            Target.gameObject.SetActive(false);
            _doInit = true;
        }

        public void Update()
        {

            if (Time.time < _startTime)
            {
                return;
            }

            if (_doInit)
            {
                _doInit = false;
                StartFly();
            }

            if (_endTime > 0)
            {
                // Example: _startTime 5, DurationFly 2, Time.time 6 gives k 0.5.
                var k = Mathf.Clamp01(Mathf.InverseLerp(_startTime, _endTime, Time.time));
                // The destination is recomputed each frame, so the flight follows this object if
                // it moves.
                var pos = Vector3.Lerp(_startPosition, _transform.position + _localOffset, k);
                Target.position = pos;

                if (RotateToMove)
                {
                    var dir = pos - _lastPos;
                    // _lastPos advances only when the step is big enough, so tiny moves build up
                    // before a direction is taken and LookRotation never gets a near-zero vector.
                    if (dir.sqrMagnitude > 0.001f)
                    {
                        Target.rotation = Quaternion.LookRotation(dir);
                        _lastPos = pos;
                    }
                }

                if (k >= 1)
                {
                    FlyDone();
                }
            }
        }

        private void StartFly()
        {
            _transform = transform;
            _localOffset = _startLocalPosition;
            if (RandomRadiusPosition != Vector3.zero)
            {
                _localOffset += new Vector3(UnityEngine.Random.Range(-RandomRadiusPosition.x, RandomRadiusPosition.x),
                    UnityEngine.Random.Range(-RandomRadiusPosition.y, RandomRadiusPosition.y),
                    UnityEngine.Random.Range(-RandomRadiusPosition.z, RandomRadiusPosition.z));
            }
            _startPosition = _transform.position + _localOffset;

            // Restricts object move up to screen should be visible all the time
            var cam = Camera.main;
            if (cam != null)
            {
                var pos = cam.transform.position;
                var frustum = GeometryUtility.CalculateFrustumPlanes(cam);
                // Index 3 of Unity's frustum planes is the top plane.
                var plane = frustum[3];

                var renderer = GetComponentInChildren<MeshRenderer>();

                // Distance from camera
                if (DistFromCamera != 0)
                {
                    var dist = _startPosition - pos;
                    dist.y = 0;
                    // Example: DistFromCamera 10 with a start 15 units away on the ground plane
                    // pulls it in to 10; a negative value always places it that far on the
                    // opposite side of the camera, and both cases set y to 0.
                    if (DistFromCamera < 0 || dist.sqrMagnitude > DistFromCamera * DistFromCamera)
                    {
                        _startPosition = pos + dist.normalized * DistFromCamera;
                        _startPosition.y = 0;
                    }
                }

                var ray = new Ray(_startPosition, Vector3.up);
                float d;
                // Moving straight up to the top frustum plane puts the start at the upper edge of
                // the view; if the upward ray misses the plane, the camera height is used.
                if (plane.Raycast(ray, out d))
                {
                    _startPosition = ray.GetPoint(d);
                }
                else
                {
                    // Down it to camera Y before find renderer bounds
                    _startPosition.y = pos.y;
                }

                if (LeftRightOffsetStartPosition != 0)
                {
                    var offsetVec = cam.transform.TransformDirection(new Vector3(LeftRightOffsetStartPosition, 0, 0));
                    _startPosition += offsetVec;
                }

                if (renderer != null)
                {
                    // The renderer is searched under this object, not under Target.
                    var h = _startPosition.y;
                    var extends = renderer.bounds.extents;
                    // Example: extents (1, 1, 1) lift the start by about 1.73, half the bounds
                    // diagonal.
                    _startPosition.y = h + extends.magnitude; // Lift by size of child model mesh
                }
            }

            Target.position =_lastPos = _startPosition;
            Target.gameObject.SetActive(true);

            if (DurationFly > 0)
            {
                _endTime = _startTime + DurationFly;
            }
            else
            {
                // With no duration, Target stays at the start point and the completion steps run
                // at once.
                FlyDone();
            }
        }

        private void FlyDone()
        {
            _endTime = 0;
            if (DisableAtDone)
            {
                Target.gameObject.SetActive(false);
            }

            if (OnFlyDone != null)
            {
                OnFlyDone.Invoke();
            }
        }
    }
}
