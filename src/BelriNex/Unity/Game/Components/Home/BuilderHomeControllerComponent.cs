/*
 * Runs a builder unit in the home city as a state machine: parked at home, a short free flight
 * over home, flying to a target building or obstacle, working there, and flying back. SetTarget
 * picks the target, and SetState does each state's setup of waypoints, animation, speed and
 * propeller. Update is called each frame and dispatches to a per-state routine, which moves the
 * model through Move, RotateY_ToTarget and CheckPoint. Waypoints are kept in the target's or
 * home's local space and converted every frame, so the unit follows a target or home that moves or
 * turns. At a target, the unit hops between the top corners of its box colliders while playing a
 * work animation.
 */
using BelriNex.Model.User;
using BelriNex.Unity.Game.Ui.Home;
using UnityEngine;
using Unity.Utils;
using Unity.Utils.Animations;

namespace BelriNex.Unity.Game.Components.Home
{
    public class BuilderHomeControllerComponent : ObjectComponent, IComponent, IUpdatableComponent
    {
        /// <summary>
        /// Seconds of work animation started at each reached corner. The unit keeps drifting toward
        /// the next corner during that time.
        /// </summary>
        private const float BuildAnimationTime = 12.6f;
        private const float FlySmallHeight = 2.2f;
        private const float FlyHeight = 4f;
        private const float BuildSpeedMax = 0.4f;
        private const float BuildSpeedMin = 0.15f;
        private const float FlySpeedMax = 6;
        private const float FlySpeedMin = 2.5f;
        private const int BuildTimeMin = 100000000; //10 sec
        private const int BuildTimeMax = 1200000000; //2 min
        /// <summary>
        /// Equals (FlySpeedMax − FlySpeedMin) / (BuildTimeMax − BuildTimeMin) = 3.5 / 1.1e9 per
        /// tick, so the clamped time left maps linearly onto speeds from 6 down to 2.5.
        /// </summary>
        private const float FlyTimeRatio = 3.1818181E-9f;
        private const float LandingSpeed = 1.5f;
        private const float DistanceDelta = 0.08f;
        private const float RotateSpeed = 180;

        private const float FreeFlyRotateSpeed = 40;
        private const float IdleTimeMin = 15.0f;
        private const float IdleTimeMax = 35.0f;
        private const float FreeFlyHeight = 1.5f;
        private const float FreeFlySpeed = 0.4f;

        private const float LocalHomePositionOffsetX = 0.5f;
        private const float LocalHomePositionOffsetY = 0.45f;
        private const float LocalHomePositionOffsetZ = -0.35f;

        /// <summary>
        /// Parking spot in the home transform's local space. The rotation target lies one unit
        /// along Vector3.back from it, so the parked unit faces the home's local back direction.
        /// </summary>
        private static readonly Vector3 LocalHomePosition = Vector3.right * 0.5f + Vector3.forward * -0.35f + Vector3.up * 0.45f;
        private static readonly Vector3 LocalHomeRotationTarget = LocalHomePosition + Vector3.back;

        private float _nextFreeFlyTime;
        private FreeFlyState _currentFreeFlyState;
        /// <summary>
        /// Yaw angles in degrees for the free-flight sweep. The left and right limits are 90
        /// degrees either side of the takeoff heading and may fall outside 0–360.
        /// </summary>
        private float _freeFlyRotateLeftY;
        private float _freeFlyRotateRightY;
        private float _freeFlyRotateDefaultY;
        private float _currentFreeFlyRotateY;

        private readonly Building _homeBuilding;
        private float _flySpeed;

