/*
 * Moves a Unity camera over a city laid out in model coordinates, converting between model and
 * view space through View, keeping the view over the city and animating moves and short shakes.
 * Every scripted move ends in MoveDelta, which either jumps at once or stores a start, delta,
 * directions and duration for MoveUpdate to play back frame by frame. UserMoveCamera applies
 * player input at once, then pushes the ground point under the screen center back inside the
 * corners set by UpdateMaxSize. Update must run each frame; it plays moves, pulls the camera back
 * into its zoom range and jitters it around a shake pivot that moves and input keep current.
 */
using System;
using Common.Geometry;
using Common.Nexus;
using Unity.GameEngine;
using Unity.Utils.Animations;
using UnityEngine;

namespace BelriNex.Unity.Game {
    public class CameraController : IMovableCamera, global::Unity.GameEngine.ICameraController {
        private const float BaseSpeed = 10f;
        private const float CameraMinDist = 12f;
        private const float CameraMaxDist = 52f;
        private const float ShakeDuration = 0.4f;
        private const float ShakeSpeed = 15f;

        private readonly Camera _camera;
        private readonly Transform _cameraTransform;
        /// <summary>
        /// Index 0 is the city center, 1 the model origin, 2 (width, 0), 3 (0, height) and 4 the
        /// far corner; the pan clamp in UserMoveCamera reads only 1 and 4.
        /// </summary>
        private readonly Vector3[] _baseCorners = new Vector3[5];

        /// <summary>
        /// Written by MoveDelta and read by MoveUpdate, which sets the position to _startPosition
        /// plus a share of _deltaPosition and turns from _startDirection toward _endDirection.
        /// </summary>
        private Vector3 _deltaPosition;
        private Vector3 _startPosition;
        private Vector3 _startDirection;
        private Vector3 _endDirection;
        private float _timeStart;
        private float _timeLen;
        /// <summary>
        /// Distance to the ground plane as last recorded by Update; it is not recorded during the
        /// pause after input, so a height change stays pending until the pause runs out.
        /// </summary>
        private float _lastCameraDistance;

        private TutorialCameraAnimation _tutorialCameraAnimation;

        /// <summary>
        /// Stays 0 until UpdateMaxSize accepts a size; while it is 0, UserMoveCamera rejects all
        /// input and Update skips the zoom correction.
        /// </summary>
        private float _baseMaxLength;
        private FSize _lastCitySize;

        /// <summary>
        /// Reset to Ok by every Update and set to Close or Far when the distance check finds the
        /// camera out of range; UserMoveCamera drops zoom input that would go further that way.
        /// </summary>
        private ZoomStatus _zoomStatus;

        /// <summary>
        /// Set to 10 by each UserMoveCamera call and counted down once per Update; while it is
        /// above zero, Update neither records the new distance nor pushes the camera, so the
        /// automatic correction does not fight the player.
        /// </summary>
        private int _pauseBeforeCorrectCameraPos;

        // shaking
        private Vector3 _shakingPivot;
        /// <summary>
        /// _shakingPivot is the rest position the jitter circles around; MoveUpdate and
        /// UserMoveCamera move it along with the camera so a shake does not pull the camera back to
        /// where it began.
        /// </summary>
        private float _shakingEndTime;
        private float _shakingOffsetX;
        private float _shakingOffsetY;

        public CameraController(Camera camera)
        {
            _camera = camera;
            _cameraTransform = camera.transform;
        }

        public event Action<float> HeightChanged;

        public Camera CameraRaw {
            get { return _camera; }
        }

        public Transform CameraTransform {
            get { return _cameraTransform; }
        }
        #region Сложные преобразования

        public bool Moving { get; private set; }

