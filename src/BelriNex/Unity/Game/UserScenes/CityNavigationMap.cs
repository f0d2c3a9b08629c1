/*
 * Keeps a grid of the city for unit movement: which cells can be walked on and which building or
 * obstacle covers each cell. Either Init overload must run first. It collects building and
 * obstacle rectangles, then RebuildMap fills the per-cell object cache and the walkability grid,
 * and groups buildings into connected clusters. Those structures then serve several kinds of
 * query: A* path requests through the PathFinder, random destinations within a cluster, and cell
 * or point hit-tests. GetPath stores the jump flag in shared state, and the pathfinder reads that
 * flag back through Walkable.
 */
using System;
using System.Collections.Generic;
using Common.Geometry;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using BelriNex.Unity.Game.BuildingGameObject;
using BelriNex.Unity.Game.Ui.Home;
using Unity.Utils;
using UnityEngine;
using Vector = Common.Geometry.Vector;
using Random = UnityEngine.Random;

namespace BelriNex.Unity.Game.UserScenes
{
    public class CityNavigationMap : Common.Geometry.IPathFinderContext
    {
        /// <summary>
        /// Walkability grid filled by NavigationMapBuilder, indexed y*Cols+x. The low 24 bits of a
        /// cell are read as a region id, and bits 24 to 30 carry the cell-kind marks tested in
        /// IsAvailable.
        /// </summary>
        private int[] _map;
        /// <summary>
        /// Per-cell object cache, indexed y*Cols+x. It holds CachedBuildingMark or
        /// CachedObstacleMark plus an index into _buildings or _obstacles in the low 24 bits. A
        /// cell holding 0 belongs to no object.
        /// </summary>
        private int[] _cachedObjs;
        private const int CachedBuildingMark = 1 << 24;
        private const int CachedObstacleMark = CachedBuildingMark << 1;
        /// <summary>
        /// Low 24 bits (0xFFFFFF), so object indices and region ids above 16,777,215 would be cut
        /// off.
        /// </summary>
        private const int CachedCityObjIdMask = CachedBuildingMark - 1;
        private int _buildingsNum = 0;

        public const float InitOnObstacleCoef = 0f;

        private readonly List<BuildingInfo> _buildings = new List<BuildingInfo>();
        private readonly List<ObstacleInfo> _obstacles = new List<ObstacleInfo>();

        private readonly List<List<int>> _clusteredObjs = new List<List<int>>();
        private readonly List<List<int>> _strictlyClusteredObjs = new List<List<int>>();

        private readonly IUserHomeScene _scene;
        private bool _pve;

        /// <summary>
        /// Scales with the building count reported by BuildMap. For example, 25 buildings give 2.5,
        /// while 10 or fewer give 1.
        /// </summary>
        public float FlightingSpeedCoef => _buildingsNum > 10 ? _buildingsNum / 10f : 1f;

        public CityNavigationMap(IUserHomeScene scene = null)
        {
            _scene = scene;
        }

        private static int WallMark
        {
            get { return 1 << 27; }
        }

        private static int AbyssMark
        {
            get { return 1 << 28; }
        }

        private static int UselessWallMark
        {
            // Same bit as CachedBuildingMark, but this one is tested on _map and the other on
            // _cachedObjs, so they do not clash.
            get { return CachedBuildingMark; }
        }

        private static int EmptyCellMark
        {
            get { return CachedObstacleMark; }
        }

        private static int CollidedLandMark
        {
            get { return 1 << 26; }
        }

        public int Cols { get; private set; }
        public int Rows { get; private set; }

        readonly PathFinder _pathFinder = new PathFinder();

        /// <summary>
        /// Read by Walkable while the pathfinder runs, and set by every GetPath call before it
        /// searches.
        /// </summary>
        bool _jumpsAllowed = true;

        private int SelectedBuildingId
        {
            get
            {
                // Returns -1 unless the scene is a HomeScene with a Building selected. BuildMap
                // receives this index.
                var home = _scene as HomeScene;
                return home != null && home.SelectedCityObject is Building
                    ? ((Building) home.SelectedCityObject).Index
                    : -1;
            }
        }