        private readonly Transform _homeTransform;
        private Vector3 _lastHomePosition;
        private ICityObject _target;
        private GameObject _targetObject;
        private Vector3 _lastTargetPosition;
        private Quaternion _lastTargetRotation;
        private readonly UnitsHomeAnimation _unitsHomeAnimation;
        private readonly Transform _modelTransform;
        /// <summary>
        /// Building corners are stored in the target's local space. In the flying path, index 0 is
        /// a world position and the other points are local to the destination transform, either the
        /// target or the home.
        /// </summary>
        private Vector3[] _localBuildingWayPoints;
        private Vector3[] _localFlyingWayPoints;
        /// <summary>
        /// _curPosIndex indexes whichever array the current state walks. _buildStartPosIndex is the
        /// corner the inbound flight ends at and where work begins.
        /// </summary>
        private int _curPosIndex;
        private int _buildStartPosIndex;
        private Vector3 _buildingLookCenter;
        private float _nextMoveTimeDelta;
        private State _curState;
        private BuilderAnimator _builderAnimator;
        private float _buildSpeed;
        private RotateBySpeed _propellerController;
        /// <summary>
        /// Counts consecutive updates in which waypoints could not be built. WaitForNextUpdate
        /// gives up after nine.
        /// </summary>
        private int _updatesWithoutColliders;
        /// <summary>
        /// Unit position in the local space of the transform last passed to Move, used to keep the
        /// unit attached to a rotating obstacle.
        /// </summary>
        private Vector3 _lastModelLocalPosition;

        public BuilderHomeControllerComponent(string name, GameObject source, Building homeBuilding, UnitsHomeAnimation unitsAnimation)
            : base(name, source)
        {
            _homeBuilding = homeBuilding;
            _modelTransform = Root.transform;
            _unitsHomeAnimation = unitsAnimation;
            _homeTransform = GetHomeTransform();
            // Recording the home position now keeps the first free flight from treating it as a
            // move. If there is no home transform, nothing is placed and _curState keeps its
            // default AtHome, whose Update branch then does nothing.
            HomePositionChanged();
            InstantMoveHome();
        }

        public void SetTarget(ICityObject target, bool instantTeleport = false)
        {
            _target = target;
            // A null target clears the work data. Without teleport, the unit flies home unless it
            // is already parked, and a unit in FreeFly also switches to FlyHome.
            if (_target == null)
            {
                _targetObject = null;
                _localBuildingWayPoints = null;
                if (instantTeleport)
                {
                    InstantMoveHome();
                }
                else if (_curState != State.AtHome)
                {
                    SetState(State.FlyHome);
                }
            }
            else
            {
                // If the returned model is null, SetState leaves the waypoints null and the unit
                // holds still until another SetTarget call, because the fly and work updates need
                // a target object.
                _targetObject = _unitsHomeAnimation.Get3DObjectModel(_target);
                SetState(instantTeleport ? State.AtBuilding : State.FlyBuilding);
            }
        }

        public void Update()
        {
            switch (_curState)
            {
                case State.AtHome:
                    if (_homeTransform != null)
                    {
                        // While parked, the unit is re-snapped to the home pose every frame, so it
                        // follows a moved home. Refreshing the stored home position here keeps
                        // such moves from aborting the next free flight.
                        HomePositionChanged();
                        _modelTransform.position = _homeTransform.TransformPoint(LocalHomePosition);
                        _modelTransform.localRotation = Quaternion.LookRotation(_homeTransform.TransformPoint(LocalHomeRotationTarget) - _modelTransform.position);
                        if (_nextFreeFlyTime <= 0.0f)
                        {
                            _nextFreeFlyTime = 0.0f;
                            SetState(State.FreeFly);
                        }
                        else
                        {
                            _nextFreeFlyTime -= Time.deltaTime;
                        }
                    }
                    
                    break;

                case State.AtBuilding:
                    UpdateAtBuilding();
                    break;

                case State.FlyBuilding:
                    UpdateFlyBuilding();                    
                    break;

                case State.FlyHome:
                    UpdateFlyHome();                    
                    break;

                case State.FreeFly:
                    UpdateFreeFly();
                    break;
            }
        }

        private bool EnablePropellerRotation
        {
            set
            {
                if (_propellerController == null)
                {
                    // The propeller is looked up once on first use. It spins in every state except
                    // AtHome.
                    _propellerController = Model.GetComponentInChildren<RotateBySpeed>();
                }
                _propellerController.enabled = value;
            }
        }

        private Transform GetHomeTransform()
        {
            return _unitsHomeAnimation.GetBuilderHomeTransform(_homeBuilding);
        }