        /// <summary>
        /// An unchanged size, or one whose largest side is zero or less, leaves the corners as they
        /// are. Otherwise the corners are rebuilt, and _baseMaxLength becomes the longer of the
        /// width edge and the diagonal, times maxDistanceScale, plus 4.
        /// </summary>
        public void UpdateMaxSize(FSize citySize, float maxDistanceScale = 1)
        {
            if (citySize.CompareTo(_lastCitySize) == 0 || citySize.Max() <= 0)
                return;
            _lastCitySize = citySize;
            _baseCorners[0] = View.Model2View(citySize.Width / 2, citySize.Width / 2);
            _baseCorners[1] = View.Model2View((FInt)0, (FInt)0);
            _baseCorners[2] = View.Model2View(citySize.Width, (FInt)0);
            _baseCorners[3] = View.Model2View((FInt)0, citySize.Height);
            _baseCorners[4] = View.Model2View(citySize.Width, citySize.Height);
            _baseMaxLength = Mathf.Max((_baseCorners[2] - _baseCorners[1]).magnitude,
                (_baseCorners[4] - _baseCorners[1]).magnitude)*maxDistanceScale + 4;
        }

        /// <summary>
        /// Casts the screen point onto the ground plane through CameraUtils and converts the result
        /// to model coordinates.
        /// </summary>
        public FVector ScreenToModel(Vector2 screenPos)
        {
            Vector3 worldPos;
            CameraUtils.ScreenToPlane(_camera, screenPos, out worldPos);
            return View.View2Model(worldPos);
        }