        public void Init(City city)
        {
            // A null city leaves all earlier state untouched.
            if (city == null)
            {
                return;
            }

            var size = city.Config.Building.CitySize;
            Cols = size.WidthInt;
            Rows = size.HeightInt;
            _map = new int[Cols*Rows];
            _buildings.Clear();
            foreach (var b in city.Buildings)
            {
                // Tesla turrets stay off the map unless the scene reports them visible at start.
                // With no scene, they are always left out.
                if (city.Config.Building[b.DescriptionId].SpecialType == SpecialBuilding.TurretTesla)
                {
                    if (_scene == null || !_scene.TeslaVisibleOnStart())
                    {
                        continue;
                    }
                }
                // The position of a building in _buildings becomes the id written into the cache
                // and the cluster lists.
                _buildings.Add(new BuildingInfo(b, b.Description.SpecialType, b.Rect()));
            }
            _obstacles.Clear();
            foreach (var o in city.Obstacles)
            {
                _obstacles.Add(new ObstacleInfo(o, o.Rect()));
            }
            RebuildMap();
        }

        public void Init(Defender defender, BelriNex.Model.Config.Config config, bool isPve)
        {
            var size = config.Building.CitySize;
            Cols = size.WidthInt;
            Rows = size.HeightInt;
            _map = new int[Cols*Rows];
            _buildings.Clear();
            // Only this overload sets _pve, so after Init(City) the flag keeps its previous value.
            _pve = isPve;

            var buildingsConfig = config.Building;
            foreach (var b in defender.Buildings)
            {
                var type = buildingsConfig[b.DescriptionId].SpecialType;
                // Tesla turrets are always left out for a defender layout.
                if (type == SpecialBuilding.TurretTesla)
                {
                    continue;
                }
                // Defender data is wrapped in NavigationUtils fake objects so that both Init paths
                // store ICityObject entries.
                _buildings.Add(new BuildingInfo(new NavigationUtils.FakeBuilding(b, buildingsConfig), type, b.Rect(buildingsConfig)));
            }
            _obstacles.Clear();
            var obsConfig = config.Obstacle;
            foreach (var o in defender.Obstacles)
            {
                _obstacles.Add(new ObstacleInfo(new NavigationUtils.FakeCityObj(o, obsConfig), o.Rect(obsConfig)));
            }
            RebuildMap();
        }

        private void RebuildMap()
        {
            // Builds the object cache from the lists filled just before. The cluster and lookup
            // methods then index into those same lists.
            CacheCityObjs();

            int[] strictlyConnectivityMap;
            // Fills _map and a stricter connectivity grid, and returns the building count used by
            // RandomRect and FlightingSpeedCoef.
            NavigationMapBuilder.BuildMap(_map, Rows, Cols, out strictlyConnectivityMap, _buildings, SelectedBuildingId,
                out _buildingsNum);

            //  Заполняем массивы индексов с указанием в какие скластеры они ентрят
            GetClusteredObjs(_map, _clusteredObjs, _buildings);
            // The strict clusters come from the second grid and are used when jumps are not
            // allowed.
            GetClusteredObjs(strictlyConnectivityMap, _strictlyClusteredObjs, _buildings);
        }

        public void Clear()
        {
            // Only the lists are emptied. _map, _cachedObjs and Cols/Rows keep their last contents
            // until the next Init.
            _buildings.Clear();
            _obstacles.Clear();
            _clusteredObjs.Clear();
            _strictlyClusteredObjs.Clear();
        }

        /// <summary>
        /// Groups indices of non-wall buildings by the region id stored in the given grid at each
        /// building's X1,Y1 corner cell. Cluster numbers follow the order of first appearance. For
        /// example, buildings 0, 1 and 2 with region ids 7, 9 and 7 give [[0,2],[1]].
        /// </summary>
        private void GetClusteredObjs(int[] map, List<List<int>> clusteredObjIds, List<BuildingInfo> buildings)
        {
            clusteredObjIds.Clear();
            int clustersCounter = 0;
            var idToCluster = new Dictionary<int, int>();

            for (int i = 0; i < buildings.Count; i++)
            {
                var building = buildings[i];
                // Walls are never put in a cluster, so a query starting on a wall finds no
                // cluster.
                if (building.Type == SpecialBuilding.Wall)
                {
                    continue;
                }

                var rect = buildings[i].Rect;
                int id = map[rect.Y1.IntValue*Cols + rect.X1.IntValue] & CachedCityObjIdMask;

                int cluster;
                if (!idToCluster.TryGetValue(id, out cluster))
                {
                    //  Новый кластер
                    idToCluster[id] = clustersCounter++;
                    clusteredObjIds.Add(new List<int> {i});
                }
                else
                {
                    clusteredObjIds[cluster].Add(i);
                }
            }
        }

