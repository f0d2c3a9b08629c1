/*
 * Builds a grid of the city from its buildings and walls, splits the walkable cells into connected
 * regions, and answers walkability, object lookup, random placement and path queries against that
 * grid. Either Init overload fills the building and obstacle sets and then calls BuildMap.
 * BuildMap clears the grid, paints the buildings, blocks cells fully covered by a collider,
 * demotes stray wall cells and labels regions by flood fill. BuildMap can be called again to
 * rebuild from the same sets. Every query reads the shared grid, indexed [y, x], and the region
 * lists. IsAvailable and the random-position methods return defaults while no grid exists.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;

using Common.Geometry;

using BelriNex.Model.Config;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Ui.Home;

using UnityEngine;

#endregion

namespace BelriNex.Unity.Game.Ui
{
    /// <summary>
    /// Cell values on _map follow one scheme. Negative constants mark unlabeled land or wall before
    /// clustering, and 0 is blocked. A positive value below WallMark is a land region id, while
    /// region id plus WallMark marks a wall cell flooded from that region. UselessWallMark marks a
    /// wall cell that is never available.
    /// </summary>
    public class CityNavigationMap : IPathFinderContext
    {
        #region 常量设置给出的地图生成常量值

        /// <summary>
        ///     地表障碍物初始化后的系数
        /// </summary>
        public const float InitOnObstacleCoef = 0.0f;

        /// <summary>
        ///     陆地,只有建筑没有墙
        /// </summary>
        private const int Land = -1;

        /// <summary>
        ///     当单位没有陆地只有墙时使用
        /// </summary>
        private const int Wall = -2;

        /// <summary>
        ///     扩展的土地坐标
        /// </summary>
        private const int ExpandedLand = -5;

        /// <summary>
        ///     扩展的墙面
        /// </summary>
        private const int ExpandedWall = -6;

        /// <summary>
        ///     用于标识土地和墙面的重叠区域,建筑无法修建
        /// </summary>
        private const int LandAndWall = -3;

        /// <summary>
        ///     无用的墙
        /// </summary>
        private const int UselessWall = -4;

        /// <summary>
        ///     不可行走的土地
        /// </summary>
        private const int CollidedLand = 0;

        /// <summary>
        ///     墙的聚类编号加上此值后与土地的聚类编号区分
        /// </summary>
        private const int WallMark = 1000;

        /// <summary>
        ///     标记无用的墙
        /// </summary>
        private const int UselessWallMark = 100000;

        #endregion

        #region 方法

        #region 公开方法

        #region 属性

        /// <summary>
        ///     获取地图的列数
        /// </summary>
        public int Cols
        {
            // Columns are the second array dimension, matching the [y, x] indexing used
            // throughout.
            get { return _map.GetLength(1); }
        }

        /// <summary>
        ///     获取地图的行数
        /// </summary>
        public int Rows
        {
            // Rows are the first array dimension, which both Init overloads size from the city
            // width.
            get { return _map.GetLength(0); }
        }

        #endregion

        /// <summary>
        ///     初始化城市
        /// </summary>
        public void Init(City city)
        {
            // A null city returns early, leaving the previous grid, buildings and obstacles in
            // place, so queries keep answering for the last city.
            if (city == null)
            {
                return;
            }

            FSize size = city.Config.Building.CitySize;
            _map = new int[size.WidthInt, size.HeightInt];
            _buildings = new Dictionary<ICityObject, SpecialBuilding>();
            foreach (Building building in city.Buildings)
            {
                // Dictionary.Add throws if the same building appears twice. The value records the
                // special type that BuildMap uses to skip traps and to tell walls from land.
                _buildings.Add(building, building.Description.SpecialType);
            }

            // Obstacles are kept only for object lookup and are never painted onto the grid.
            _obstacles = city.Obstacles.Select(o => (ICityObject)o).ToArray();

            // Painting and clustering run immediately, so queries are usable as soon as Init
            // returns.
            BuildMap();
        }

        /// <summary>
        ///     初始化防守者地图
        /// </summary>
        public void Init(Defender defender, Config config)
        {
            // Defender data carries only descriptors, so each building and obstacle is wrapped in
            // a Fake type. The wrapper takes its size, colliders and special type from config,
            // which lets the same painting and collider code run on it.
            FSize size = config.Building.CitySize;
            _map = new int[size.WidthInt, size.HeightInt];
            _buildings = new Dictionary<ICityObject, SpecialBuilding>();
            BuildingConfig buildingConfig = config.Building;
            foreach (DefenderBuilding building in defender.Buildings)
            {
                _buildings.Add(
                    new FakeBuilding(building, buildingConfig), buildingConfig[building.DescriptionId].SpecialType);
            }

            _obstacles = new ICityObject[defender.Obstacles.Length];
            ObstacleConfig obstacleConfig = config.Obstacle;
            for (int i = 0; i < _obstacles.Length; i++)
            {
                _obstacles[i] = new FakeCityObj(defender.Obstacles[i], obstacleConfig);
            }

            BuildMap();
        }

        /// <summary>
        /// Both debug hooks have empty bodies and are compiled only with UNITY_ASSERTIONS, so calls
        /// to them disappear otherwise.
        /// </summary>
        [System.Diagnostics.Conditional("UNITY_ASSERTIONS")]
        private static void DebugMap(int[,] map, string msg = null)
        {
        }

        [System.Diagnostics.Conditional("UNITY_ASSERTIONS")]
        private void DebugMapInfo()
        {
        }

        /// <summary>
        /// Labels one cell with a region id and queues it for the flood fill. Land kinds take the
        /// id itself, and wall kinds take id plus WallMark so the wall keeps the region it was
        /// reached from. A useless wall is set to UselessWallMark. Example: with clusterValue 3, a
        /// Wall cell becomes 1003. Any other value is logged and treated as land.
        /// </summary>
        private static void SetClusteredCell(int[,] map, int x, int y, int clusterValue, Queue<Pair<int, int>> queue)
        {
            queue.Enqueue(new Pair<int, int>(x, y));
            switch (map[y, x])
            {
                case ExpandedWall:
                case ExpandedLand:
                case Land:
                    map[y, x] = clusterValue;
                    break;
                case LandAndWall:
                case Wall:
                    map[y, x] = clusterValue + WallMark;
                    break;
                case UselessWall:
                    map[y, x] = UselessWallMark;
                    break;
                default:
                    Debug.LogWarningFormat(
                        "Wrong map cell value before clustering: {0}, x {1}, y {2}, cluster {3}", map[y, x], x, y,
                        clusterValue);
                    map[y, x] = clusterValue;
                    break;
            }
        }

        /// <summary>
        /// Counts every wall kind as a wall, including cells already demoted to UselessWall, for
        /// the neighbourhood test in MarkUselessWalls.
        /// </summary>
        private static bool IsWall(int[,] map, int x, int y)
        {
            return map[y, x] == Wall || map[y, x] == UselessWall || map[y, x] == LandAndWall ||
                   map[y, x] == ExpandedWall;
        }

        private static bool IsLand(int[,] map, int x, int y)
        {
            return map[y, x] == Land || map[y, x] == ExpandedLand;
        }

        /// <summary>
        /// A cell is useful only while it still holds an unlabeled land or wall kind. UselessWall
        /// and any labeled or blocked cell are excluded, so the flood fill never spreads through
        /// useless walls and never revisits a cell.
        /// </summary>
        private static bool IsUsefull(int[,] map, int x, int y)
        {
            return map[y, x] == Land || map[y, x] == Wall || map[y, x] == LandAndWall || map[y, x] == ExpandedLand ||
                   map[y, x] == ExpandedWall;
        }

        /// <summary>
        /// Breadth-first flood fill over the four side neighbours that are still useful. Each cell
        /// is relabeled before it is queued, so it fails IsUsefull afterwards and is queued at most
        /// once.
        /// </summary>
        private static void MakeCluster(int[,] map, int x, int y, int clusterValue)
        {
            var queue = new Queue<Pair<int, int>>();
            SetClusteredCell(map, x, y, clusterValue, queue);

            int rows = map.GetLength(0);
            int cols = map.GetLength(1);

            int counter = 0;
            while (queue.Count > 0)
            {
                Pair<int, int> point = queue.Dequeue();

                x = point.first;
                y = point.second;

                if (x > 0 && IsUsefull(map, x - 1, y))
                {
                    SetClusteredCell(map, x - 1, y, clusterValue, queue);
                }

                if (x < cols - 1 && IsUsefull(map, x + 1, y))
                {
                    SetClusteredCell(map, x + 1, y, clusterValue, queue);
                }

                if (y > 0 && IsUsefull(map, x, y - 1))
                {
                    SetClusteredCell(map, x, y - 1, clusterValue, queue);
                }

                if (y < rows - 1 && IsUsefull(map, x, y + 1))
                {
                    SetClusteredCell(map, x, y + 1, clusterValue, queue);
                }

                // The guard stops the fill after about 10001 dequeues. Cells it did not reach stay
                // negative and get a fresh id when the scan in Clusterize reaches them, so one
                // large area can split into several regions.
                if (counter++ > 10000)
                {
                    Debug.LogErrorFormat("infinite loop, queue count {0}, node ({1}, {2})", queue.Count, y, x);
                    DebugMap(map);
                    break;
                }
            }
        }

        /// <summary>
        /// Sets to CollidedLand every painted cell that lies wholly inside the collider of the
        /// building covering it. A cell counts as covered when the collider contains both its
        /// corners (x, y) and (x + 1, y + 1). At this stage painted cells are still negative, so
        /// IsAvailable is false for every neighbour and GetBuilding only finds a building
        /// containing the cell itself.
        /// </summary>
        private void EraseColliderCells(int[,] map)
        {
            int rows = map.GetLength(0);
            int cols = map.GetLength(1);
            for (int y = 0; y < rows; y++)
            {
                for (int x = 0; x < cols; x++)
                {
                    if (map[y, x] == CollidedLand)
                    {
                        continue;
                    }

                    ICityObject building = GetBuilding(x, y, false);
                    if (building == null)
                    {
                        continue;
                    }

                    FRect collider = GetCityObjectCollider(building);
                    if (collider.Contains(new FVector(x, y)) && collider.Contains(new FVector(x + 1, y + 1)))
                    {
                        map[y, x] = CollidedLand;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps a wall cell only where it forms a one-cell-wide barrier between land. That needs
        /// walls on both sides along one axis, land two cells away on both sides across it, and
        /// land directly beside it on at least one side. Cells within two of the grid border are
        /// never tested and keep their kind.
        /// </summary>
        private static void MarkUselessWalls(int[,] map)
        {
            int rows = map.GetLength(0);
            int cols = map.GetLength(1);
            for (int y = 2; y < rows - 2; y++)
            {
                for (int x = 2; x < cols - 2; x++)
                {
                    if (map[y, x] != Wall && map[y, x] != LandAndWall && map[y, x] != ExpandedWall)
                    {
                        continue;
                    }

                    // Example: walls at (5, 4), (5, 5) and (5, 6) with land at columns 3, 4, 6 and
                    // 7 of row 5. Cell (5, 5) passes the first test and stays a wall.
                    if (IsWall(map, x, y - 1) && IsWall(map, x, y + 1) && IsLand(map, x - 2, y) &&
                        IsLand(map, x + 2, y) && (IsLand(map, x + 1, y) || IsLand(map, x - 1, y)) ||
                        IsWall(map, x - 1, y) && IsWall(map, x + 1, y) && IsLand(map, x, y - 2) &&
                        IsLand(map, x, y + 2) && (IsLand(map, x, y - 1) || IsLand(map, x, y + 1)))
                    {
                        continue;
                    }

                    // A failing LandAndWall cell turns into Wall, so it still joins a region and
                    // is walkable when walls are allowed. Any other failing wall becomes
                    // UselessWall, which IsAvailable always rejects after clustering.
                    map[y, x] = map[y, x] == LandAndWall ? Wall : UselessWall;
                }
            }
        }

        /// <summary>
        /// Works in two passes. The first gives each still-negative cell found in row-major order a
        /// new id and floods from it. The second groups every positive cell by its value, so land
        /// cells sit under their region id and wall cells under id plus WallMark.
        /// </summary>
        private static Dictionary<int, List<Pair<int, int>>> Clusterize(int[,] map)
        {
            int rows = map.GetLength(0);
            int cols = map.GetLength(1);

            int clusterValue = 1;

            for (int y = 0; y < rows; y++)
            {
                for (int x = 0; x < cols; x++)
                {
                    // A seed on a UselessWall cell is set to UselessWallMark, yet its useful
                    // neighbours still take the new id.
                    if (map[y, x] < 0)
                    {
                        MakeCluster(map, x, y, clusterValue++);
                    }
                }
            }

            var clusters = new Dictionary<int, List<Pair<int, int>>>();

            for (int y = 0; y < rows; y++)
            {
                for (int x = 0; x < cols; x++)
                {
                    int cell = map[y, x];
                    // Blocked cells (0) are left out of every list.
                    if (cell <= 0)
                    {
                        continue;
                    }

                    if (!clusters.ContainsKey(cell))
                    {
                        clusters.Add(cell, new List<Pair<int, int>>());
                    }

                    clusters[cell].Add(new Pair<int, int>(x, y));
                }
            }

            return clusters;
        }

        /// <summary>
        /// Paints one object's rectangle, widened by expandValue, onto the grid. Cells inside the
        /// real rectangle get Land or Wall. Cells in the widened border only change if they are
        /// still empty, or become LandAndWall where a land border meets a wall border. The loops
        /// are inclusive of the far edge, which is clamped to the last column and row.
        /// </summary>
        private void MapCityObj(ICityObject cityObj, bool isWall, int expandValue, ref int counter)
        {
            FRect realRect = cityObj.Rect();
            FRect expandedRect = realRect.Expand(expandValue);

            // Clamping keeps objects that overhang the grid from indexing outside it.
            int fromX = Math.Max(0, expandedRect.X1.ToInt());
            int toX = Math.Min(Cols - 1, expandedRect.X2.ToInt());
            int fromY = Math.Max(0, expandedRect.Y1.ToInt());
            int toY = Math.Min(Rows - 1, expandedRect.Y2.ToInt());

            for (int y = fromY; y <= toY; y++)
            {
                for (int x = fromX; x <= toX; x++)
                {
                    var pos = new FVector(x, y);
                    if (isWall)
                    {
                        if (realRect.Contains(pos))
                        {
                            _map[y, x] = Wall;
                        }
                        else if (_map[y, x] == CollidedLand)
                        {
                            _map[y, x] = ExpandedWall;
                        }
                        else if (_map[y, x] == ExpandedLand)
                        {
                            _map[y, x] = LandAndWall;
                        }
                    }
                    else
                    {
                        if (realRect.Contains(new FVector(x, y)))
                        {
                            _map[y, x] = Land;
                        }
                        else if (_map[y, x] == CollidedLand)
                        {
                            _map[y, x] = ExpandedLand;
                        }
                        else if (_map[y, x] == ExpandedWall)
                        {
                            _map[y, x] = LandAndWall;
                        }

                        // The counter grows only for non-wall objects and counts every cell
                        // scanned in the widened box, not only the cells that changed.
                        counter++;
                    }
                }
            }
        }

        /// <summary>
        /// Picks a random non-wall, non-trap building by counting bldNum down while walking
        /// _buildings in enumeration order, and returns its rectangle. bldNum is drawn from [0,
        /// _buildingsNum), the count BuildMap made, which leaves out the selected building while
        /// this walk does not. If no building matches, an empty FRect is returned.
        /// </summary>
        private FRect RandomRect(float obstaclesCoef)
        {
            int bldNum = UnityEngine.Random.Range(0, _buildingsNum);
            foreach (KeyValuePair<ICityObject, SpecialBuilding> pair in _buildings)
            {
                if (pair.Value == SpecialBuilding.Wall || pair.Value == SpecialBuilding.Trap)
                {
                    continue;
                }

                if (bldNum-- <= 0)
                {
                    return pair.Key.Rect();
                }
            }

            return new FRect();
        }

        /// <summary>
        /// Returns the first building, in enumeration order, whose rectangle contains the point, or
        /// null when none does.
        /// </summary>
        private ICityObject BuildingAt(int x, int y)
        {
            return _buildings.Keys.FirstOrDefault(building => building.Rect().Contains(new FVector(x, y)));
        }

        /// <summary>
        /// Returns the first obstacle, in array order, whose rectangle contains the point, or null
        /// when none does.
        /// </summary>
        private ICityObject ObstacleAt(int x, int y)
        {
            return _obstacles.FirstOrDefault(obstacle => obstacle.Rect().Contains(new FVector(x, y)));
        }

        /// <summary>
        /// Finds the building containing the cell. Otherwise it tries the neighbours at (x - 1, y),
        /// (x, y - 1) and (x - 1, y - 1) in that order, but only those that are available. A cell
        /// just past a building's lower-coordinate edges can therefore still resolve to that
        /// building.
        /// </summary>
        private ICityObject GetBuilding(int x, int y, bool wallsAvailable)
        {
            ICityObject building = BuildingAt(x, y);
            if (building != null)
            {
                return building;
            }

            if (IsAvailable(x - 1, y, wallsAvailable))
            {
                building = BuildingAt(x - 1, y);
                if (building != null)
                {
                    return building;
                }
            }

            if (IsAvailable(x, y - 1, wallsAvailable))
            {
                building = BuildingAt(x, y - 1);
                if (building != null)
                {
                    return building;
                }
            }

            return IsAvailable(x - 1, y - 1, wallsAvailable) ? BuildingAt(x - 1, y - 1) : null;
        }

        /// <summary>
        /// Converts the view position to model space and uses its integer cell from XInt and YInt.
        /// </summary>
        public ICityObject GetBuilding(Vector3 v, bool wallsAvailable)
        {
            FVector pos = View.View2Model(v);
            return GetBuilding(pos.XInt, pos.YInt, wallsAvailable);
        }

        /// <summary>
        /// When the given cell is not available, moves x and y to the first available neighbour. It
        /// tries row y - 1 at x, x - 1 and x + 1, then the same three columns on row y + 1, then (x
        /// - 1, y) and (x + 1, y). If none is available, the coordinates stay unchanged.
        /// </summary>
        public void CheckCityObjectCell(ref int x, ref int y, bool wallsAvailable)
        {
            if (IsAvailable(x, y, wallsAvailable))
            {
                return;
            }

            if (IsAvailable(x, y - 1, wallsAvailable))
            {
                y = y - 1;
            }
            else if (IsAvailable(x - 1, y - 1, wallsAvailable))
            {
                y = y - 1;
                x = x - 1;
            }
            else if (IsAvailable(x + 1, y - 1, wallsAvailable))
            {
                y = y - 1;
                x = x + 1;
            }
            else if (IsAvailable(x, y + 1, wallsAvailable))
            {
                y = y + 1;
            }
            else if (IsAvailable(x - 1, y + 1, wallsAvailable))
            {
                y = y + 1;
                x = x - 1;
            }
            else if (IsAvailable(x + 1, y + 1, wallsAvailable))
            {
                y = y + 1;
                x = x + 1;
            }
            else if (IsAvailable(x - 1, y, wallsAvailable))
            {
                x = x - 1;
            }
            else if (IsAvailable(x + 1, y, wallsAvailable))
            {
                x = x + 1;
            }
        }

        /// <summary>
        /// With expand set, the cell is first nudged to a nearby available one. Buildings are
        /// preferred, and an obstacle is only looked up at the final cell.
        /// </summary>
        public ICityObject GetCityObj(int x, int y, bool expand, bool wallsAvailable)
        {
            if (expand)
            {
                CheckCityObjectCell(ref x, ref y, wallsAvailable);
            }

            ICityObject building = GetBuilding(x, y, wallsAvailable);
            return building ?? ObstacleAt(x, y);
        }

        public ICityObject GetCityObj(Vector3 v, bool expand, bool wallsAvailable)
        {
            FVector pos = View.View2Model(v);
            return GetCityObj(pos.XInt, pos.YInt, expand, wallsAvailable);
        }

        /// <summary>
        /// Rebuilds the grid from the stored buildings, and it also resets _buildingCells and
        /// _buildingsNum. EraseColliderCells has to run while cells are still unlabeled, since its
        /// lookups rely on that. MarkUselessWalls has to run before Clusterize so demoted walls are
        /// kept out of the flood.
        /// </summary>
        public void BuildMap()
        {
            if (_map == null)
            {
                return;
            }

            // Zero means blocked, so any cell no building covers stays unwalkable.
            Array.Clear(_map, 0, _map.Length);

            var homeScene = _parent.Scene as HomeScene;
            // The building selected in a HomeScene, if any, is skipped. Its cells stay blocked and
            // it is not counted.
            int excBldIndex = homeScene != null && homeScene.SelectedCityObject is Building
                                  ? ((Building)homeScene.SelectedCityObject).Index
                                  : -1;

            _buildingCells = 0;
            _buildingsNum = 0;
            foreach (KeyValuePair<ICityObject, SpecialBuilding> pair in _buildings)
            {
                // Traps are neither painted nor counted.
                if (pair.Value == SpecialBuilding.Trap)
                {
                    continue;
                }

                if (excBldIndex != -1 && pair.Key is Building &&
                    excBldIndex == ((Building)pair.Key).Index)
                {
                    continue;
                }

                bool isWall = pair.Value == SpecialBuilding.Wall;

                MapCityObj(pair.Key, isWall, 0, ref _buildingCells);
                if (!isWall)
                {
                    // Only non-wall buildings count toward _buildingsNum, the range RandomRect
                    // draws from.
                    _buildingsNum++;
                }
            }

            DebugMap(_map, "raw map");

            EraseColliderCells(_map);
            DebugMap(_map, "erased map");
            MarkUselessWalls(_map);
            DebugMap(_map, "prepared map");

            _clusters = Clusterize(_map);
            DebugMap(_map, "clustered map");
            DebugMapInfo();
        }

        /// <summary>
        /// Builds a model rectangle from a view-space box centred on center, mapping x to model X
        /// and z to model Y; the height in size.y is ignored. Example: center zero and size (4.6,
        /// 1, 4.6) give X and Y from -2.3 to 2.3.
        /// </summary>
        private static FRect ColliderRect(Vector3 center, Vector3 size)
        {
            var rc = new FRect();
            float extX = size.x * 0.5f;
            float extZ = size.z * 0.5f;

            rc.X1 = (FInt)(center.x - extX);
            rc.X2 = (FInt)(center.x + extX);
            rc.Y1 = (FInt)(center.z - extZ);
            rc.Y2 = (FInt)(center.z + extZ);
            return rc;
        }

        /// <summary>
        /// Camps, the five turret types and the headquarters get fixed boxes centred on the origin
        /// instead of their configured colliders, and every other type returns false. Example: Hq
        /// gives X from -1.75 to 1.75 and Y from -1.4 to 1.4.
        /// </summary>
        private static bool GetSpecificCityObjectCollider(SpecialBuilding b, ref FRect rect)
        {
            switch (b)
            {
                case SpecialBuilding.Camp:
                    rect = ColliderRect(Vector3.zero, new Vector3(4.6f, 1f, 4.6f));
                    return true;
                case SpecialBuilding.TurretCannon:
                case SpecialBuilding.TurretMortar:
                case SpecialBuilding.TurretSungun:
                case SpecialBuilding.TurretSniper:
                case SpecialBuilding.TurretAir:
                    rect = ColliderRect(Vector3.zero, new Vector3(2.4f, 0.4f, 2.4f));
                    return true;
                case SpecialBuilding.Hq:
                    rect = ColliderRect(Vector3.zero, new Vector3(3.5f, 1f, 2.8f));
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns a collider relative to the object's position, cached by descriptor id and then
        /// level. For other types it is the union of the configured collider boxes. Only that union
        /// is cached; the fixed boxes are rebuilt on each call.
        /// </summary>
        private FRect GetBuildingCollider(int descId, int lvl, SpecialBuilding type, IEnumerable<FRect> colliders)
        {
            if (_buildingsColliders.ContainsKey(descId) && _buildingsColliders[descId].ContainsKey(lvl))
            {
                return _buildingsColliders[descId][lvl];
            }

            var rect = new FRect();
            if (!GetSpecificCityObjectCollider(type, ref rect))
            {
                foreach (FRect collider in colliders)
                {
                    rect.Union(collider);
                }

                if (!_buildingsColliders.ContainsKey(descId))
                {
                    _buildingsColliders.Add(descId, new Dictionary<int, FRect>());
                }

                _buildingsColliders[descId][lvl] = rect;
            }

            return rect;
        }

        /// <summary>
        /// Returns the collider shifted by the object's Position. Obstacles use a default FRect
        /// shifted the same way, and null gives a default FRect.
        /// </summary>
        public FRect GetCityObjectCollider(ICityObject cityObj)
        {
            if (cityObj == null)
            {
                return new FRect();
            }

            FRect cityObjComponent;

            var building = cityObj as Building;
            if (building != null)
            {
                cityObjComponent = GetBuildingCollider(
                    building.DescriptionId, building.Level, building.Description.SpecialType,
                    building.Description.Level(building.Level).Colliders);
            }
            else if (cityObj is FakeBuilding)
            {
                var fakeBuilding = (FakeBuilding)cityObj;
                cityObjComponent = GetBuildingCollider(
                    fakeBuilding.DescriptionId, fakeBuilding.Level, fakeBuilding.SpecialType, fakeBuilding.Colliders);
            }
            else if (cityObj is Obstacle)
            {
                cityObjComponent = new FRect();
            }
            else
            {
                Debug.LogWarningFormat("Unexpected type of city object {0}", cityObj);
                cityObjComponent = new FRect();
            }

            return cityObjComponent.Add(cityObj.Position);
        }

        /// <summary>
        /// Moves a point inside the rectangle onto its nearest edge along one axis; points outside
        /// are returned unchanged. Ties fall through to later branches. Example: rect 0..4 on both
        /// axes and point (1, 3) give distances 1, 3, 3, 1. Since fromX ties with toY, the last
        /// branch sets Y to 4, giving (1, 4).
        /// </summary>
        public static FVector GetNearestOutOfBounds(FRect rect, FVector point)
        {
            if (!rect.Contains(point))
            {
                return point;
            }

            FInt fromX = point.X - rect.X1;
            FInt toX = rect.X2 - point.X;
            FInt fromY = point.Y - rect.Y1;
            FInt toY = rect.Y2 - point.Y;
            if (fromX < toX && fromX < fromY && fromX < toY)
            {
                point.X = rect.X1;
            }
            else if (toX < fromY && toX < toY)
            {
                point.X = rect.X2;
            }
            else if (fromY < toY)
            {
                point.Y = rect.Y1;
            }
            else
            {
                point.Y = rect.Y2;
            }

            return point;
        }

        /// <summary>
        /// The nudge inside GetCityObj only decides which object is found, with walls counted as
        /// available; pos itself is not moved to that cell. Only the push to the collider edge
        /// changes it.
        /// </summary>
        private Vector3 GetPosOutOfColliders(Vector3 pos)
        {
            ICityObject cityObj = GetCityObj(pos, true, true);
            if (cityObj == null)
            {
                return pos;
            }

            FRect rect = GetCityObjectCollider(cityObj);
            FVector modelPos = View.View2Model(pos);
            FVector nearestPos = GetNearestOutOfBounds(rect, modelPos);
            return View.Model2View(nearestPos);
        }

        /// <summary>
        ///     获取可用的坐标点
        /// </summary>
        public Vector3 GetRandomAvailablePosition(float initOnObstaclesCoef)
        {
            // Picks a random non-wall building's rectangle, then a point in it pushed clear of
            // colliders.
            if (_map == null)
            {
                return Vector3.zero;
            }

            FRect rect = RandomRect(initOnObstaclesCoef);
            return GetRandomPositionOnRect(rect);
        }

        /// <summary>
        /// Random.Range with int arguments excludes the maximum, so x falls in [X1, X2 - 1], or is
        /// X1 when both ends are equal. The same holds for z. The model X and Y are used directly
        /// as the view x and z.
        /// </summary>
        public Vector3 GetRandomPositionOnRect(FRect rect)
        {
            var x = UnityEngine.Random.Range(rect.X1.ToInt(), rect.X2.ToInt());
            var z = UnityEngine.Random.Range(rect.Y1.ToInt(), rect.Y2.ToInt());
            return GetPosOutOfColliders(new Vector3(x, 0, z));
        }

        /// <summary>
        ///     根据格子坐标返回与所在区域连通的随机点
        /// </summary>
        public Vector3 GetRandomConnectedPosition(FVector modelPos)
        {
            if (_map == null || _clusters == null)
            {
                Debug.LogErrorFormat("Trying to get connected position for uninitialized map");
                return View.Model2View(modelPos);
            }

            string error = null;

            if (modelPos.XInt < 0 || modelPos.XInt >= Cols)
            {
                error =
                    string.Format(
                        "Wrong x coord for getting connection pos: {0}, cols num {1}", modelPos, Cols);
            }
            else if (modelPos.YInt < 0 || modelPos.YInt >= Rows)
            {
                error =
                    string.Format(
                        "Wrong y coord for getting connection pos: {0}, rows num {1}", modelPos, Rows);
            }

            if (error != null)
            {
                Debug.LogWarning(error);
                return GetRandomAvailablePosition(0);
            }

            // The grid value at the position decides which region to sample.
            int cluster = _map[modelPos.YInt, modelPos.XInt];

            // A wall cell maps back to the land region it was flooded from. Example: 1003 maps to
            // region 3 when region 3 has cells; otherwise the method falls back to a random
            // building position.
            if (cluster > WallMark)
            {
                if (_clusters.ContainsKey(cluster - WallMark) && _clusters[cluster - WallMark].Count > 0)
                {
                    cluster -= WallMark;
                }
                else
                {
                    Debug.LogWarningFormat(
                        "Trying to get connected pos for wall position without connected land");
                    return GetRandomAvailablePosition(0);
                }
            }
            else if (cluster < 0)
            {
                Debug.LogWarningFormat("Clusters was not formed, negative value for {0} coord", modelPos);
                return GetRandomAvailablePosition(0);
            }
            else if (cluster == 0)
            {
                // Blocked cells fall back to a random building position without logging.
                return GetRandomAvailablePosition(0);
            }
            else if (!_clusters.ContainsKey(cluster))
            {
                Debug.LogWarningFormat(
                    "Wrong cluster on pos {0}, cluster num {1}, num of clusters {2}", modelPos, cluster, _clusters.Count);
                return GetRandomAvailablePosition(0);
            }

            // A random cell of the same region is converted to view space and pushed out of
            // colliders.
            int index = UnityEngine.Random.Range(0, _clusters[cluster].Count);
            Pair<int, int> p = _clusters[cluster][index];
            return GetPosOutOfColliders(View.Model2View(new FInt(p.first), new FInt(p.second)));
        }

        /// <summary>
        ///     根据障碍物地图获取路径
        /// </summary>
        public Vector[] GetPath(Vector start, Vector end)
        {
            // The path finder queries this map through Walkable while searching. A failed search
            // yields null, not an empty array.
            var path = new List<Vector>();
            bool pathFound = _pathFinder.Find(this, path, start, end);

            return pathFound ? path.ToArray() : null;
        }

        /// <summary>
        /// Returns the position of the first Hq in dictionary enumeration order, or zero with a
        /// warning when there is none.
        /// </summary>
        public FVector HqEnterencePos()
        {
            foreach (KeyValuePair<ICityObject, SpecialBuilding> pair in _buildings)
            {
                if (pair.Value == SpecialBuilding.Hq)
                {
                    return pair.Key.Position;
                }
            }

            Debug.LogWarningFormat("Townhall was not found");
            return FVector.Zero;
        }

        /// <summary>
        /// Out-of-range cells and a missing grid are never available. UselessWallMark has to be
        /// checked before the WallMark test because it is larger than WallMark. Wall cells then
        /// depend on wallsAvailable, and other cells count only once labeled positive, so blocked
        /// and unlabeled cells fail.
        /// </summary>
        public bool IsAvailable(int x, int y, bool wallsAvailable)
        {
            if (_map == null)
            {
                return false;
            }

            if (x < 0 || x >= Cols || y < 0 || y >= Rows)
            {
                return false;
            }

            if (_map[y, x] == UselessWallMark)
            {
                return false;
            }

            if (_map[y, x] >= WallMark)
            {
                return wallsAvailable;
            }

            return _map[y, x] > 0;
        }

        /// <summary>
        /// Counts every cell at or above WallMark as a wall, including cells marked
        /// UselessWallMark.
        /// </summary>
        public bool IsWallCell(int x, int y)
        {
            if (_map == null)
            {
                return false;
            }

            if (x < 0 || x >= Cols || y < 0 || y >= Rows)
            {
                return false;
            }

            return _map[y, x] >= WallMark;
        }

        #region IPathFinderContext Members

        /// <summary>
        /// Paths may cross wall cells, but never useless walls, blocked cells or unlabeled cells.
        /// </summary>
        public bool Walkable(Vector v)
        {
            return IsAvailable(v.X, v.Y, true);
        }

        #endregion

        #endregion

        #region 字段

        /// <summary>
        /// One path finder instance is reused for every GetPath call.
        /// </summary>
        private readonly PathFinder _pathFinder = new PathFinder();

        /// <summary>
        /// Collider cache keyed by descriptor id, then level, holding rectangles relative to the
        /// object's position. Neither Init nor BuildMap clears it.
        /// </summary>
        private readonly Dictionary<int, Dictionary<int, FRect>> _buildingsColliders =
            new Dictionary<int, Dictionary<int, FRect>>();

        // 负值为未聚类的土地或墙,0 为不可行走,正值为聚类编号
        private int[,] _map;
        /// <summary>
        /// Every painted object with its special type. Keys are Building in the city case and
        /// FakeBuilding in the defender case.
        /// </summary>
        private Dictionary<ICityObject, SpecialBuilding> _buildings;
        private ICityObject[] _obstacles;

        // 每个聚类对应其包含的格子坐标
        private Dictionary<int, List<Pair<int, int>>> _clusters;
        /// <summary>
        /// Cells scanned while painting non-wall buildings; BuildMap resets and recomputes it.
        /// </summary>
        private int _buildingCells;
        /// <summary>
        /// Number of painted non-wall, non-trap buildings, the exclusive upper bound for the draw
        /// in RandomRect.
        /// </summary>
        private int _buildingsNum;
        /// <summary>
        /// Supplies the scene that BuildMap checks for a selected building.
        /// </summary>
        private readonly PeopleAnimation _parent;

        #endregion

        #endregion

        #region Constructors

        public CityNavigationMap(PeopleAnimation parent)
        {
            _parent = parent;
        }

        #endregion

        #region Nested Type: FakeBuilding

        /// <summary>
        /// Wraps a DefenderBuilding with the descriptor id, level, special type and colliders read
        /// from config, so GetCityObjectCollider can handle it much like a Building.
        /// </summary>
        internal class FakeBuilding : FakeCityObj
        {
            #region Constructors

            public FakeBuilding(DefenderBuilding building, BuildingConfig config) : base(
                building.Position, building.Rotation)
            {
                Size = building.Size(config);
                DescriptionId = building.DescriptionId;
                Level = building.Level;
                SpecialType = config[building.DescriptionId].SpecialType;
                Colliders = config[building.DescriptionId].Level(building.Level).Colliders;
            }

            #endregion

            #region Properties

            public int DescriptionId { get; private set; }

            public int Level { get; private set; }

            public SpecialBuilding SpecialType { get; private set; }

            public FRect[] Colliders { get; private set; }

            public bool IsWall
            {
                get { return SpecialType == SpecialBuilding.Wall; }
            }

            #endregion

            #region Methods

            public override string ToString()
            {
                return string.Format(
                    "{{DescriptionId: {0}, SpecialType: {1}, Level: {2}, Position: {3}, Rotation {4}}}",
                    DescriptionId, SpecialType, Level, Position, Rotation);
            }

            #endregion
        }

        #endregion

        #region Nested Type: FakeCityObj

        /// <summary>
        /// Minimal ICityObject holding position, rotation and size. The protected constructor lets
        /// FakeBuilding set position and rotation and then fill Size itself through the protected
        /// setter.
        /// </summary>
        internal class FakeCityObj : ICityObject
        {
            #region Constructors

            protected FakeCityObj(FVector position, Rotation rotation)
            {
                Position = position;
                Rotation = rotation;
            }

            public FakeCityObj(DefenderObstacle obstacle, ObstacleConfig config)
                : this(obstacle.Position, obstacle.Rotation)
            {
                Size = obstacle.Size(config);
            }

            #endregion

            #region Properties

            public FVector Position { get; private set; }

            public Rotation Rotation { get; private set; }

            public FSize Size { get; protected set; }

            #endregion

            #region Methods

            public override string ToString()
            {
                return string.Format("{{Position: {0}, Rotations: {1}, Size: {2}}}", Position, Rotation, Size);
            }

            #endregion
        }

        #endregion
    }
}