        /// <summary>
        /// Returns the collider of the first physics hit along the screen ray, or null when the ray
        /// hits nothing.
        /// </summary>
        public Collider ScreenToCollider(Vector2 screenPos)
        {
            Ray ray = _camera.ScreenPointToRay(screenPos);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit))
                return hit.collider;
            return null;
        }

        /// <summary>
        /// True when the model position projects inside the unit viewport square on both x and y.
        /// </summary>
        public bool LookAtPos(FVector pos)
        {
            Vector3 vpPoint = _camera.WorldToViewportPoint(View.Model2View(pos));
            return vpPoint.x >= 0 && vpPoint.x <= 1f && vpPoint.y >= 0 && vpPoint.y <= 1f;
        }

        public bool Shaking { get; private set; }

        #region Для туториала

        public bool TutorialMoving { get; private set; }

        /// <summary>
        /// The animation component is looked up on the camera object once and then cached; if there
        /// is none, the call does nothing and TutorialMoving stays false.
        /// </summary>
        public void StartTutorialMove()
        {
            if (_tutorialCameraAnimation == null)
            {
                _tutorialCameraAnimation = CameraTransform.GetComponent<TutorialCameraAnimation>();
            }
            if (_tutorialCameraAnimation != null)
            {
                _tutorialCameraAnimation.OnEndAnimation += OnEndTutorialMoving;
                _tutorialCameraAnimation.StartAnimation();
                TutorialMoving = true;
            }
        }

        /// <summary>
        /// Clears TutorialMoving directly rather than waiting for OnEndTutorialMoving.
        /// </summary>
        public void StopTutorialMove()
        {
            if (_tutorialCameraAnimation != null)
            {
                _tutorialCameraAnimation.EndAnimation();
                TutorialMoving = false;
            }
        }

        private void OnEndTutorialMoving()
        {
            _tutorialCameraAnimation.OnEndAnimation -= OnEndTutorialMoving;
            TutorialMoving = false;
        }

        /// <summary>
        /// Puts the camera 15 units short of the robots on the turret-to-robots line, at height 12,
        /// looking at the robots. Turret (0,0,0) and robots (20,0,0) give the point (5,12,0),
        /// looking along (15,-12,0). The 100 s cap lets long flights exceed MoveDelta's usual 3 s.
        /// </summary>
        public void MoveToTutorialRobots(Vector3 turretPosition, Vector3 robotsPosition, float speedMu = 1f)
        {
            Vector3 dist = robotsPosition - turretPosition;
            dist.Normalize();
            Vector3 close = robotsPosition - dist * 15.0f;
            close.y = 12;
            MoveDelta(close - _cameraTransform.position, robotsPosition - close, speedMu, 100f);
        }

        /// <summary>
        /// The direction is flattened, so the camera goes 8 units past the turret on the side away
        /// from the robots, at height 8, and looks toward a point 2.2 units from the turret on the
        /// robots' side.
        /// </summary>
        public void MoveFromTutorialRobots(Vector3 turretPosition, Vector3 robotsPosition, float speedMu = 1f)
        {
            Vector3 dist = turretPosition - robotsPosition;
            dist.y = 0;
            dist.Normalize();
            Vector3 close = turretPosition - dist * 2.2f;
            dist *= 8f;
            Vector3 far = turretPosition + dist;
            far.y = 8;
            MoveDelta(far - _cameraTransform.position, close - far, speedMu, 100f);
        }

        #endregion

        #region Move Variants

        /// <summary>
        /// Ends at the given world position and turns to face rotation's forward direction.
        /// </summary>
        public void MoveTo(Vector3 position, Quaternion rotation, float speedMu = 1f)
        {
            Vector3 delta = position - _cameraTransform.position;
            MoveDelta(delta, rotation*Vector3.forward, speedMu);
        }

        /// <summary>
        /// Keeps the current rotation and puts the model point under the screen center.
        /// </summary>
        public void MoveTo(FVector position, float speedMul = 1f)
        {
            MoveToEx(position, 0.5f, speedMul);
        }

        /// <summary>
        /// The new rotation is tried on the camera to find where the screen center would meet the
        /// ground. Height is then scaled so the camera-to-ground distance matches the old one
        /// clamped to 19..30, and the view is projected again at that height.
        /// </summary>
        public void MoveTo(FVector position, Quaternion rotation, float speedMul = 1f)
        {
            Vector3 oldPoint = CameraUtils.ProjectViewportToPlane(_camera, 0.5f, 0.5f);
            Quaternion oldRotation = _cameraTransform.localRotation;
            Vector3 oldPosition = _cameraTransform.localPosition;

            _cameraTransform.localRotation = rotation;
            Vector3 newPoint = CameraUtils.ProjectViewportToPlane(_camera, 0.5f, 0.5f);

            Vector3 desiredCameraPosition = oldPosition;
            float s = MathUtils.Clamp((oldPosition - oldPoint).magnitude, 19.0f, 30.0f);
            // Height 20, new distance 40 and old distance 25 give height 20 * 25 / 40 = 12.5.
            desiredCameraPosition.y *= s/(oldPosition - newPoint).magnitude;

            float deltaY = desiredCameraPosition.y - oldPosition.y;
            _cameraTransform.localPosition = desiredCameraPosition;
            newPoint = CameraUtils.ProjectViewportToPlane(_camera, 0.5f, 0.5f);

            // Both values must be restored before MoveDelta, which takes the current rotation as
            // the start direction and the current position as the start.
            _cameraTransform.localRotation = oldRotation;
            _cameraTransform.localPosition = oldPosition;

            // и переносим на указанное смещение
            // делта хранит непройденное расстояние от текущей точки до точки отрезаемой от луча плоскостью
            Vector3 delta = View.Model2View(position) - newPoint + new Vector3(0, deltaY, 0);
            // deltaY carries the height change into the move, so the camera ends at the scaled
            // height with the target under the screen center.
            MoveDelta(delta, rotation*Vector3.forward, speedMul);
        }

        /// <summary>
        /// Keeps the ground point now under the screen center and changes only the rotation.
        /// </summary>
        public void MoveTo(Quaternion rotation, float speedMul = 1)
        {
            MoveTo(View.View2Model(CameraUtils.ProjectViewportToPlane(_camera, 0.5f, 0.5f)), rotation, speedMul);
        }

        /// <summary>
        /// placement is the viewport x where the target should land, from 0 at the left edge to 1
        /// at the right, at mid-height; rotation is kept.
        /// </summary>
        public void MoveToEx(FVector position, float placement, float speedMul = 1)
        {
            // корректируем с учётом поворота камеры
            Vector3 delta = View.Model2View(position) - CameraUtils.ProjectViewportToPlane(_camera, placement, 0.5f);
            MoveDelta(delta, speedMul);
        }

        public void MoveDelta(Vector3 deltaCameraPosition, float speedMul = 1f)
        {
            MoveDelta(deltaCameraPosition, _cameraTransform.localRotation*Vector3.forward, speedMul);
        }

        /// <summary>
        /// When shaking, the move starts from the pivot so the jitter offset is not built into the
        /// target. Duration is distance over speedMul * 10, clamped to 0.1..timeLenMax: 25 units at
        /// speedMul 1 take 2.5 s, and 50 units are cut to 3 s.
        /// </summary>
        public void MoveDelta(Vector3 deltaCameraPosition, Vector3 direction, float speedMul = 1f, float timeLenMax = 3f)
        {
            _deltaPosition = deltaCameraPosition;
            _startPosition = Shaking ? _shakingPivot : _cameraTransform.position;
            _startDirection = _cameraTransform.localRotation*Vector3.forward;
            _endDirection = direction;
            // MoveFast relies on this cut-off: it passes 100 to place the camera at once.
            if (speedMul >= 100)
            {
                _cameraTransform.position = _startPosition + deltaCameraPosition;
                _cameraTransform.localRotation = Quaternion.LookRotation(_endDirection);
                Moving = false;
            }
            else
            {
                _timeLen = Mathf.Clamp(deltaCameraPosition.magnitude/(speedMul*BaseSpeed), 0.1f, timeLenMax);
                _timeStart = Time.time;
                Moving = true;
            }
        }

        /// <summary>Move without animation.</summary>
        public void MoveFast(FVector position)
        {
            MoveTo(position, 100f);
        }

        #endregion

        /// <summary>
        /// Leaves the camera wherever the last MoveUpdate put it.
        /// </summary>
        public void StopMove()
        {
            Moving = false;
        }

        public void StopShaking()
        {
            Shaking = false;
        }

        /// <summary>
        /// Returns true when input was applied without hitting a limit. It returns false when pitch
        /// was clamped, zoom was dropped because of _zoomStatus, or no city size has been set.
        /// Rotation goes first, then pan and zoom, then the clamp to the city bounds.
        /// </summary>
        public bool UserMoveCamera(float worldDx, float worldDz, float zoomDelta, float rotateAroundY, float rotateAroundX)
        {
            bool limitsReached = true;
            if (_baseMaxLength <= 0)
            {
                Debug.LogError("Undefined base size at CameraController");
                return false;
            }
            _pauseBeforeCorrectCameraPos = 10;

            // сначала в горизонтальной плоскости
            Vector3 euler = _cameraTransform.eulerAngles;
            // Yaw takes rotateAroundY off the current angle, and pitch is kept between
            // CameraMover.CameraRotateXMin and 85 degrees.
            if (Math.Abs(rotateAroundX) > 0.01f || Math.Abs(rotateAroundY) > 0.01f)
            {
                euler.y -= rotateAroundY;

                float newRotationX = euler.x + rotateAroundX;
                if (newRotationX < CameraMover.CameraRotateXMin)
                {
                    newRotationX = CameraMover.CameraRotateXMin;
                    limitsReached = false;
                }
                if (newRotationX > 85)
                {
                    newRotationX = 85;
                    limitsReached = false;
                }

                euler.x = newRotationX;
                _cameraTransform.eulerAngles = euler;
            }

            // Rotation alone returns here, so a running animated move is not stopped.
            if (MathUtils.IsZero(worldDx) && MathUtils.IsZero(worldDz) && MathUtils.IsZero(zoomDelta))
            {
                return limitsReached;
            }

            StopMove();

            // Zoom moves the camera along its back axis, so a positive zoomDelta pulls it out;
            // that is blocked while Far, and a negative one is blocked while Close.
            if ((zoomDelta < 0 && _zoomStatus == ZoomStatus.Close) || (zoomDelta > 0 && _zoomStatus == ZoomStatus.Far))
            {
                zoomDelta = 0;
                limitsReached = false;
            }

            Vector3 delta = new Vector3(worldDx, 0f, worldDz);
            // Starting from the pivot keeps the current jitter offset out of the new position.
            if (Shaking)
            {
                _cameraTransform.position = _shakingPivot;
            }
            delta += _cameraTransform.TransformDirection(0, 0, -zoomDelta);
            _cameraTransform.position += delta;

            float deltaX = 0;
            float deltaY = 0;
            float deltaZ = 0;

            // инвариант: границы сетки должны быть не дальше обстражных квадратов
            Vector3 currentCenter = CameraUtils.ProjectCenterToPlane(_camera);
            // Shifts the camera so the ground point under the screen center lies between corner 1
            // and corner 4 on x and z. If corner 1 has x 0 and the center is at x -3, deltaX is 3.
            deltaX += Mathf.Max(0, _baseCorners[1].x - currentCenter.x);
            deltaX -= Mathf.Max(0, currentCenter.x - _baseCorners[4].x);
            deltaZ += Mathf.Max(0, _baseCorners[1].z - currentCenter.z);
            deltaZ -= Mathf.Max(0, currentCenter.z - _baseCorners[4].z);

            // инвариант: камера должна быть не ниже уровня поверхности
            deltaY += Mathf.Max(0, 3 - _cameraTransform.position.y);

            // The height floor is 3, so a camera at y 1 is raised by 2.
            if (!MathUtils.IsZero(deltaX) || !MathUtils.IsZero(deltaY) || !MathUtils.IsZero(deltaZ))
            {
                _cameraTransform.position += new Vector3(deltaX, deltaY, deltaZ);
            }

            if (Shaking)
            {
                _shakingPivot = _cameraTransform.position;
            }
            return limitsReached;
        }

        /// <summary>
        /// Saves the city size as well, so SetCameraState can restore the bounds.
        /// </summary>
        public CameraSaveState GetCameraState()
        {
            return new CameraSaveState(_cameraTransform.position, _cameraTransform.rotation, _lastCitySize);
        }

        /// <summary>
        /// A null state only stops a running move; UpdateMaxSize ignores a size equal to the
        /// current one.
        /// </summary>
        public void SetCameraState(CameraSaveState cameraSave)
        {
            if (cameraSave != null)
            {
                _cameraTransform.position = cameraSave.Position;
                _cameraTransform.rotation = cameraSave.Rotation;
                UpdateMaxSize(cameraSave.CitySize);
            }
            StopMove();
        }

        #endregion

        /// <summary>
        /// Order per frame: animated move, then zoom correction, then shake.
        /// </summary>
        public void Update()
        {
            IsInSightUpdate();
            MoveUpdate();

            _zoomStatus = ZoomStatus.Ok;
            if (_pauseBeforeCorrectCameraPos > 0)
            {
                _pauseBeforeCorrectCameraPos--;
            }
            float dist = CameraUtils.DistanceToPlane(_camera);
            // Runs only when the distance differs from the recorded one by more than 0.01 and
            // bounds are set.
            if (Math.Abs(dist - _lastCameraDistance) > 0.01f && _baseMaxLength > 0)
            {
                //камера сменила высоту

                if (_pauseBeforeCorrectCameraPos <= 0)
                {
                    // Once the pause has ended, each frame's correction changes the distance
                    // again, so the push goes on until the camera is back in range.
                    _lastCameraDistance = dist;
                }
                float speed = 0;

                // Too close: speed is (12 - dist) / 2 clamped to 0.5..4, so dist 8 gives 2. A
                // positive speed moves the camera backward by 10 * speed * deltaTime per frame.
                if (dist < CameraMinDist)
                {
                    speed = Mathf.Clamp((CameraMinDist - dist)/2, 0.5f, 4f);
                    _zoomStatus = ZoomStatus.Close;
                }
                else
                {
                    // Ground width across the middle of the screen from the left edge to the right
                    // edge; at 60 the speed is -4, moving the camera forward.
                    float maxLength = (CameraUtils.ProjectViewportToPlane(_camera, 0, 0.5f) - CameraUtils.ProjectViewportToPlane(_camera, 1.0f, 0.5f)).magnitude;
                    if (maxLength >= CameraMaxDist)
                    {
                        speed = -Mathf.Clamp((maxLength - CameraMaxDist)/2, 0.5f, BaseSpeed);
                        _zoomStatus = ZoomStatus.Far;
                    }
                }

                // корректируем дистанцию
                if ((_zoomStatus != ZoomStatus.Ok) && _pauseBeforeCorrectCameraPos <= 0)
                {
                    Vector3 desired = _cameraTransform.TransformDirection((Vector3.back*(BaseSpeed*speed*Time.deltaTime)));
                    _cameraTransform.position += desired;
                }
                // Reports (dist - 12) / 40 clamped to 0..1: dist 32 gives 0.5. It fires only on
                // frames where the distance changed.
                if (HeightChanged != null)
                    HeightChanged(Mathf.Clamp01((dist - CameraMinDist)/40));
            }

            // A shake lasts 0.4 s from the last Shake call.
            if (!Shaking) return;
            if (Time.time > _shakingEndTime)
            {
                Shaking = false;
                return;
            }
            Vector3 right = _cameraTransform.TransformDirection(Vector3.right);
            Vector3 up = _cameraTransform.TransformDirection(Vector3.up);
            // A new random target up to 0.15 along the camera's right and up axes is picked only
            // when the time in milliseconds is even; the camera moves toward the target at 15
            // units per second.
            if ((int) (Time.time*1000)%2 == 0)
            {
                _shakingOffsetX = UnityEngine.Random.Range(-0.15f, 0.15f);
                _shakingOffsetY = UnityEngine.Random.Range(-0.15f, 0.15f);
            }
            _cameraTransform.position = Vector3.MoveTowards(_cameraTransform.position,
                _shakingPivot + right*_shakingOffsetX + up*_shakingOffsetY, ShakeSpeed*Time.deltaTime);
        }

        /// <summary>
        /// Calling this again restarts the 0.4 s and resets the pivot to the current, possibly
        /// jittered, position.
        /// </summary>
        public void Shake()
        {
            Shaking = true;
            _shakingPivot = _cameraTransform.position;
            _shakingEndTime = Time.time + ShakeDuration;
        }

        /// <summary>
        /// SmoothStep eases the start and the end, and the last frame uses exactly 1, so the camera
        /// lands on the target.
        /// </summary>
        private void MoveUpdate()
        {
            if (Moving)
            {
                float percentDone;
                float timeSinceStart = Time.time - _timeStart;
                if (timeSinceStart >= _timeLen)
                {
                    percentDone = 1;
                    Moving = false;
                }
                else
                {
                    percentDone = Mathf.SmoothStep(0.0f, 1.0f, timeSinceStart/_timeLen);
                }

                Vector3 direction = Vector3.Slerp(_startDirection, _endDirection, percentDone);
                _cameraTransform.localRotation = Quaternion.LookRotation(direction);
                _cameraTransform.position = _startPosition + _deltaPosition*percentDone;
                if (Shaking)
                {
                    _shakingPivot = _cameraTransform.position;
                }
            }
        }

        private void IsInSightUpdate()
        {
            LookAtPos(new FVector(1, 1));
        }
    }

    /// <summary>
    /// Snapshot made by GetCameraState and applied by SetCameraState.
    /// </summary>
    public class CameraSaveState {
        public Vector3 Position;
        public Quaternion Rotation;
        public FSize CitySize;

        public CameraSaveState(Vector3 position, Quaternion rotation, FSize citySize) {
            Position = position;
            Rotation = rotation;
            CitySize = citySize;
        }

        /// <summary>
        /// Rotation is written as Euler angles.
        /// </summary>
        public override string ToString()
        {
            return string.Format("[CameraSaveState Position: {0}, Rotation: {1}, CitySize: {2}]", Position, Rotation.eulerAngles, CitySize);
        }
    }
}