        /// <summary>
        /// Marks every cell whose x runs from X1 rounded up to below X2.IntValue, and the same for
        /// y. Precedence makes the stored value mark | (id &amp; mask).
        /// </summary>
        private void CacheCityObj(FRect rect, int mark, int id)
        {
            for (int x = rect.X1.Ceil(); x < rect.X2.IntValue; x++)
            {
                for (int y = rect.Y1.Ceil(); y < rect.Y2.IntValue; y++)
                {
                    _cachedObjs[y*Cols + x] = mark | id & CachedCityObjIdMask;
                }
            }
        }

        private void CacheCityObjs()
        {
            _cachedObjs = new int[Cols*Rows];
            for (int i = 0; i < _buildings.Count; i++)
            {
                CacheCityObj(_buildings[i].Rect, CachedBuildingMark, i);
            }
            // Obstacles are written after buildings, so a cell both cover reports only the
            // obstacle.
            for (int i = 0; i < _obstacles.Count; i++)
            {
                CacheCityObj(_obstacles[i].Rect, CachedObstacleMark, i);
            }
        }

        /// <summary>
        /// Draws a number in [0, _buildingsNum) and counts down through buildings that are neither
        /// walls nor traps. For example, a draw of 2 with candidates A, B and C returns C. If no
        /// candidate is left, it returns an empty FRect. Random.Range(0, 0) returns 0, which gives
        /// the first candidate.
        /// </summary>
        private FRect RandomRect(float obstaclesCoef)
        {
            var buildingId = Random.Range(0, _buildingsNum);
            foreach (var bi in _buildings)
            {
                if (bi.Type == SpecialBuilding.Wall || bi.Type == SpecialBuilding.Trap)
                {
                    continue;
                }
                if (buildingId-- <= 0)
                {
                    // Reads the building's current Rect(), not the rectangle stored at Init.
                    return bi.Building.Rect();
                }
            }
            return new FRect();
        }

        public ICityObject GetBuilding(int x, int y, bool wallsAvailable)
        {
            int id = GetBuildingId(x, y, wallsAvailable);
            // An id of -1 means no building and gives null. An id past the list end is logged and
            // also gives null.
            if (id < _buildings.Count)
            {
                return id >= 0 ? _buildings[id].Building : null;
            }
            Debug.LogWarningFormat("Wrong building id at ({0}, {1}): {2}, buildings num {3}", x, y, id,
                _buildings.Count);
            return null;
        }

        /// <summary>
        /// Checks the cell itself, then the left, lower and lower-left neighbours. A neighbour is
        /// only consulted when IsAvailable accepts it in _map. Returns -1 when none of these cells
        /// holds a building.
        /// </summary>
        public int GetBuildingId(int x, int y, bool wallsAvailable)
        {
            int id = CityObjectIdAt(x, y, true);
            if (id >= 0)
            {
                return id;
            }

            if (IsAvailable(x - 1, y, wallsAvailable))
            {
                id = CityObjectIdAt(x - 1, y, true);
                if (id >= 0)
                {
                    return id;
                }
            }
            if (IsAvailable(x, y - 1, wallsAvailable))
            {
                id = CityObjectIdAt(x, y - 1, true);
                if (id >= 0)
                {
                    return id;
                }
            }
            return IsAvailable(x - 1, y - 1, wallsAvailable) ? CityObjectIdAt(x - 1, y - 1, true) : -1;
        }

        public ICityObject GetBuilding(Vector3 v, bool wallsAvailable)
        {
            var point = View.View2Model(v);
            return GetBuilding(point.XInt, point.YInt, wallsAvailable);
        }