        private void SetState(State state)
        {
            // SetState both enters a state and, through WaitForNextUpdate, retries that state's
            // setup.
            _curState = state;
            EnablePropellerRotation = (_curState != State.AtHome);
            switch (state)
            {
                case State.AtHome:
                    _localBuildingWayPoints = null;
                    _localFlyingWayPoints = null;
                    ShowAnimation(AnimType.Idle);
                    _nextFreeFlyTime = Random.Range(IdleTimeMin, IdleTimeMax);
                    break;

                case State.FlyHome:
                    _localBuildingWayPoints = null;
                    CreateFlyingWayPoints(true);
                    ShowAnimation(AnimType.Fly);
                    _flySpeed = FlySpeedMin;
                    break;

                case State.AtBuilding:
                    _nextMoveTimeDelta = 0;
                    _buildSpeed = Random.Range(BuildSpeedMin, BuildSpeedMax);
                    // Waypoints already exist when arriving from FlyBuilding, so the unit keeps
                    // its place. After an instant teleport they are missing, so the corners are
                    // built and the unit is snapped to a random corner, level with and facing the
                    // target's centre.
                    if (_localBuildingWayPoints == null)
                    {
                        CreateBuildingWayPoints(true);
                        // With no box colliders the waypoints stay null, and UpdateAtBuilding
                        // retries through WaitForNextUpdate.
                        if (_localBuildingWayPoints == null) break;
                        _modelTransform.position = _targetObject.transform.TransformPoint(_localBuildingWayPoints[_curPosIndex]);
                        Vector3 lookTarget = _targetObject.transform.position;
                        lookTarget.y = _modelTransform.position.y;
                        _modelTransform.localRotation = Quaternion.LookRotation(lookTarget - _modelTransform.position);
                        CalcRandomWayPosIndex(_localBuildingWayPoints);
                    }
                    _updatesWithoutColliders = 0;
                    // Work starts at _buildStartPosIndex, the corner the flight ended at or the
                    // teleport used. So the first CheckPoint in UpdateAtBuilding normally succeeds
                    // straight away and starts the work animation.
                    _curPosIndex = _buildStartPosIndex;
                    _lastTargetPosition = _targetObject.transform.position;
                    break;

                case State.FlyBuilding:
                    // Corners are built first because the flight path ends at the chosen start
                    // corner. The target's rotation is stored so that a turn during the flight can
                    // bend the path.
                    CreateBuildingWayPoints(true);
                    if (_localBuildingWayPoints == null) break;
                    _updatesWithoutColliders = 0;
                    CreateFlyingWayPoints();
                    ShowAnimation(AnimType.Fly);
                    _lastTargetRotation = _targetObject.transform.rotation;
                    CalcProperFlySpeed();
                    break;

                case State.FreeFly:
                    _flySpeed = FreeFlySpeed;
                    ShowAnimation(AnimType.Fly);
                    _currentFreeFlyState = FreeFlyState.Takeoff;
                    break;
            }
        }

        private void CalcProperFlySpeed()
        {
            if (_target != null)
            {
                System.TimeSpan timeLeft =
                    (_target as Building) != null ? BuildingUtils.BuildTimeLeft((Building) _target) : ObstacleUtils.CollectTimeLeft((Obstacle) _target);
                float timeLeftLimited = Mathf.Clamp(timeLeft.Ticks, BuildTimeMin, BuildTimeMax);
                // For example, 10 s or less left gives speed 6, 65 s gives 6 − (6.5e8 − 1e8) ×
                // 3.18e-9 ≈ 4.25, and 2 minutes or more gives 2.5. A target that is not a Building
                // is cast to Obstacle.
                _flySpeed = FlySpeedMax - (timeLeftLimited - BuildTimeMin) * FlyTimeRatio;
            }
        }

        private void InstantMoveHome()
        {
            if (_homeTransform != null)
            {
                _modelTransform.position = _homeTransform.TransformPoint(LocalHomePosition);
                _modelTransform.localRotation = Quaternion.LookRotation(_homeTransform.TransformPoint(LocalHomeRotationTarget) - _modelTransform.position);
                SetState(State.AtHome);    
            }
        }

        private void ShowAnimation(AnimType type)
        {
            if (_builderAnimator == null)
            {
                _builderAnimator = Model.GetComponent<BuilderAnimator>();
            }
            _builderAnimator.ChangeState((int) type);
        }

