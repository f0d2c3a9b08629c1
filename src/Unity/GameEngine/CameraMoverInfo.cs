/*
 * Holds the fingers currently on screen and turns gesture steps into calls on the camera
 * controller. Each finger keeps its screen and ground positions, both now and at gesture start;
 * ground points come from casting through the camera onto a horizontal plane at height 1. Rotate,
 * Zoom and Tilt move the camera at once, then record in _move the pan that brings a chosen ground
 * point back under the same screen spot. Prepare clears that pan and Commit applies it. When the
 * controller returns false for a move, Commit rebases the fingers' start ground points.
 */
using System.Collections.Generic;
using Common.Nexus;
using UnityEngine;

namespace Unity.GameEngine
{
    public class CameraMoverInfo
    {
        internal bool LockRotate;
        internal bool LockTilt;

        private readonly IList<FingerInfo> _fingers = new List<FingerInfo>();
        private readonly ICameraController _cameraController;
        /// <summary>
        /// Horizontal plane through height 1 that finger positions are projected onto;
        /// DistanceToPlane measures to height 0 instead.
        /// </summary>
        private static readonly Plane Plane = new Plane(Vector3.up, Vector3.up);

        private Vector3 _move;
        private bool _updateInitialPos;

        public CameraMoverInfo(ICameraController cameraController)
        {
            _cameraController = cameraController;
        }

        public int Count
        {
            get { return _fingers.Count; }
        }

        public FingerInfo this[int index]
        {
            get { return _fingers[index]; }
        }

        private Vector3 ScreenCenterOnPlane
        {
            get
            {
                return ScreenToPlane(new Vector2(Screen.width, Screen.height) * 0.5f);
            }
        }

        /// <summary>
        /// Mean ground point under all current fingers, which Zoom holds still.
        /// </summary>
        private Vector3 FingerCenterOnPlane
        {
            get
            {
                var count = _fingers.Count;
                var result = Vector3.zero;
                for (var i = 0; i != count; ++i)
                {
                    result += ScreenToPlane(_fingers[i].CurrentScreenPos);
                }
                return (result / count);
            }
        }

        public void Reset()
        {
            LockRotate = false;
            LockTilt = false;
            _updateInitialPos = false;
            _move = default(Vector3);

            _fingers.Clear();
        }

        public void UpdateFingers(IList<Touch> touches)
        {
            // For each touch, a known finger is matched by id: Ended removes it, Moved updates its
            // screen position, and other phases leave it alone. An unknown finger is added only on
            // Began, with its start positions set to the touch position.
            for (int touchIndex = 0; touchIndex < touches.Count; ++touchIndex)
            {
                var touch = touches[touchIndex];
                bool found = false;
                var count = _fingers.Count;
                for (int fingerId = 0; fingerId < count; ++fingerId)
                {
                    if (touch.Finger == _fingers[fingerId].Id)
                    {
                        found = true;
                        if (touch.Phase == TouchPhase.Ended)
                        {
                            // The break right after removal keeps the loop from reading past the
                            // shortened list.
                            _fingers.RemoveAt(fingerId);
                        }
                        else if (touch.Phase == TouchPhase.Moved)
                        {
                            var finger = _fingers[fingerId];
                            finger.CurrentScreenPos = touch.Position;
                            // Each entry is read, changed and written back into the list.
                            _fingers[fingerId] = finger;
                        }
                        break;
                    }
                }
                if (!found && touch.Phase == TouchPhase.Began)
                {
                    _fingers.Add(new FingerInfo
                    {
                        Id = touch.Finger,
                        CurrentScreenPos = touch.Position,
                        InitialScreenPos = touch.Position,
                        InitialPlanePos = ScreenToPlane(touch.Position)
                    });
                }
                // Ground points are recomputed for every finger, including those this touch did
                // not move, so they follow any camera movement.
                count = _fingers.Count;
                for (int fingerId = 0; fingerId != count; ++fingerId)
                {
                    var finger = _fingers[fingerId];
                    finger.CurrentPlanePos = ScreenToPlane(finger.CurrentScreenPos);
                    _fingers[fingerId] = finger;
                }
            }
        }

        public void Commit()
        {
            // The threshold is squared, so pans shorter than about 0.003 world units are skipped.
            if (_move.sqrMagnitude > 0.00001f)
            {
                UserMoveCamera(_move.x, _move.z, 0, 0, 0);
            }
            // Set when a controller call returned false; only ground points are rebased, so the
            // screen start positions stay.
            if (_updateInitialPos)
            {
                UpdateInitialPos(false);
            }
        }