        /// <summary>
        /// Moves an unwalkable cell to the first walkable neighbour, trying below, then below-left,
        /// then left. If none is walkable, x and y stay as they are.
        /// </summary>
        public void CheckCityObjectCell(ref int x, ref int y, bool wallsAvailable)
        {
            if (!IsAvailable(x, y, wallsAvailable))
            {
                if (IsAvailable(x, y - 1, wallsAvailable))
                {
                    //  downer
                    y--;
                }
                else if (IsAvailable(x - 1, y - 1, wallsAvailable))
                {
                    //  downer left
                    x--;
                    y--;
                }
                else if (IsAvailable(x - 1, y, wallsAvailable))
                {
                    //  left
                    x--;
                }
            }
        }

        /// <summary>
        /// With expand, the cell is shifted first. A building found there or next to it wins, and
        /// otherwise the obstacle at exactly that cell is returned, or null.
        /// </summary>
        public ICityObject GetCityObj(int x, int y, bool expand, bool wallsAvailable)
        {
            if (expand)
            {
                CheckCityObjectCell(ref x, ref y, wallsAvailable);
            }
            var bld = GetBuilding(x, y, wallsAvailable);
            if (bld != null)
            {
                return bld;
            }
            return CityObjectAt(x, y, false);
        }

        public ICityObject GetCityObj(Vector3 v, bool expand, bool wallsAvailable)
        {
            var point = View.View2Model(v);
            return GetCityObj(point.XInt, point.YInt, expand, wallsAvailable);
        }

        /// <summary>
        /// Matches by reference against the stored objects and returns the rectangle captured at
        /// Init. Returns an empty FRect when the object is not known.
        /// </summary>
        public FRect CityObjectRect(ICityObject obj)
        {
            for (int i = 0; i < _buildings.Count; i++)
            {
                if (obj == _buildings[i].Building)
                {
                    return _buildings[i].Rect;
                }
            }
            for (int i = 0; i < _obstacles.Count; i++)
            {
                if (obj == _obstacles[i].Obstacle)
                {
                    return _obstacles[i].Rect;
                }
            }
            return new FRect();
        }

        public Vector3 GetRandomAvailablePosition(float initOnObstaclesCoef)
        {
            // Returns zero before any Init has allocated the grid.
            if (_map == null)
            {
                return Vector3.zero;
            }
            var rect = RandomRect(initOnObstaclesCoef);
            return GetRandomPositionOnRect(rect);
        }

        public Vector3 GetRandomPositionOnRect(FRect rect)
        {
            // Unity's integer Random.Range excludes the maximum, so X1=3 and X2=6 give 3, 4 or 5.
            int randomX = Random.Range(rect.X1.ToInt(), rect.X2.ToInt());
            int randomY = Random.Range(rect.Y1.ToInt(), rect.Y2.ToInt());
            // The random cell can fall inside a collider, so the position is pushed to its nearest
            // outside point.
            return GetPosOutOfColliders(new Vector3(randomX, 0, randomY));
        }

