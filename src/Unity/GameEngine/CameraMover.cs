/*
 * Base for touch-driven camera control. Each touch event updates the shared finger list in
 * CameraMoverInfo, a subclass maps the current input to a state hash, and a new gesture state
 * object is created whenever that hash changes. Per event the order is Prepare, then the state's
 * Update, then Commit, so a state records a pan that Commit then applies. The static minimum tilt
 * and start height are writable, unlike the neighbouring constants.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Unity.GameEngine
{
    public abstract class CameraMover : IInputState
    {
        public const float CameraRotateXStart = 55;
        public static float CameraRotateXMin = 20;

        public const float CameraRotateXMinDefault = 20;
        public const float CameraRotateXMinPve = 40;
        public const float CameraRotateXMax = 85;

        public const float CameraRotateYStart = 45;

        public const float CameraHeightStartDefault = 22;
        public static float CameraHeightStart = 22;
        public const float HomeCameraHeightStartMin = 15;
        public const float HomeCameraHeightStartMax = 22;

        protected readonly CameraMoverInfo Info;

        private ICameraMoverState _state;
        private int _lastHash;

        protected CameraMover(ICameraController cameraController)
        {
            Info = new CameraMoverInfo(cameraController);
        }

        public bool LockDirection
        {
            set
            {
                Info.LockRotate = value;
                Info.LockTilt = value;
            }
        }

        public bool LockRotate
        {
            get
            {
                return Info.LockRotate;
            }
            set
            {
                Info.LockRotate = value;
            }
        }

        public bool LockTilt
        {
            get
            {
                return Info.LockTilt;
            }
            set
            {
                Info.LockTilt = value;
            }
        }

        public virtual void Reset()
        {
            // Clearing _lastHash means a StateHash of 0 yields no state until the hash changes.
            _state = null;
            _lastHash = 0;
            Info.Reset();
        }

        public virtual bool OnTouch(IList<Touch> touches)
        {
            Info.UpdateFingers(touches);
            RefreshState();

            if (_state == null)
            {
                // No gesture matches the current fingers, so the event is reported as not handled.
                return false;
            }
            Info.Prepare();
            _state.Update();
            Info.Commit();
            return true;
        }

        public void RotateTo(Quaternion rotation)
        {
            Info.RotateTo(rotation);
        }

        public virtual void Update()
        {
        }

        protected abstract int StateHash();
        protected abstract ICameraMoverState CreateState(int hash);

        private void RefreshState()
        {
            // When the hash changes, the old state is released and the fingers' start screen and
            // ground positions are rebased on where they are now. The new gesture therefore
            // measures from this moment, not from the first touch.
            int hash = StateHash();
            if (hash != _lastHash)
            {
                if (_state != null)
                {
                    _state.Release();
                }
                Info.UpdateInitialPos(true);
                _state = CreateState(hash);
                _lastHash = hash;
            }
        }
    }
}
