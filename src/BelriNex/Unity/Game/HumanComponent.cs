/*
 * Drives one walking figure around a city navigation map. It picks a reachable random destination
 * and turns the grid path into view-space waypoints that detour around object rectangles or arc
 * over walls. Each frame it turns the model toward the next waypoint and then moves it.
 * CalcNextFinalPosition or CalcNextLocalFinalPosition fill _path and _objsOnPath, then OnResetPath
 * restarts the waypoint index; CalcNextPosition steps through the waypoints and sets
 * _needToRebuildPath when they run out or stop matching the map. Update picks one action per frame
 * by branch order, and SelectBuilding and StartFlighting are outside triggers that flag or force a
 * rebuild.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Common.Geometry;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Components;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Home;
using BelriNex.Model.Config;
using Unity.Utils;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;

namespace BelriNex.Unity.Game
{
    public class HumanComponent : IHumanComponent
    {
        #region Constant Declaration
        /// <summary>
        /// Degrees per second when turning toward the next waypoint; the flighting value replaces
        /// it while _flighting is set.
        /// </summary>
        private const float AngularSpeed = 90f;
        private const float FlightingAngularSpeed = 3600;

        /// <summary>
        /// Units per second along the path; Update prefers JumpingSpeed whenever _jumpingOverWall
        /// is set, even while flighting, then FlightingSpeed, then Speed.
        /// </summary>
        private const float Speed = 1f;
        private const float FlightingSpeed = 2.5f;
        private const float JumpingSpeed = 3f;

        /// <summary>
        /// Ground height used by HeightedViewPos by default; CalcNextPosition treats any segment
        /// end above it as part of a wall jump.
        /// </summary>
        private const float HumanY = 0.1f;

        /// <summary>
        /// Scales the jump apex: with wall height plus radius h, the two shoulder points sit at h
        /// and the midpoint at 1.25 * h.
        /// </summary>
        private const float MaxHeightOverWallCoef = 1.25f;
        #endregion

        #region Readonly & Static Fields
        /// <summary>
        /// Seconds to wait between losing a path and building the next one, drawn in OnResetPath
        /// with x as minimum and y as maximum.
        /// </summary>
        private readonly Vector2 _delayRange = new Vector2(1f, 3f);

        private readonly Transform _modelTransform;
        

        /// <summary>
        /// City objects the current path passes over, in walking order, indexed by _currentObjId;
        /// GetGlobalPath can add the same object more than once around a wall crossing.
        /// </summary>
        private readonly List<ICityObject> _objsOnPath = new List<ICityObject>();

        private readonly PeopleAnimation _parent;
        private readonly FInt _radius;
        private readonly bool _initOnTownhallCluster;
        #endregion

        #region Fields
        /// <summary>
        /// Waypoints in view coordinates; index 0 is the figure's position when the path was built
        /// and _pathPointId is the waypoint currently walked toward.
        /// </summary>
        private List<Vector3> _path;
        private int _pathPointId;

        private Quaternion _rotationToNextPos;
        /// <summary>
        /// Degrees still to turn; Update does not move the figure until this reaches zero or below.
        /// </summary>
        private float _rotationLeft;

        /// <summary>
        /// Remaining distance to CurrentPathPoint, set once per segment in CalcNextPosition and
        /// reduced by each frame's step.
        /// </summary>
        private float _distanceLeft;
        private float _nextPosDelay;

        /// <summary>
        /// Once set, Update stops moving and counts down _nextPosDelay before building a new path.
        /// </summary>
        private bool _needToRebuildPath;

        private int _currentObjId; //only for non-local paths!

        /// <summary>
        /// Set while the current segment starts or ends above HumanY, switching Update to
        /// JumpingSpeed.
        /// </summary>
        private bool _jumpingOverWall;


        /// <summary>
        /// Last known displayed position of the selected building; Update compares it every frame
        /// to move the figure along when the building is dragged.
        /// </summary>
        private FVector _previousBuildingPos;
        private bool _placingOnSelectedBuilding;
        /// <summary>
        /// Once set, a dragged building shifts the existing waypoints instead of triggering a new
        /// local path.
        /// </summary>
        private bool _pathOnSelectedIsland;

        private bool _flighting;
        private bool _disabled;
        private readonly int _id;
        /// <summary>
        /// Shared counter so each instance gets a distinct _id for log messages.
        /// </summary>
        private static int _nextHumanId = 0;
        #endregion

        #region Constructor & Public Methods

        /// <summary>
        /// Reset runs last and reads the parent's navigation map, so the parent must already
        /// provide one; it places the figure and builds its first path.
        /// </summary>
        public HumanComponent(GameObject obj, PeopleAnimation parent, FInt radius, bool initOnTownhall)
        {
            _modelTransform = obj.transform;
            _parent = parent;
            _radius = radius;
            _id = _nextHumanId++;
            _initOnTownhallCluster = initOnTownhall;
            Reset();
        }
        #endregion

        #region Properties

        private CityNavigationMap NavigationMap
        {
            get { return _parent.NavigationMap; }
        }

        private HomeScene HomeScene
        {
            get { return _parent.Scene as HomeScene; }
        }

        private int SelectedBuildingId
        {
            get 
            { 
                // -1 when nothing or a non-building is selected, so comparisons with real building
                // indices fail.
                return (HomeScene != null && HomeScene.SelectedCityObject is Building) ? ((Building)HomeScene.SelectedCityObject).Index : -1;
            }
        }

        private FVector? SelectedObjectPos
        {
            get
            {
                return (HomeScene != null) ? HomeScene.SelectedObjectPosition : null;
            }
        }

        private Vector3 CurrentPathPoint
        {
            get { return _path[_pathPointId]; }
        }

        private ICityObject CurrentCityObject
        {
            // Null once _currentObjId is past the end, for example when the list is empty after a
            // failed path search.
            get { return (_objsOnPath.Count > _currentObjId) ? _objsOnPath[_currentObjId] : null; }
        }

        private ICityObject NextCityObject
        {
            get { return (_objsOnPath.Count > _currentObjId + 1) ? _objsOnPath[_currentObjId + 1] : null; }
        }
       #endregion

        #region Public methods

        /// <summary>
        /// Places the figure near the headquarters entrance (1.5 units below it in model
        /// coordinates) or anywhere available, flattens it to HumanY, builds a path and gives it a
        /// random yaw between 0 and 360 degrees.
        /// </summary>
        public void Reset()
        {
            Vector3 position;
            if (_initOnTownhallCluster)
            {
                FVector qq2 = (NavigationMap.HqEnterencePos() - new FVector(0, 1.5f));
                position = NavigationMap.GetRandomConnectedPosition(qq2);
            }
            else
            {
                position = NavigationMap.GetRandomAvailablePosition(0);
            }
            position.y = HumanY;
            _modelTransform.position = position;


            // Must come after placement, because the new path's first waypoint is the current
            // transform position.
            CalcNextFinalPosition();

            _modelTransform.localRotation = Quaternion.AngleAxis(UnityEngine.Random.Range(0, 360), Vector3.up); ;

            _flighting = false;
            _disabled = false;
        }

        #endregion

        #region Private methods
        /// <summary>
        /// Moves to the next waypoint and sets up turn angle and distance, or flags a rebuild when
        /// none is left; then uses the city object under the segment to keep _currentObjId in step
        /// with _objsOnPath.
        /// </summary>
        private void CalcNextPosition()
        {
            // With N waypoints the last index is N - 1, so from there there is nothing to advance
            // to; a null path is treated the same way.
            if (_path == null || _pathPointId >= _path.Count - 1)
            {
                _needToRebuildPath = true;
                return;
            }

            // The index is incremented before the read, so nextPoint is the following waypoint.
            var nextPoint = _path[_pathPointId += 1];

            _distanceLeft = Vector3.Distance(_modelTransform.position, nextPoint);

            if (_distanceLeft > 0f)
            {
                var dirVector = nextPoint - _modelTransform.position;
                // Flattened so the figure only yaws and never pitches toward a raised wall point.
                dirVector.y = 0;

                // When two points differ only in height, as in a vertical step of a jump, the
                // previous rotation target and remaining angle are kept.
                if (dirVector != Vector3.zero)
                {
                    _rotationToNextPos = Quaternion.LookRotation(dirVector);
                    _rotationLeft = Quaternion.Angle(_modelTransform.rotation, _rotationToNextPos);
                }

            }

            // Looks up the segment midpoint first and falls back to the end point.
            var nextPointObj = NavigationMap.GetCityObj((nextPoint + _modelTransform.position)/2, true, true) ?? NavigationMap.GetCityObj(nextPoint, true, true);

            if (nextPointObj == null)
            {
                // While the figure is on the selected building, a missing object does not stop the
                // segment.
                if (!_placingOnSelectedBuilding)
                {
                    Debug.LogFormat("City obj was not found between current pos {0} and next pos {1} ({2}), reset path", 
                        _modelTransform.position, nextPoint, (nextPoint + _modelTransform.position) / 2f);
                    _distanceLeft = 0f;
                    _needToRebuildPath = true;
                }
            }
            else if (_placingOnSelectedBuilding && nextPointObj != HomeScene.SelectedCityObject)
            {
                // A segment leading off the selected building is cancelled and the path rebuilt.
                _distanceLeft = 0f;
                _needToRebuildPath = true;
            }
            else if (nextPointObj == NextCityObject)
            {
                // Reaching the next listed object advances the object index and ends placement on
                // the selected building.
                _currentObjId++;
                _placingOnSelectedBuilding = false;
            }

            // Either end above ground marks a segment of a wall jump.
            _jumpingOverWall = nextPoint.y > HumanY || _modelTransform.position.y > HumanY;
        }

        /// <summary>
        /// Converts model to view coordinates and overwrites the height, ground level by default.
        /// </summary>
        private static Vector3 HeightedViewPos(FVector modelPos, float height = HumanY)
        {
            var viewPos = View.Model2View(modelPos);
            viewPos.y = height;
            return viewPos;
        }

        /// <summary>
        /// Adds one or two corners of rect (view coords) that lead from start around rect to end,
        /// returning false and adding nothing when no combination fits. Points inside rect are
        /// first pushed to the nearest outside point, and the moved values are written back through
        /// the ref parameters. Single corners are tried in the order a1 (X1,Y1), a2 (X1,Y2), a3
        /// (X2,Y1), a4 (X2,Y2), each accepted only if neither leg cuts the interior; each leg is
        /// tested in both directions.
        /// </summary>
        private static bool GetEnvelopingPath(ref FVector start, ref FVector end, FRect rect, List<Vector3> points)
        {
            if (rect.Contains(start))
            {
                var nearestX = CityNavigationMap.GetNearestOutOfBounds(rect, start);
                start = nearestX;
            }
            if (rect.Contains(end))
            {
                var nearestX = CityNavigationMap.GetNearestOutOfBounds(rect, end);
                end = nearestX;
            }

            var a1 = new FVector(rect.X1, rect.Y1);

            var intsWith1BeforeA1 = rect.InteriorIntersects(start, a1) || rect.InteriorIntersects(a1, start);
            var intsWith2BeforeA1 = rect.InteriorIntersects(a1, end) || rect.InteriorIntersects(end, a1);
            if (!intsWith1BeforeA1 && !intsWith2BeforeA1)
            {
                points.Add(HeightedViewPos(a1)); //View coords
                return true;
            }

            var a2 = new FVector(rect.X1, rect.Y2);

            var intsWith1BeforeA2 = rect.InteriorIntersects(start, a2) || rect.InteriorIntersects(a2, start);
            var intsWith2BeforeA2 = rect.InteriorIntersects(a2, end) || rect.InteriorIntersects(end, a2);
            if (!intsWith1BeforeA2 && !intsWith2BeforeA2)
            {
                points.Add(HeightedViewPos(a2)); //View coords
                return true;
            }

            var a3 = new FVector(rect.X2, rect.Y1);

            var intsWith1BeforeA3 = rect.InteriorIntersects(start, a3) || rect.InteriorIntersects(a3, start);
            var intsWith2BeforeA3 = rect.InteriorIntersects(a3, end) || rect.InteriorIntersects(end, a3);
            if (!intsWith1BeforeA3 && !intsWith2BeforeA3)
            {
                points.Add(HeightedViewPos(a3)); //View coords
                return true;
            }

            var a4 = new FVector(rect.X2, rect.Y2);

            var intsWith1BeforeA4 = rect.InteriorIntersects(start, a4) || rect.InteriorIntersects(a4, start);
            var intsWith2BeforeA4 = rect.InteriorIntersects(a4, end) || rect.InteriorIntersects(end, a4);
            if (!intsWith1BeforeA4 && !intsWith2BeforeA4)
            {
                points.Add(HeightedViewPos(a4)); //View coords
                return true;
            }

            // Two-corner routes only pair corners that share a side (a1 with a3 or a2, a2 with a1
            // or a4, a3 with a1 or a4, a4 with a2 or a3), so the middle leg runs along an edge,
            // never across a diagonal.
            if (!intsWith1BeforeA1)
            {
                if (!intsWith2BeforeA3)
                {
                    points.Add(HeightedViewPos(a1)); //View coords
                    points.Add(HeightedViewPos(a3)); //View coords
                    return true;
                }
                if (!intsWith2BeforeA2)
                {
                    points.Add(HeightedViewPos(a1)); //View coords
                    points.Add(HeightedViewPos(a2)); //View coords
                    return true;
                }
            }

            if (!intsWith1BeforeA2)
            {
                if (!intsWith2BeforeA1)
                {
                    points.Add(HeightedViewPos(a2)); //View coords
                    points.Add(HeightedViewPos(a1)); //View coords
                    return true;
                }
                if (!intsWith2BeforeA4)
                {
                    points.Add(HeightedViewPos(a2)); //View coords
                    points.Add(HeightedViewPos(a4)); //View coords
                    return true;
                }
            }

            if (!intsWith1BeforeA3)
            {
                if (!intsWith2BeforeA1)
                {
                    points.Add(HeightedViewPos(a3)); //View coords
                    points.Add(HeightedViewPos(a1)); //View coords
                    return true;
                }
                if (!intsWith2BeforeA4)
                {
                    points.Add(HeightedViewPos(a3)); //View coords
                    points.Add(HeightedViewPos(a4)); //View coords
                    return true;
                }
            }

            if (!intsWith1BeforeA4)
            {
                if (!intsWith2BeforeA2)
                {
                    points.Add(HeightedViewPos(a4)); //View coords
                    points.Add(HeightedViewPos(a2)); //View coords
                    return true;
                }
                if (!intsWith2BeforeA3)
                {
                    points.Add(HeightedViewPos(a4)); //View coords
                    points.Add(HeightedViewPos(a3)); //View coords
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the view waypoints for crossing one city object from start to end, always ending
        /// with end. For a wall with canJump it builds a jump arc and ignores objOffset; otherwise
        /// it shifts and expands the collider, moves start and end out of it and adds a corner
        /// detour when the straight segment would cut through.
        /// </summary>
        private IEnumerable<Vector3> GetIslandPath(ICityObject cityObj, FVector objOffset, Vector3 start, Vector3 end, bool canJump = false)
        {
            var viewPath = new List<Vector3> {};

            var modelStart = View.View2Model(start);
            var modelEnd = View.View2Model(end);




            var cityObjCollider = NavigationMap.GetCityObjectCollider(cityObj);
            bool isWall = (cityObj as Building != null && ((Building) cityObj).Description.SpecialType == SpecialBuilding.Wall) ||
                          (cityObj as CityNavigationMap.FakeBuilding != null && ((CityNavigationMap.FakeBuilding)cityObj).IsWall);



            if (canJump && isWall)
            {
                

                //choose midpoint on wall
                var intersectionFirst = cityObjCollider.NearestPointTo(modelStart);
                var intersectionLast = cityObjCollider.NearestPointTo(modelEnd);

                // Example: if the nearest wall points are at 0 and 4 along the wall, middle is 2
                // and the shoulders become 1 and 3.
                var middle = (intersectionFirst + intersectionLast) / 2; //collision  between wall and vector(rect.center, cityObjCenter)
                intersectionFirst = (intersectionFirst + middle) / 2;
                intersectionLast = (middle + intersectionLast) / 2;

                //build jump path from start to middle heights(wallHeight, maxWallHeight, middleHeight), positions(prev inters, middle)
                var wallHeight = ConfigGraphics.WallHeight + (float)_radius;
                viewPath.Add(start);
                viewPath.Add(HeightedViewPos(intersectionFirst, wallHeight));
                viewPath.Add(HeightedViewPos(middle, wallHeight * MaxHeightOverWallCoef));
                viewPath.Add(HeightedViewPos(intersectionLast, wallHeight));

            }
            else
            {
                // objOffset moves the collider to where the object is displayed, and expanding by
                // _radius keeps the figure's body off its edges.
                cityObjCollider = cityObjCollider.Add(objOffset).Expand(_radius);

                if (cityObjCollider.Contains(modelStart))
                {
                    var nearestX = CityNavigationMap.GetNearestOutOfBounds(cityObjCollider, modelStart);
                    modelStart = nearestX;
                }

                // The first waypoint is the possibly moved start, not the given view start.
                viewPath.Add(View.Model2View(modelStart)); //From position
                
                if (cityObjCollider.Contains(modelEnd))
                {
                    var nearestX = CityNavigationMap.GetNearestOutOfBounds(cityObjCollider, modelEnd);
                    modelEnd = nearestX;

                    // end is replaced only when it lay inside the collider; otherwise the caller's
                    // point is kept as given.
                    end = HeightedViewPos(modelEnd); //View coords
                }

                // If GetEnvelopingPath finds no corner route it adds nothing, and the segment
                // stays straight.
                if (cityObjCollider.InteriorIntersects(modelStart, modelEnd))
                {
                    //Town hall rect collides intersects move vector. Find adjacent path
                    GetEnvelopingPath(ref modelStart, ref modelEnd, cityObjCollider, viewPath); //out on View coords
                }
            }

            viewPath.Add(end); //To position

            return viewPath;
        }

        /// <summary>
        /// Tests whether one axis-aligned unit step on the grid passes between two wall cells;
        /// diagonal, zero and longer steps return false. Each direction checks the two cells on
        /// either side of the edge crossed, e.g. from (5,5) with dy = 1 it checks (5,5) and (4,5).
        /// On true, wallObj is replaced by the object at one of those cells.
        /// </summary>
        bool CrossWall(Vector start, Vector end, ref ICityObject wallObj)
        {
            var dir = end - start;
            var dx = dir.X;
            var dy = dir.Y;

            if (dx < -1 || dx > 1 || dy < -1 || dy > 1 || (dx == 0 && dy == 0) || (dx != 0 && dy != 0))
            {
                return false;
            }

            if (dy == 1 && NavigationMap.IsWallCell(start.X, start.Y) && NavigationMap.IsWallCell(start.X - 1, start.Y))
            {
                wallObj = NavigationMap.GetCityObj(start.X, start.Y, false, true);
                return true;
            }
            if (dx == 1 && NavigationMap.IsWallCell(start.X, start.Y) && NavigationMap.IsWallCell(start.X, start.Y - 1))
            {
                wallObj = NavigationMap.GetCityObj(start.X, start.Y, false, true);
                return true;
            }
            if (dy == -1 && NavigationMap.IsWallCell(start.X, start.Y - 1) && NavigationMap.IsWallCell(start.X - 1, start.Y - 1))
            {
                wallObj = NavigationMap.GetCityObj(start.X - 1, start.Y - 1, false, true);
                return true;
            }
            if (dx == -1 && NavigationMap.IsWallCell(start.X - 1, start.Y) && NavigationMap.IsWallCell(start.X - 1, start.Y - 1))
            {
                wallObj = NavigationMap.GetCityObj(start.X - 1, start.Y - 1, false, true);
                return true;
            }

            return false;

        }
       
        


        /// <summary>
        /// All four edges are inclusive, so a position exactly on X2 or Y2 counts as inside.
        /// </summary>
        private bool CityObjContainsPos(ICityObject cityObj, Vector pos)
        {
            var rect = cityObj.Rect();
            return rect.X1 <= pos.X && pos.X <= rect.X2 && rect.Y1 <= pos.Y && pos.Y <= rect.Y2;
        }

        /// <summary>
        /// Clears and refills cityObjs and returns view waypoints from the current transform
        /// position toward end, or null when no grid path or no object under the start exists. Grid
        /// cells are grouped by the city object under them; each change of object emits a crossing
        /// of the previous one, and a wall crossing emits a jump arc. The walk stops early at a
        /// cell with no object or at the selected building's border, so the path can end short of
        /// end.
        /// </summary>
        private List<Vector3> GetGlobalPath(FVector start, FVector end, List<ICityObject> cityObjs)
        {
            cityObjs.Clear();

            var intPath = NavigationMap.GetPath(start.ToVector(), end.ToVector());

            if (intPath == null)
            {
                Debug.LogFormat("[{0}] Path from {1} to {2} was not found", _id, start, end);
                return null;
            }

            var path = new List<Vector3>();

            var i = 0;
            var pPos = intPath[i];
            // initI is the grid index where the current object's stretch began and pViewPos its
            // view position; i != initI means at least one step was taken on it.
            var initI = i;
            var pObj = NavigationMap.GetCityObj(pPos.X, pPos.Y, true, true);
            var pViewPos = View.Model2View(pPos);

            // The first waypoint is the figure's exact position, not a cell centre, so walking
            // starts from where it stands.
            path.Add(_modelTransform.position);

            if (pObj == null)
            {
                Debug.LogFormat("City object under start position was not found");
                return null;
            }
            
            cityObjs.Add(pObj);

            // True when the figure starts on the selected building; any later change of object
            // then ends the path, keeping the figure on it.
            var innerBuilding = (pObj as Building != null) && SelectedBuildingId == ((Building)pObj).Index;




            for (; i < intPath.Length - 1; i++)
            {
                
                var cPos = intPath[i];
                var nPos = intPath[i + 1];
                var nObj = NavigationMap.GetCityObj(nPos.X, nPos.Y, true, true);

                if (nObj == null)
                {
                    break;
                }

                // When CrossWall returns true it has replaced nObj with the wall object.
                if (CrossWall(cPos, nPos, ref nObj))
                {
                    var prevCrossingPos = View.Model2View(nPos);

                    // After steps on pObj, the figure first walks across pObj to the crossing cell
                    // and then jumps; otherwise it jumps straight from pViewPos.
                    if (i != initI)
                    {
                        var crossingPos = View.Model2View(cPos);
                        path.AddRange(GetIslandPath(pObj, FVector.Zero, pViewPos, crossingPos));
                        path.AddRange(GetIslandPath(nObj, FVector.Zero, crossingPos, prevCrossingPos, true));
                        cityObjs.Add(pObj);
                        cityObjs.Add(nObj);
                    }
                    else
                    {
                        path.AddRange(GetIslandPath(nObj, FVector.Zero, pViewPos, prevCrossingPos, true));
                        cityObjs.Add(nObj);
                    }

                    // The next stretch starts on the far side of the wall at nPos.
                    pViewPos = prevCrossingPos;
                    initI = i + 1;
                    pObj = nObj;

                }
                else if (pObj != nObj)
                {
                    // Entering or leaving the selected building ends the global path here.
                    if (innerBuilding || ((nObj as Building) != null && SelectedBuildingId == ((Building)nObj).Index))
                    {
                        break;
                    }

                    var crossingPos = View.Model2View(cPos);
                    if (i != initI)
                    {
                        path.AddRange(GetIslandPath(pObj, FVector.Zero, pViewPos, crossingPos));
                    }
                    // If the current cell already lies in nObj's rectangle, the new stretch starts
                    // at cPos, otherwise at nPos.
                    if (CityObjContainsPos(nObj, cPos))
                    {
                        initI = i;
                        pViewPos = crossingPos;
                    }
                    else
                    {
                        initI = i + 1;
                        pViewPos = View.Model2View(nPos);
                    }
                    cityObjs.Add(nObj);
                    pObj = nObj;
                }
            }

            // intPath[i] is the cell where the loop stopped, either the last cell or the one
            // before a break.
            if (i != initI)
            {
                path.AddRange(GetIslandPath(pObj, FVector.Zero, pViewPos, View.Model2View(intPath[i]))); //End position
            }
            
            return path;
        }

        /// <summary>
        /// Picks a random spot on the selected object's rectangle, shifted by the offset between
        /// its displayed and model positions; buildings get X2 and Y2 widened by one. Falls back to
        /// the current position when nothing is selected or no position is known.
        /// </summary>
        private Vector3 RandomPosOnSelectedIsland()
        {
            if (HomeScene != null && HomeScene.SelectedCityObject != null)
            {
                if (SelectedObjectPos.HasValue)
                {
                    var offset = (SelectedObjectPos.Value - HomeScene.SelectedCityObject.Position);
                    var rect = HomeScene.SelectedCityObject.Rect().Add(offset);
                    if (HomeScene.SelectedCityObject is Building)
                    {
                        rect.X2 += 1;
                        rect.Y2 += 1;
                    }
                    return NavigationMap.GetRandomPositionOnRect(rect);
                }
            }
            return _modelTransform.position;
        }

        /// <summary>
        /// Common tail of both path builders: restarts at waypoint 0 and the first listed object,
        /// starts tracking the selected building if the path begins on it, steps to the next
        /// waypoint, draws a new wait and clears the rebuild flag. The flag is cleared after
        /// CalcNextPosition, so a null or empty path is caught by Update on the next frame instead.
        /// </summary>
        private void OnResetPath()
        {
            _pathPointId = _currentObjId = 0;
            var building = CurrentCityObject as Building;
            if (building != null && HomeScene != null)
            {
                if (HomeScene.SelectedObjectPosition.HasValue && building.Index == SelectedBuildingId)
                {
                    _placingOnSelectedBuilding = true;
                    _previousBuildingPos = HomeScene.SelectedObjectPosition.Value;
                }
                else
                {
                    _placingOnSelectedBuilding = false;
                }
            }
            else
            {
                _placingOnSelectedBuilding = false;
            }
            CalcNextPosition();
            _nextPosDelay = UnityEngine.Random.Range(_delayRange.x, _delayRange.y);
            _needToRebuildPath = false;
        }

        /// <summary>
        /// Snaps the current position to a grid cell via CheckCityObjectCell, then builds a global
        /// path either to a random connected position or, when flighting, to 1.5 units below the
        /// headquarters entrance with the entrance itself appended last.
        /// </summary>
        private void CalcNextFinalPosition(bool flighting = false)
        {
            FVector finalPos;
            var modelPos = View.View2Model(_modelTransform.position);
            int modelPosX = modelPos.XInt;
            int modelPosY = modelPos.YInt;
            NavigationMap.CheckCityObjectCell(ref modelPosX, ref modelPosY, true);//проверяет на занятость жителем

            modelPos = new FVector(modelPosX, modelPosY);
            if (flighting)
            {
                var entrance = NavigationMap.HqEnterencePos();
                _path = GetGlobalPath(modelPos, entrance - new FVector(0,1.5f), _objsOnPath);
                if (_path == null)
                {
                    Debug.LogWarningFormat("Flighting path was not found, start pos {0}, end pos {1}", modelPos, entrance);
                    // With no flight path the figure is hidden and disabled, and Update returns
                    // early from then on.
                    _modelTransform.gameObject.SetActive(false);
                    _disabled = true;
                }
                else
                {
                    _path.Add(View.Model2View(entrance));
                }
                
            }
            else
            {
                finalPos = View.View2Model(NavigationMap.GetRandomConnectedPosition(modelPos)); //модельные координаты
                _path = GetGlobalPath(modelPos, finalPos, _objsOnPath); //View coords
            }
            OnResetPath();
        }

        /// <summary>
        /// Builds a path that only crosses the selected object, to a random spot on it, using its
        /// display offset; without a home scene it falls back to a global path. _objsOnPath then
        /// holds only the selected object.
        /// </summary>
        private void CalcNextLocalFinalPosition()
        {
            if (HomeScene == null)
            {
                Debug.LogWarningFormat("Trying to calc local final position for not a home scene");
                CalcNextFinalPosition();
                return;
            }

            _pathOnSelectedIsland = true;

            if (_path == null)
            {
                _path = new List<Vector3>();
            }
            else
            {
                _path.Clear();
            }

            var positionOnIsland = RandomPosOnSelectedIsland();
            if (SelectedObjectPos.HasValue)
            {
                FVector offset = (SelectedObjectPos.Value - HomeScene.SelectedCityObject.Position);
                _path.AddRange(GetIslandPath(HomeScene.SelectedCityObject, offset, _modelTransform.position, positionOnIsland));
            }
            else
            {
                // In this branch _path stays empty, so Update flags a rebuild on the next frame.
                Debug.LogErrorFormat("Selected object position is null while calculating new local path, is selected obj null {0}",
                             HomeScene.SelectedCityObject == null);
            }

            _objsOnPath.Clear();
            _objsOnPath.Add(HomeScene.SelectedCityObject);
            OnResetPath();
        }

        private static void DrawPath(List<Vector3> path)
        {
        }

        #endregion

        #region UnityOverideMethods

        /// <summary>
        /// Does one action per frame, by priority: follow a dragged selected building, turn, move,
        /// advance to the next waypoint, hide a finished flying figure, or count down to a new
        /// path.
        /// </summary>
        public void Update()
        {
            if (_disabled)
            {
                return;
            }
            DrawPath(_path);
            // Catches a path that is null or used up, for example an empty local path.
            if (_path == null || _pathPointId >= _path.Count)
            {
                _needToRebuildPath = true;
            }
            if (_placingOnSelectedBuilding && SelectedObjectPos.HasValue && SelectedObjectPos.Value != _previousBuildingPos)
            {
                var newPos = SelectedObjectPos.Value;
                var diff = newPos - _previousBuildingPos;
                // Only the integer parts of the building's shift are applied; model X maps to view
                // x and model Y to view z.
                var offset = new Vector3(diff.XInt, 0, diff.YInt);
                _modelTransform.position += offset;

                // On the first drag of the building the figure gets a new local path; on later
                // drags the existing waypoints are shifted so it keeps its course.
                if (!_pathOnSelectedIsland)
                {
                    CalcNextLocalFinalPosition();
                }
                else if (_path != null)
                {
                    for (int i = 0; i < _path.Count; i++)
                    {
                        _path[i] += offset;
                    }
                }
                _previousBuildingPos = newPos;
            }
            else if (_rotationLeft > 0f)
            {
                // Turning uses the whole frame, so the figure never moves while it still has angle
                // left to turn.
                var delta = (_flighting ? FlightingAngularSpeed : AngularSpeed) * Time.deltaTime;
                _modelTransform.rotation = Quaternion.RotateTowards(_modelTransform.rotation, _rotationToNextPos, delta);
                _rotationLeft -= delta;
            }
            else if (!_needToRebuildPath && _distanceLeft > 0f)
            {
                // Example: at 60 frames per second a jump segment advances 3 / 60 = 0.05 units per
                // frame.
                var coef = _jumpingOverWall ? JumpingSpeed : _flighting ? FlightingSpeed : Speed;
                var speed = coef * Time.deltaTime;
                _modelTransform.position = Vector3.MoveTowards(_modelTransform.position, CurrentPathPoint, speed);
                // MoveTowards stops at the point while _distanceLeft may go below zero, which ends
                // this branch on the next frame.
                _distanceLeft -= speed;
            }
            else if (!_needToRebuildPath)
            {
                CalcNextPosition();
            }
            else if (_flighting)
            {
                // A flying figure leaves the scene by being hidden when its path runs out.
                _modelTransform.gameObject.SetActive(false);
                _disabled = true;
            }
            else
            {
                // Counts down the wait drawn in OnResetPath.
                _nextPosDelay -= Time.deltaTime;
                if (_nextPosDelay <= 0f)
                {
                    if (_placingOnSelectedBuilding && SelectedObjectPos.HasValue && HomeScene != null)
                    {
                        CalcNextLocalFinalPosition();
                    }
                    else
                    {
                        CalcNextFinalPosition();
                    }
                }
            }
        }
        #endregion

        #region Component impl

        

        /// <summary>
        /// Reacts to a selection change, with null meaning deselection. containsPos tells whether
        /// the figure stands in the building's model rectangle. A figure that was on the previous
        /// selection and is not on this one stops tracking it, flags a rebuild and is shifted by
        /// the difference between its current object's model position and the last tracked
        /// position.
        /// </summary>
        public void SelectBuilding(Building building)
        {
            bool containsPos = building != null && CityObjContainsPos(building, View.View2Model(_modelTransform.position).ToVector());
            if (_placingOnSelectedBuilding && !containsPos)
            {
                // once deselected
                _placingOnSelectedBuilding = false;
                _needToRebuildPath = true;
                if (CurrentCityObject != null)
                {
                    var diff = CurrentCityObject.Position - _previousBuildingPos;
                    var offset = new Vector3(diff.XInt, 0, diff.YInt);
                    _modelTransform.position += offset;
                }

                return;
            }

            //only selected or already selected

            if (building == null)
            {
                return;
            }

            // The building under the current waypoint, or null when the path is missing or used
            // up.
            var pathObj = (_path != null && _pathPointId < _path.Count) ? NavigationMap.GetBuilding(CurrentPathPoint, true) : null;
            // If the figure stands on the building, it starts tracking it; it gets a local path at
            // once if it is heading onto the building, otherwise it waits for a rebuild.
            if (containsPos)
            {
                _placingOnSelectedBuilding = true;
                _previousBuildingPos = building.Position;
                if (pathObj != null && building == pathObj)
                {
                    CalcNextLocalFinalPosition();
                }
                else
                {
                    _needToRebuildPath = true;
                }
            }
            else if (CurrentCityObject == building || NextCityObject == building || (pathObj != null && building == pathObj))
            {
                //If selected building collides with path - rebuild the path
                CalcNextFinalPosition();
            }
            else
            {
                // A later object on the path only flags a rebuild, which halts movement until the
                // wait runs out.
                for (int i = (_currentObjId + 1); i < _objsOnPath.Count; i++)
                {
                    if (_objsOnPath[i] == building)
                    {
                        _needToRebuildPath = true;
                        break;
                    }
                }
            }

        }

        /// <summary>
        /// The flag is set first so the path uses the entrance target and Update uses flying
        /// speeds; when the path runs out Update hides the figure.
        /// </summary>
        public void StartFlighting()
        {
            _flighting = true;
            CalcNextFinalPosition(true);
        }

        #endregion
    }
}