        public bool TryGetRandomConnectedPosition(FVector modelPos, bool jumpsAllowed, ref bool moveInsideBuilding,
            out Vector3 result)
        {
            // Walls are not expanded here, and an unknown or out-of-range building makes the call
            // fail.
            int id = GetBuildingId(modelPos.XInt, modelPos.YInt, false);
            if (id < 0 || id >= _buildings.Count)
            {
                result = Vector3.zero;
                return false;
            }

            // Strict clusters keep the target reachable without jumping over walls.
            var clusteredObjs = !jumpsAllowed ? _strictlyClusteredObjs : _clusteredObjs;

            //  Ищем кластер, куда ентрит текущее здание
            int clusterId = -1;
            for (int i = 0; i < clusteredObjs.Count; i++)
            {
                for (int j = 0; j < clusteredObjs[i].Count; j++)
                {
                    // The break only leaves the inner loop. Each building index sits in at most
                    // one cluster, so the result is the same either way.
                    if (id == clusteredObjs[i][j])
                    {
                        clusterId = i;
                        break;
                    }
                }
            }

            if (clusterId >= 0) // Кластер найден
            {
                //  Выбираем здание из этого кластера случ образом
                int randomIndex = Random.Range(0, clusteredObjs[clusterId].Count);
                // The chosen building can be the current one.
                int randomSceneBuildingId = clusteredObjs[clusterId][randomIndex];

                if (randomSceneBuildingId < 0 || randomSceneBuildingId >= _buildings.Count)
                {
                    Debug.LogWarningFormat("Wrong clustered building id {0}, num of buildings {1}",
                        randomSceneBuildingId, _buildings.Count);
                    result = Vector3.zero;
                    return false;
                }

                //  Берем случ точку на здании
                var building = _buildings[randomSceneBuildingId].Building as IBuilding;
                if (building != null)
                {
                    if (moveInsideBuilding)
                    {
                        var entrances = GetEntrances(building);
                        if (entrances != null && entrances.Count > 0)
                        {
                            result = entrances[Random.Range(0, entrances.Count)];
                            var diff = result - View.Model2View(modelPos);
                            // An entrance less than one unit from the current position is rejected
                            // and the method falls through to a random rectangle point.
                            if (diff.sqrMagnitude >= 1f*1)
                            {
                                return true;
                            }
                        }
                    }
                    else
                    {
                        var specPoints = GetSpecialPoints(building);
                        if (specPoints != null && specPoints.Count > 0)
                        {
                            result = specPoints[Random.Range(0, specPoints.Count)];
                            if ((result - View.Model2View(modelPos)).sqrMagnitude >= 1f*1)
                            {
                                return true;
                            }
                        }
                    }
                }
                result = GetRandomPositionOnRect(_buildings[randomSceneBuildingId].Rect);
                // Tells the caller that the result is not an entrance, even when it asked for one.
                moveInsideBuilding = false;
                return true;
            }

            //  Кластер не найден
            result = Vector3.zero;
            return false;
        }

        public List<Vector> GetPath(Vector start, Vector end, bool jumpsAllowed)
        {
            // Capacity is the Manhattan distance plus one. For example, (0,0) to (3,4) reserves 8.
            var result = new List<Vector>(Math.Abs(start.X - end.X) + Math.Abs(start.Y - end.Y) + 1);
            // Must be set before Find, because Walkable reads it for every cell the search visits.
            _jumpsAllowed = jumpsAllowed;
            return _pathFinder.Find(this, result, start, end) ? result : null;
        }

        public FVector HqEnterencePos()
        {
            foreach (var building in _buildings)
            {
                if (building.Type == SpecialBuilding.Hq)
                {
                    // The entrance is offset from the first HQ position, by (0,-1) normally or
                    // (-1.5,0) in PvE. FVector.Zero is returned when there is no HQ.
                    return building.Building.Position + (!_pve ? new FVector(0, -1) : new FVector(-1.5f, 0));
                }
            }
            return FVector.Zero;
        }

        /// <summary>
        /// Size of the first non-strict cluster holding an HQ, counting non-wall buildings only.
        /// Returns 0 when no cluster holds one.
        /// </summary>
        public int HqClusterSize()
        {
            for (int i = 0; i < _clusteredObjs.Count; i++)
            {
                for (int j = 0; j < _clusteredObjs[i].Count; j++)
                {
                    int id = _clusteredObjs[i][j];
                    if (id > _buildings.Count)
                    {
                        Debug.LogWarningFormat("wrong building id in cluster: {0}, buildings num {1}", id,
                            _buildings.Count);
                        continue;
                    }
                    if (_buildings[id].Type == SpecialBuilding.Hq)
                    {
                        return _clusteredObjs[i].Count;
                    }
                }
            }

            return 0;
        }

        public bool IsInColliders(FVector v)
        {
            // Uses neighbour expansion with walls allowed, then tests the point against that
            // object's collider.
            var bld = GetCityObj(v.XInt, v.YInt, true, true);
            if (bld == null)
            {
                return false;
            }
            return NavigationUtils.GetCityObjectCollider(bld).Contains(v);
        }

