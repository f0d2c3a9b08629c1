/*
 * Handles dragging a building with one finger. TouchDown records the model-space offset between
 * the touch point and the building. Each move then converts the finger position to model space,
 * removes that offset, rounds to the grid and reports the position only when the cell changes;
 * TouchUp reports it once more as committed. Holding the finger near a screen edge makes Update
 * scroll the camera and re-run the move with the last finger position, so the building follows the
 * ground as it scrolls.
 */
using System;
using Common.Geometry;
using Unity.GameEngine;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class MoveBuildingState : ISingleFingerInput
    {
        public MoveBuildingState(FVector initial, Action<FVector, bool> updatePosition, Action deselect, Camera camera)
        {
            _initial = initial;
            _lastGridPosition = initial;
            _updatePosition = updatePosition;
            _deselect = deselect;
            _camera = camera;
        }

        const float EdgeSpeedMove = 12f;

        private readonly Action<FVector, bool> _updatePosition;
        private readonly Action _deselect;
        private readonly Camera _camera;
        private readonly FVector _initial;
        private FVector _delta;

        private FVector _lastGridPosition;
        private bool _moveCamera;
        private bool _moved;
        private Vector3 _moveCameraWorldDir;
        private Vector2 _moveCameraScreenPosition;

        void Move(Vector2 position, bool commit)
        {
            var pos = Share.Graphics.Camera3D.ScreenToModel(position);

            // Subtracting the offset keeps the grab point under the finger, so a building grabbed
            // off-centre does not jump.
            pos = (pos - _delta).Round();

            var movedByGrid = pos != _lastGridPosition;

            if (movedByGrid)
                _moved = true;

            if (movedByGrid || commit)
            {
                _lastGridPosition = pos;
                _updatePosition(pos, commit);
            }
        }

        public bool TouchDown(Vector2 position)
        {
            _delta = Share.Graphics.Camera3D.ScreenToModel(position) - _initial;
            return true;
        }

        public bool TouchMove(Vector2 position)
        {
            Move(position, false);

            var edge = CameraUtils.ItsScreenEdge(position, 0.5f);

            //start/stop moving camera
            if (edge != CameraUtils.ScreenEdge.None)
            {
                _moveCameraWorldDir = Vector3.zero;

                if ((edge & CameraUtils.ScreenEdge.Left) != 0)
                    _moveCameraWorldDir.x = -1;
                else if ((edge & CameraUtils.ScreenEdge.Right) != 0)
                    _moveCameraWorldDir.x = 1;

                if ((edge & CameraUtils.ScreenEdge.Top) != 0)
                    _moveCameraWorldDir.z = 1;
                else if ((edge & CameraUtils.ScreenEdge.Bottom) != 0)
                    _moveCameraWorldDir.z = -1;

                // The direction is built in screen terms, then rotated by the camera's yaw so it
                // runs along the ground. At the top-left edge, (-1,0,1) becomes 12 units per
                // second on each axis, about 17 in total.
                _moveCameraWorldDir = Quaternion.Euler(0, _camera.transform.rotation.eulerAngles.y, 0) * _moveCameraWorldDir*
                                      EdgeSpeedMove;
                _moveCameraScreenPosition = position;
                _moveCamera = _moveCameraWorldDir.sqrMagnitude > 0;
            }
            else
            {
                _moveCamera = false;
            }

            return true;
        }

        public bool TouchUp(Vector2 position)
        {
            Move(position, true);

            // A touch that never changed cell counts as a tap and deselects.
            if (!_moved && _deselect != null)
            {
                _deselect();
            }

            return false;
        }

        public void Update()
        {
            if (!_moveCamera) return;
            // The camera moves by speed times frame time.
            _camera.transform.position += _moveCameraWorldDir*Time.deltaTime;
            Move(_moveCameraScreenPosition, false);
        }
    }
}