        private void UpdateFreeFly()
        {
            if (HomePositionChanged())
            {
                SetState(State.FlyHome);
                return;
            }
            Vector3 pos = _modelTransform.position;
            switch (_currentFreeFlyState)
            {
                case FreeFlyState.Takeoff:
                    // Takeoff climbs straight up to world height 1.5 at 0.4 per second. The height
                    // is absolute, not relative to the home.
                    if (pos.y >= FreeFlyHeight)
                    {
                        // The sweep turns 90 degrees left, 180 right and 90 back at 40 degrees per
                        // second, which takes about 9 seconds. Limits outside 0–360 work because
                        // AngleAxis accepts any angle.
                        _currentFreeFlyRotateY = _freeFlyRotateDefaultY = _modelTransform.rotation.eulerAngles.y;
                        _freeFlyRotateLeftY = _freeFlyRotateDefaultY - 90.0f;
                        _freeFlyRotateRightY = _freeFlyRotateDefaultY + 90.0f;
                        _currentFreeFlyState = FreeFlyState.RotateLeft;
                    }
                    else
                    {
                        pos.y = Mathf.MoveTowards(pos.y, FreeFlyHeight, _flySpeed * Time.deltaTime);
                        _modelTransform.position = pos;
                    }
                    break;

                case FreeFlyState.Landing:
                    float newY = _homeTransform.position.y + LocalHomePositionOffsetY;
                    // Landing ends at the home's world height plus 0.45, and AtHome then snaps the
                    // unit to its exact parked pose.
                    if (pos.y <= newY)
                    {
                        SetState(State.AtHome);
                    }
                    else
                    {
                        pos.y = Mathf.MoveTowards(pos.y, newY, _flySpeed * Time.deltaTime);
                        _modelTransform.position = pos; 
                    }
                    break;

                case FreeFlyState.RotateLeft:
                    if (_currentFreeFlyRotateY <= _freeFlyRotateLeftY)
                    {
                        _currentFreeFlyState = FreeFlyState.RotateRight;
                    }
                    else
                    {
                        _currentFreeFlyRotateY = Mathf.MoveTowards(_currentFreeFlyRotateY, _freeFlyRotateLeftY, FreeFlyRotateSpeed * Time.deltaTime);
                        _modelTransform.rotation = Quaternion.AngleAxis(_currentFreeFlyRotateY, Vector3.up);    
                    }
                    break;

                case FreeFlyState.RotateRight:
                    if (_currentFreeFlyRotateY >= _freeFlyRotateRightY)
                    {
                        _currentFreeFlyState = FreeFlyState.RotateToDefault;
                    }
                    else
                    {
                        _currentFreeFlyRotateY = Mathf.MoveTowards(_currentFreeFlyRotateY, _freeFlyRotateRightY, FreeFlyRotateSpeed*Time.deltaTime);
                        _modelTransform.rotation = Quaternion.AngleAxis(_currentFreeFlyRotateY, Vector3.up);    
                    }
                    break;

                case FreeFlyState.RotateToDefault:
                    if (_currentFreeFlyRotateY <= _freeFlyRotateDefaultY)
                    {
                        _currentFreeFlyState = FreeFlyState.Landing;
                    }
                    else
                    {
                        _currentFreeFlyRotateY = Mathf.MoveTowards(_currentFreeFlyRotateY, _freeFlyRotateDefaultY, FreeFlyRotateSpeed*Time.deltaTime);
                        _modelTransform.rotation = Quaternion.AngleAxis(_currentFreeFlyRotateY, Vector3.up);    
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns true once per move and stores the new position. With no home transform it always
        /// returns false.
        /// </summary>
        private bool HomePositionChanged()
        {
            if (_homeTransform != null)
            {
                if (_homeTransform.position != _lastHomePosition)
                {
                    _lastHomePosition = _homeTransform.position;
                    return true;
                }
            }
            return false;
        }

        private void UpdateFlyHome()
        {
            if (_targetObject != null)
            {
                SetState(State.FlyBuilding);
                return;
            }
            // The last point, index 3, is approached at landing speed 1.5 while facing the
            // rotation target, so the unit settles already oriented. Earlier legs face the parking
            // spot.
            bool isLastLocalPoint = _curPosIndex == _localFlyingWayPoints.Length-1;
            if (_homeTransform != null)
            {
                Move(_localFlyingWayPoints, _homeTransform, isLastLocalPoint ? LandingSpeed : _flySpeed); 
                RotateY_ToTarget(_homeTransform.TransformPoint(isLastLocalPoint ? LocalHomeRotationTarget : LocalHomePosition));
            }

            if (CheckPoint(_localFlyingWayPoints, false, _homeTransform))
            {
                // CheckPoint advances the index past the last point to Length, which marks
                // arrival.
                if (_curPosIndex >= _localFlyingWayPoints.Length)
                {
                    SetState(State.AtHome);
                }
            }
        }

        private void UpdateFlyBuilding()
        {
            if (_targetObject != null)
            {
                if (_localFlyingWayPoints == null)
                {
                    WaitForNextUpdate();
                    return;
                }
                Transform objTransform = _targetObject.transform;
                if (objTransform.rotation != _lastTargetRotation)
                {
                    _lastTargetRotation = objTransform.rotation;
                    // The middle point is recomputed for a rotated target only on the first two
                    // legs. The end point is local to the target and turns with it anyway.
                    if (_curPosIndex < 2)
                    {
                        CreateMiddleWayPoint(_targetObject.transform);
                    }
                }
                Move(_localFlyingWayPoints, objTransform, _flySpeed);
                RotateY_ToTarget(_curPosIndex < _localFlyingWayPoints.Length - 1 ? objTransform.TransformPoint(_localBuildingWayPoints[_buildStartPosIndex]) : objTransform.TransformPoint(_buildingLookCenter));

                if (CheckPoint(_localFlyingWayPoints, false, objTransform))
                {
                    if (_curPosIndex >= _localFlyingWayPoints.Length)
                    {
                        SetState(State.AtBuilding);
                    }
                }
            }
        }

        private void UpdateAtBuilding()
        {
            if (_targetObject != null)
            {
                if (_localBuildingWayPoints == null)
                {
                    WaitForNextUpdate();
                    return;
                }
                Transform objTransform = _targetObject.transform;
                if (_lastTargetPosition != objTransform.position)
                {
                    // The target's translation is added to the unit directly, so the unit moves
                    // with it instead of lagging behind the slow Move.
                    Vector3 offset = objTransform.position - _lastTargetPosition;
                    _modelTransform.position += offset;
                    _lastTargetPosition = objTransform.position;
                }
                // _lastTargetRotation is set only when the flight starts. Once an obstacle has
                // turned since then, the unit is re-placed every frame at its last local position,
                // so it turns with the obstacle.
                if (_lastTargetRotation != objTransform.rotation && _target as Obstacle != null)
                {
                    _modelTransform.position = objTransform.TransformPoint(_lastModelLocalPosition);
                }
                
                Move(_localBuildingWayPoints, objTransform, _buildSpeed);
                RotateY_ToTarget(objTransform.TransformPoint(_buildingLookCenter));

                // Move keeps running during the countdown, so the unit drifts toward the next
                // corner while the work animation plays, then shows the fly animation until it
                // arrives. On arrival it picks a neighbour corner, refreshes the corners while
                // keeping the indices, and restarts the 12.6 s work period.
                if (_nextMoveTimeDelta <= 0)
                {
                    if (CheckPoint(_localBuildingWayPoints, true, objTransform))
                    {
                        CreateBuildingWayPoints(false);
                        ShowAnimation(GetBuildingAnimType());
                        _nextMoveTimeDelta = BuildAnimationTime;
                    }
                    else
                    {
                        ShowAnimation(AnimType.Fly); 
                    }
                }
                else
                {
                    ShowAnimation(GetBuildingAnimType());
                    _nextMoveTimeDelta -= Time.deltaTime;
                }
            }
        }

        private AnimType GetBuildingAnimType()
        {
            if (_target != null)
            {
                // A Building gives Build, a flying obstacle gives TakeBox, and any other obstacle
                // gives Dismantle.
                return (_target as Building) != null ? AnimType.Build : ((_target as Obstacle).IsFlyingObstacle() ? AnimType.TakeBox : AnimType.Dismantle);
            }
            return AnimType.Fly;
        }
        
        private void WaitForNextUpdate()
        {
            // Re-runs the current state's setup each update while its waypoints cannot be built,
            // and on the ninth failed update gives up and flies home. The counter is reset
            // whenever a setup succeeds.
            _updatesWithoutColliders++;
            if (_updatesWithoutColliders > 8)
            {
                _updatesWithoutColliders = 0;
                SetState(State.FlyHome);
            }
            else
            {
                SetState(_curState);
            }
        }

        private void Move(Vector3[] wayPoints, Transform transform, float speed)
        {
            if (transform != null)
            {
                // Outside AtBuilding, index 0 of a path is a world position and is used as is,
                // while every other point is local to the given transform. CheckPoint applies the
                // same rule.
                Vector3 point = _curState == State.AtBuilding || _curPosIndex > 0
                    ? transform.TransformPoint(wayPoints[_curPosIndex])
                    : wayPoints[_curPosIndex];
                _modelTransform.position = Vector3.MoveTowards(_modelTransform.position, point, speed * Time.deltaTime);
                _lastModelLocalPosition = transform.InverseTransformPoint(_modelTransform.position);
            }
        }

        private void RotateY_ToTarget(Vector3 target)
        {
            // The target is flattened to the unit's height so that only yaw changes. Within 0.1
            // units horizontally no turn is made, which also avoids calling LookRotation on a
            // near-zero vector.
            target.y = _modelTransform.position.y;
            Vector3 direction = target - _modelTransform.position;
            if (direction.sqrMagnitude > 0.01f)
            {
                Quaternion dir = Quaternion.LookRotation(direction);
                _modelTransform.localRotation = Quaternion.RotateTowards(_modelTransform.localRotation, dir,
                        RotateSpeed * Time.deltaTime);
            }
        }

        private bool CheckPoint(Vector3[] wayPoints, bool randomNext, Transform targetTransform)
        {
            if (targetTransform != null)
            {
                Vector3 point = _curState == State.AtBuilding || _curPosIndex > 0
                    ? targetTransform.TransformPoint(wayPoints[_curPosIndex])
                    : wayPoints[_curPosIndex];
                if ((_modelTransform.position - point).sqrMagnitude <= DistanceDelta * DistanceDelta)
                {
                    // Building corners pick a random neighbour. Path points advance, up to
                    // wayPoints.Length, which callers read as arrival.
                    if (randomNext)
                    {
                        CalcRandomWayPosIndex(wayPoints);
                    }
                    else if (_curPosIndex < wayPoints.Length)
                    {
                        _curPosIndex++;
                    }
                    return true;
                }
            }
            return false;
        }

        private void CalcRandomWayPosIndex(Vector3[] wayPoints)
        {
            // Steps one index either way with wrap-around. The corners are stored in order around
            // the rectangle, so the unit always moves along an edge: from 0 it goes to 1 or 3,
            // never to 2.
            int vector = Random.value < 0.5f ? -1 : 1;
            _curPosIndex += vector;
            if (_curPosIndex < 0)
            {
                _curPosIndex = wayPoints.Length - 1;
            }
            else if (_curPosIndex >= wayPoints.Length)
            {
                _curPosIndex = 0;
            }
        }

        private void CreateBuildingWayPoints(bool randomPosIndex = true)
        {
            if (_target == null || _targetObject == null)
            {
                _localBuildingWayPoints = null;
                _localFlyingWayPoints = null;
                return;
            }
            BoxCollider[] colliders = _targetObject.GetComponentsInChildren<BoxCollider>();
            if (colliders == null || colliders.Length == 0)
            {
                _localBuildingWayPoints = null;
                _localFlyingWayPoints = null;
                return;
            }

            // The bounds start empty, and zero extents mark them as not yet seeded. The first
            // collider sets the box and the rest enlarge it.
            Bounds bounds = new Bounds();

            foreach (BoxCollider boxCollider in colliders)
            {
                Vector3 sizeHalf = boxCollider.size*0.5f;
                Vector3 center = boxCollider.center;

                if (bounds.extents == Vector3.zero)
                {
                    bounds.SetMinMax(center - sizeHalf, center + sizeHalf);
                }
                else
                {
                    bounds.SetMinMax(Vector3.Min(bounds.min, center - sizeHalf), Vector3.Max(bounds.max, center + sizeHalf));
                }
            }

            // These are the four corners of the box's top face in order around its perimeter: (max
            // x, max z), (max x, min z), (min x, min z), (min x, max z). TransformPoint later
            // turns them into world positions.
            _localBuildingWayPoints = new Vector3[4];
            Vector3 tmp = new Vector3();
            tmp.y = bounds.max.y;
            _localBuildingWayPoints[0] = bounds.max;
            tmp.x = bounds.max.x;
            tmp.z = bounds.min.z;
            _localBuildingWayPoints[1] = tmp;
            tmp.x = bounds.min.x;
            tmp.z = bounds.min.z;
            _localBuildingWayPoints[2] = tmp;
            tmp.x = bounds.min.x;
            tmp.z = bounds.max.z;
            _localBuildingWayPoints[3] = tmp;

            _buildingLookCenter = bounds.center;

            if (randomPosIndex)
            {
                // The integer Random.Range excludes the upper bound, so this gives a corner from 0
                // to 3. With randomPosIndex false the indices are kept, as when corners are
                // refreshed at each stop.
                _curPosIndex = _buildStartPosIndex = Random.Range(0, _localBuildingWayPoints.Length);
            }
        }

        private void CreateFlyingWayPoints(bool toHome = false)
        {
            Vector3 modelPosition;
            // The path to a building is start, middle point, then start corner. The path home is
            // start, middle point, a point at local height 1.7 over the parking spot, then the
            // parking spot. The start is the unit's world position raised to at least 2.2, so a
            // unit at height 0.45 first climbs straight up to 2.2.
            if (!toHome)
            {
                if (_localBuildingWayPoints == null)
                {
                    _localFlyingWayPoints = null;
                    return;
                }
                _localFlyingWayPoints = new Vector3[3];
                modelPosition = _modelTransform.position;
                modelPosition.y = Mathf.Max(modelPosition.y, FlySmallHeight);
                _localFlyingWayPoints[0] = modelPosition;
                _localFlyingWayPoints[2] = _localBuildingWayPoints[_buildStartPosIndex];
            }
            else
            {
                _localFlyingWayPoints = new Vector3[4];
                modelPosition = _modelTransform.position;
                modelPosition.y = Mathf.Max(modelPosition.y, FlySmallHeight);
                _localFlyingWayPoints[0] = modelPosition;
                modelPosition = LocalHomePosition;
                modelPosition.y = 1.7f;
                _localFlyingWayPoints[2] = modelPosition;
                _localFlyingWayPoints[3] = LocalHomePosition;
            }
            CreateMiddleWayPoint(toHome ? _homeTransform : _targetObject.transform);
            _curPosIndex = 0;
        }

        private void CreateMiddleWayPoint(Transform t)
        {
            if (_localFlyingWayPoints != null && t != null)
            {
                // The start is converted into the destination's local space and blended 70% toward
                // the end point, then set to local height 4. For example, start (0, 2.2, 0) and
                // end (10, 1, 0) give (7, 4, 0), so the path peaks near the destination.
                Vector3 point = Vector3.Lerp(t.InverseTransformPoint(_localFlyingWayPoints[0]), _localFlyingWayPoints[2], 0.7f);
                point.y = FlyHeight;
                _localFlyingWayPoints[1] = point;
            }
        }

        private enum State
        {
            AtHome,
            AtBuilding,
            FlyBuilding,
            FlyHome,
            FreeFly
        }

        /// <summary>
        /// These values are sent as the BuilderAnimator integer, so their order must match the
        /// Animator's states. Fly is 0, which BuilderAnimator never reapplies on Start or OnEnable.
        /// </summary>
        private enum AnimType
        {
            Fly,
            Build,
            Idle,
            Dismantle,
            TakeBox
        }

        /// <summary>
        /// The states run in the order Takeoff, RotateLeft, RotateRight, RotateToDefault, Landing,
        /// not in declaration order.
        /// </summary>
        private enum FreeFlyState
        {
            Takeoff,
            Landing,
            RotateLeft,
            RotateRight,
            RotateToDefault
        }
    }
}