        /// <summary>
        /// Decides by precedence. Out-of-range, zero or negative values are blocked. A value with
        /// no bits from 24 to 30 is open. Useless-wall and empty-cell marks block. Collided land
        /// depends only on its flag, even if a wall bit is also set. Walls and abyss are open only
        /// when wallsAllowable is true.
        /// </summary>
        public bool IsAvailable(int x, int y, bool wallsAllowable, bool collidedLandAllowable = false)
        {
            var value = CellValue(x, y);
            if (value <= 0)
            {
                return false;
            }
            // 0x7F000000 covers bits 24 to 30, which are all the mark bits.
            if ((value & 0x7F000000) == 0)
            {
                return true;
            }
            if ((value & (UselessWallMark | EmptyCellMark)) > 0)
            {
                return false;
            }
            if ((value & CollidedLandMark) > 0)
            {
                return collidedLandAllowable;
            }
            if ((value & WallMark) > 0)
            {
                return wallsAllowable;
            }
            if ((value & AbyssMark) > 0)
            {
                return wallsAllowable;
            }
            return true;
        }

        public bool IsWallCell(int x, int y, bool orAbyss = false)
        {
            var value = CellValue(x, y);
            // Useless walls count as walls here even though IsAvailable never lets them be walked
            // on.
            return value > 0 && ((value & WallMark) > 0 || (value & UselessWallMark) > 0 ||
                                 (orAbyss && (value & AbyssMark) > 0));
        }

        public bool IsAbyss(int x, int y)
        {
            var value = CellValue(x, y);
            // Out-of-range cells read as 0 and so are never abyss.
            return (value & AbyssMark) > 0;
        }

        bool IPathFinderContext.Walkable(Vector v)
        {
            // Through this, walls and abyss become passable only for paths requested with jumps
            // allowed.
            return IsAvailable(v.X, v.Y, _jumpsAllowed);
        }

        private int CellValue(int x, int y)
        {
            // Off-grid cells and an uninitialised map all read as 0, which IsAvailable treats as
            // blocked.
            if (_map == null || x < 0 || x >= Cols || y < 0 || y >= Rows)
            {
                return 0;
            }
            return _map[y*Cols + x];
        }

        private int CityObjectIdAt(int x, int y, bool lookingForBuilding)
        {
            if (x < 0 || x >= Cols || y < 0 || y >= Rows)
            {
                return -1;
            }
            var value = _cachedObjs[y*Cols + x];
            // Returns the stored index only when the cell carries the requested mark, and -1
            // otherwise, including for empty cells.
            if ((value & (lookingForBuilding ? CachedBuildingMark : CachedObstacleMark)) > 0)
            {
                return value & CachedCityObjIdMask;
            }
            return -1;
        }

        private ICityObject CityObjectAt(int x, int y, bool lookingForBuilding)
        {
            var id = CityObjectIdAt(x, y, lookingForBuilding);
            if (id < 0)
            {
                return null;
            }
            // The cached index is checked against the current list size before it is used.
            if (id >= (lookingForBuilding ? _buildings.Count : _obstacles.Count))
            {
                Debug.LogWarningFormat("Wrong cached obj id: {0}, objs num {1}", id,
                    lookingForBuilding ? _buildings.Count : _obstacles.Count);
                return null;
            }
            return lookingForBuilding ? _buildings[id].Building : _obstacles[id].Obstacle;
        }

        public Vector3 GetPosOutOfColliders(Vector3 pos)
        {
            // Uses the object at or next to the cell, with walls allowed. Positions outside every
            // object come back unchanged.
            var bld = GetCityObj(pos, true, true);
            if (bld == null)
            {
                return pos;
            }
            var innerRect = NavigationUtils.GetCityObjectCollider(bld);
            var mpos = View.View2Model(pos);
            // The nearest point outside the collider is found in model space and then converted
            // back to view space.
            var result = NavigationUtils.GetNearestOutOfBounds(innerRect, mpos);
            return View.Model2View(result);
        }