        public void Prepare()
        {
            _updateInitialPos = false;
            _move = Vector3.zero;
        }

        /// <summary>
        /// Averages the fingers' Delta values: two fingers giving (2,0,0) and (4,0,0) pan by
        /// (3,0,0). A near-zero mean is dropped.
        /// </summary>
        public void MoveByDelta()
        {
            var fingerCount = _fingers.Count;
            if (fingerCount > 0)
            {
                var sum = Vector3.zero;
                for (int i = 0; i < _fingers.Count; ++i)
                {
                    sum += _fingers[i].Delta;
                }
                sum /= fingerCount;
                _move = sum.sqrMagnitude > 0.00001f ? sum : Vector3.zero;
            }
            else
            {
                _move = Vector3.zero;
            }
        }

        public void Rotate(float angle)
        {
            // Pivots on the ground point at screen centre: after the rotation, the pan moves that
            // point back to the centre.
            var initialPos = ScreenCenterOnPlane;
            UserMoveCamera(0, 0, 0, angle, 0);
            _move = (initialPos - ScreenCenterOnPlane);
        }

        public void Zoom(float relation)
        {
            var fingerPos = FingerCenterOnPlane;
            var dist = DistanceToPlane();
            // Moves the camera along its view by dist minus dist times relation: at distance 20,
            // relation 1.1 gives -2 and relation 0.9 gives 2.
            UserMoveCamera(0, 0, dist - dist * relation, 0, 0);
            // The pan returns the ground point under the fingers to where it was before the zoom.
            _move = fingerPos - FingerCenterOnPlane;
        }

        public void Tilt(float delta)
        {
            var screenPos = ScreenCenterOnPlane;
            var dist = DistanceToPlane();
            UserMoveCamera(0, 0, 0, 0, delta);
            var newDist = DistanceToPlane();
            // Zoom gets the ratio of the distances after and before the tilt, such as 25 / 20 =
            // 1.25. The next line then replaces the pan Zoom set with one that keeps the
            // screen-centre ground point in place.
            Zoom(newDist / dist);
            _move = screenPos - ScreenCenterOnPlane;
        }

        public void ResetTilt()
        {
            _updateInitialPos = false;

            var euler = _cameraController.CameraTransform.eulerAngles;
            var dp = DistanceToPlane();
            // Tilts by the gap to the 55-degree start pitch, so a camera at 70 degrees gets
            // Tilt(-15). The Commit below applies the pan at once.
            Tilt(CameraMover.CameraRotateXStart - euler.x);
            var dp1 = DistanceToPlane();
            Zoom(dp1 / dp);

            Commit();
        }

        public void UpdateInitialPos(bool updateScreen)
        {
            // With updateScreen false, only the ground points are redone, so the gesture keeps its
            // screen reference while the ground under it has moved.
            for (int i = 0, count = _fingers.Count; i < count; ++i)
            {
                var finger = _fingers[i];
                if (updateScreen)
                {
                    finger.InitialScreenPos = finger.CurrentScreenPos;
                }
                finger.InitialPlanePos = ScreenToPlane(finger.CurrentScreenPos);
                _fingers[i] = finger;
            }
        }

        public void RotateTo(Quaternion rotation)
        {
            var initialPos = ScreenCenterOnPlane;
            _cameraController.CameraTransform.rotation = rotation;
            var move = (initialPos - ScreenCenterOnPlane);
            if (move.sqrMagnitude > 0.00001f)
            {
                UserMoveCamera(move.x, move.z, 0, 0, 0);
            }
        }

        private void UserMoveCamera(float worldDx, float worldDz, float zoomDelta, float rotateAroundY, float rotateAroundX)
        {
            // A false result sets _updateInitialPos, so the next Commit rebases the fingers'
            // ground points.
            if (!_cameraController.UserMoveCamera(worldDx, worldDz, zoomDelta, rotateAroundY, rotateAroundX))
            {
                _updateInitialPos = true;
            }
        }

        private Vector3 ScreenToPlane(Vector2 screenPos)
        {
            Vector3 result;
            // On a miss the helper yields the zero vector, which is returned as is.
            CameraUtils.ScreenToPlane(_cameraController.CameraRaw, screenPos, Plane, out result);
            return result;
        }

        private float DistanceToPlane()
        {
            // Distance along the camera's forward ray to the height-0 plane, used to size zoom
            // steps.
            var ray = new Ray(_cameraController.CameraTransform.position, _cameraController.CameraTransform.forward);
            var plane = new Plane(Vector3.up, Vector3.zero);
            float dist;
            plane.Raycast(ray, out dist);
            return dist;
        }
    }
}