        private List<UnityEngine.Vector3> GetEntrances(IBuilding b)
        {
            // Without a scene there are no GameObjects to read, so callers fall back to a
            // rectangle point.
            if (b == null || _scene == null)
            {
                return null;
            }

            var bObjContainer = _scene.GetBuildingContainer(b);
            if (bObjContainer != null)
            {
                var objComponent = bObjContainer.Get<global::Unity.Utils.ObjectComponent>();
                if (objComponent != null && objComponent.Model != null)
                {
                    // Entrance transforms come from a BuildingControlPoints component under the
                    // building's root. The list holds their world positions.
                    var ctrlPoints = objComponent.Root.GetComponentInChildren<BuildingControlPoints>();
                    if (ctrlPoints != null && ctrlPoints.Entrances.Length > 0)
                    {
                        //  Здание в сцене существует и имеет входную точку(и), добавляем в кластер
                        var entrances = new List<UnityEngine.Vector3>(ctrlPoints.Entrances.Length);
                        for (int i = 0; i < ctrlPoints.Entrances.Length; i++)
                        {
                            entrances.Add(ctrlPoints.Entrances[i].position);
                        }
                        return entrances;
                    }
                }
            }

            // Null means no scene object, no control points or no entrances.
            return null;
        }

        private List<UnityEngine.Vector3> GetSpecialPoints(IBuilding b)
        {
            if (b == null || _scene == null)
            {
                return null;
            }

            var bObjContainer = _scene.GetBuildingContainer(b);
            if (bObjContainer != null)
            {
                var objComponent = bObjContainer.Get<global::Unity.Utils.ObjectComponent>();
                if (objComponent != null && objComponent.Model != null)
                {
                    var ctrlPoints = objComponent.Root.GetComponentInChildren<BuildingControlPoints>();
                    List<UnityEngine.Vector3> result = null;
                    if (ctrlPoints != null)
                    {
                        // One extra slot is reserved for the upgrade icon point.
                        result = new List<UnityEngine.Vector3>(ctrlPoints.SpecialPoints.Length + 1);
                        for (int i = 0; i < ctrlPoints.SpecialPoints.Length; i++)
                        {
                            result.Add(ctrlPoints.SpecialPoints[i].position);
                        }
                    }

                    //  Upgrade icon
                    var icon = ctrlPoints != null && ctrlPoints.UpgradeIcon != null
                        ? ctrlPoints.UpgradeIcon
                        : objComponent.Root.GetComponentInChildren<BuildingUpgradeIcon2>();
                    // An icon with no child transforms adds no point.
                    if (icon != null && icon.transform.childCount > 0)
                    {
                        if (result == null)
                        {
                            result = new List<UnityEngine.Vector3>(1);
                        }
                        // The icon point is moved 0.3 units toward negative z.
                        result.Add(icon.transform.position + UnityEngine.Vector3.forward*-0.3f);
                    }
                    // Can be an empty list when control points exist without special points or an
                    // icon, and callers check Count as well as null.
                    return result;
                }
            }
            return null;
        }

        private static void DrawPoint(UnityEngine.Vector3 p, Color c)
        {
            // Builds a one-unit cross at height 1, centred on p's x and z, from two diagonal lines
            // drawn with Debug.DrawLine.
            var up = new UnityEngine.Vector3(p.x - .5f, 1, p.z - .5f);
            var down = new UnityEngine.Vector3(p.x + .5f, 1, p.z + .5f);
            var topRight = new UnityEngine.Vector3(p.x - .5f, 1, p.z + .5f);
            var topLeft = new UnityEngine.Vector3(p.x + .5f, 1, p.z - .5f);

            Debug.DrawLine(up, down, c);
            Debug.DrawLine(topRight, topLeft, c);
        }

        public void DrawSpecialPoints()
        {
        }

        /// <summary>
        /// Stores a building together with its special type and the rectangle captured at Init. Its
        /// index in _buildings is the id used by the caches and clusters.
        /// </summary>
        internal struct BuildingInfo
        {
            public readonly ICityObject Building;
            public readonly SpecialBuilding Type;
            public readonly FRect Rect;

            public BuildingInfo(ICityObject building, SpecialBuilding type, FRect rect)
            {
                Building = building;
                Type = type;
                Rect = rect;
            }
        }

        /// <summary>
        /// Stores an obstacle together with the rectangle captured at Init. Its index in _obstacles
        /// is the id stored under CachedObstacleMark.
        /// </summary>
        private struct ObstacleInfo
        {
            public readonly ICityObject Obstacle;
            public readonly FRect Rect;

            public ObstacleInfo(ICityObject obstacle, FRect rect)
            {
                Obstacle = obstacle;
                Rect = rect;
            }
        }
        
    }
}
