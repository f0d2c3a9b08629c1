/*
 * Turns a list of city buildings into a row-major grid of navigation codes and then labels its
 * connected regions. BuildMap stamps each building's inward-rounded rectangle, plus a one-cell rim
 * on its far x and y sides, with negative interim codes. It then refines them in a fixed order: it
 * demotes walls that are not a straight segment between land, turns rim cells lying between
 * buildings into abyss, overwrites building colliders, and clears rim cells caught between
 * abysses. The result is copied, and both copies are labeled by a two-pass union-find scan: one
 * lets walls and abysses join regions, the other does not. Labeled cells hold a positive cluster
 * number in the low 24 bits plus flag bits.
 */
using System;
using System.Collections.Generic;
using Common.Geometry;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using UnityEngine;
using FV = Common.Geometry.FVector;
using V = Common.Geometry.Vector;

namespace BelriNex.Unity.Game.UserScenes
{
    public static class NavigationMapBuilder
    {
        /// <summary>
        /// Flags live in bits 24–30 above the 24-bit cluster number, so any flagged or labeled cell
        /// is positive; marks such as CollidedLandMark carry cluster 0 and the labeling scan
        /// ignores them.
        /// </summary>
        public const int WallMark = 0x08000000,
            AbyssMark = 0x10000000,
            UselessWallMark = 0x01000000,
            EmptyCellMark = 0x02000000,
            CollidedLandMark = 0x04000000,
            FlagsMask = 0x7F000000,
            ClusterMask = 0x00FFFFFF;

        /// <summary>
        /// Negative interim codes used while the map is built; only the codes that IsUsefull
        /// accepts are turned into cluster numbers.
        /// </summary>
        private const int Land = -1,
            Wall = -2,
            ExpandedLand = -5,
            ExpandedWall = -6,
            LandAndWall = -3,
            LandAndExpandedWall = -8,
            UselessWall = -4,
            Abyss = -7;

        /// <summary>
        /// Cluster numbers start at 1 so that zero in the cluster bits means no cluster; number n
        /// is kept in union-find slot n - 1.
        /// </summary>
        private const int StartClusterNum = 1;

        /// <summary>
        /// Scratch flags for MarkAbyss, meaningful only for the cell being examined.
        /// </summary>
        private static bool _landUp, _landDown, _landRight, _landLeft,
            _expLandUp, _expLandDown, _expLandRight, _expLandLeft;


        /// <summary>
        /// Shrinks the rectangle inward to whole cells: X1 1.3 and X2 4.7 become 2 and 4.
        /// </summary>
        private static FRect FixFRect(FRect originalRect)
        {
            return new FRect
            {
                X1 = new FInt(Mathf.CeilToInt(originalRect.X1.ToFloat())),
                X2 = new FInt(Mathf.FloorToInt(originalRect.X2.ToFloat())),
                Y1 = new FInt(Mathf.CeilToInt(originalRect.Y1.ToFloat())),
                Y2 = new FInt(Mathf.FloorToInt(originalRect.Y2.ToFloat()))
            };
        }

        internal static void BuildMap(int[] map, int rows, int cols, out int[] strictMap,
            List<CityNavigationMap.BuildingInfo> buildings, int selectedBuildingId, out int buildingsNum)
        {
            // A null map yields no strict map and a zero count.
            if (map == null)
            {
                buildingsNum = 0;
                strictMap = null;
                return;
            }
            // Cleared first because the later steps treat 0 as empty ground and write only where
            // cells match a code.
            Array.Clear(map, 0, map.Length);

            buildingsNum = 0;
            foreach (var bInfo in buildings)
            {
                if (bInfo.Type == SpecialBuilding.Trap) continue;

                // The selected building is not stamped, but EraseColliderCells still erases its
                // collider below.
                if (selectedBuildingId != -1 && bInfo.Building is Building &&
                    selectedBuildingId == ((Building) bInfo.Building).Index)
                    continue;

                bool isWall = bInfo.Type == SpecialBuilding.Wall;
                // Order matters here: a later building's interior overwrites earlier cells, while
                // rims change only empty or rim cells.
                MapCityObj(map, rows, cols, FixFRect(bInfo.Rect), isWall);
                // buildingsNum counts stamped buildings that are not walls.
                if (!isWall) ++buildingsNum;
            }

            DebugMap(map, rows, cols, "raw map");

            // The passes read each other's codes: MarkAbyss also sees rim cells that this pass
            // turns back into ExpandedLand, and EraseEmptyCells looks for the abyss cells
            // MarkAbyss creates.
            MarkUselessWalls(map, rows, cols);
            DebugMap(map, rows, cols, "with useless walls");

            MarkAbyss(map, rows, cols);
            DebugMap(map, rows, cols, "with abysses");

            EraseColliderCells(map, cols, buildings);
            DebugMap(map, rows, cols, "erased map1");
            
            EraseEmptyCells(map, rows, cols);
            DebugMap(map, rows, cols, "erased map2");


            // Copied before labeling because labeling overwrites the interim codes, and the strict
            // copy must start from the same codes.
            strictMap = (int[]) map.Clone();

            // In the strict map walls and abysses do not join regions, so their cells keep their
            // negative codes.
            ClusterizeNew(map, cols, true);
            DebugMap(map, rows, cols, "clustered map1");

            ClusterizeNew(strictMap, cols, false);
            DebugMap(strictMap, rows, cols, "clustered map2");
        }

        private static bool IsWall(int v)
        {
            return v == Wall || v == UselessWall || v == LandAndWall || v == ExpandedWall ||
                   v == LandAndExpandedWall;
        }

        private static bool IsLand(int v)
        {
            return v == Land;
        }

        /// <summary>
        /// Union-find entry: Id is its own slot index and Parent is the slot of its root; a root
        /// points to itself.
        /// </summary>
        private struct ClusterId
        {
            public readonly int Id;
            public int Parent;

            public ClusterId(int id)
            {
                Id = id;
                Parent = id;
            }

            public bool IsRoot
            {
                get { return Id == Parent; }
            }

            public void ResetParent(int parent)
            {
                Parent = parent;
            }

            public override string ToString()
            {
                return string.Format("Id: {0}, parent {1}, is root {2}", Id, Parent, IsRoot);
            }
        }

        /// <summary>
        /// Shared by all builds and grown by FirstPass when needed; it never shrinks.
        /// </summary>
        private static ClusterId[] _clusterIds = new ClusterId[10];

        /// <summary>
        /// Codes that take part in labeling; walls and abyss count only when jumps are allowed.
        /// </summary>
        private static bool IsUsefull(int v, bool jumpsAllowed)
        {
            return v == Land || v == LandAndWall || v == LandAndExpandedWall || v == ExpandedLand ||
                   (jumpsAllowed && (v == Wall || v == ExpandedWall || v == Abyss));
        }

        private static void EraseColliderCells(int[] map, int cols, List<CityNavigationMap.BuildingInfo> buildings)
        {
            for (int i = 0; i < buildings.Count; ++i)
            {
                CityNavigationMap.BuildingInfo bInfo = buildings[i];
                // Walls and traps are skipped, but the building skipped during stamping is erased
                // too.
                if (bInfo.Type == SpecialBuilding.Wall || bInfo.Type == SpecialBuilding.Trap) continue;
                FRect collider = NavigationUtils.GetCityObjectCollider(bInfo.Building);

                // Start edges round up with Ceil and end edges take IntValue, and the loops
                // exclude the end.
                int xStart = collider.X1.Ceil();
                int xEnd = collider.X2.IntValue;
                int yStart = collider.Y1.Ceil();
                int yEnd = collider.Y2.IntValue;

                for (int x = xStart; x < xEnd; ++x)
                {
                    for (int y = yStart; y < yEnd; ++y)
                    {
                        // Erased cells carry only a flag, so labeling skips them even if they were
                        // land.
                        map[y*cols + x] = CollidedLandMark;
                    }
                }
            }
        }

        private static void EraseEmptyCells(int[] map, int rows, int cols)
        {
            for (int id = 0; id < map.Length; ++id)
            {
                int x = id%cols;
                if (x == 0 || x == cols - 1) continue;
                int y = id/cols;
                if (y == 0 || y == rows - 1) continue;


                // Only rim cells qualify, and one that has abyss on both opposite sides is cut out
                // as EmptyCellMark; the outer border is skipped so all four neighbours exist.
                if (map[id] != ExpandedLand) continue;
                if ((map[id - cols] == Abyss && map[id + cols] == Abyss) ||
                    (map[id - 1] == Abyss && map[id + 1] == Abyss))
                    map[id] = EmptyCellMark;
            }
        }

        private static void MarkUselessWalls(int[] map, int rows, int cols)
        {
            for (int id = 0; id < map.Length; ++id)
            {
                int x = id%cols;
                // A two-cell border is skipped, though only direct neighbours are read.
                if (x < 2 || x > cols - 3) continue;
                int y = id/cols;
                if (y < 2 || y > rows - 3) continue;

                int cell = map[id];
                // Cells already demoted to UselessWall are not revisited.
                if (cell != Wall && cell != LandAndWall && cell != ExpandedWall && cell != LandAndExpandedWall)
                    continue;


                // A wall cell is kept when it is a straight piece: walls above and below with land
                // left and right, or the reverse. Because the scan works in place, earlier
                // neighbours may already be demoted; UselessWall still counts as a wall, but a
                // LandAndExpandedWall turned into ExpandedLand does not.
                if ((IsWall(map[id - cols]) && IsWall(map[id + cols]) && IsLand(map[id + 1]) && IsLand(map[id - 1])) ||
                    (IsWall(map[id - 1]) && IsWall(map[id + 1]) && IsLand(map[id - cols]) && IsLand(map[id + cols])))
                    continue;


                // LandAndExpandedWall becomes ExpandedLand, LandAndWall becomes plain Wall, and
                // Wall or ExpandedWall becomes UselessWall.
                if (cell == LandAndExpandedWall)
                    map[id] = ExpandedLand;
                else if (cell == LandAndWall)
                    map[id] = Wall;
                else map[id] = UselessWall;
            }
        }

        private static void MarkAbyss(int[] map, int rows, int cols)
        {
            for (int id = 0; id < map.Length; ++id)
            {
                int x = id%cols;
                if (x == 0 || x == cols - 1) continue;
                int y = id/cols;
                if (y == 0 || y == rows - 1) continue;

                if (map[id] != ExpandedLand) continue;

                // Here "up" is the next row (id + cols) and "down" is the previous one.
                _landUp = map[id + cols] == Land;
                _landDown = map[id - cols] == Land;
                _landLeft = map[id - 1] == Land;
                _landRight = map[id + 1] == Land;

                // A rim cell touching land on two perpendicular sides is an inner corner and stays
                // ExpandedLand.
                if ((_landUp && (_landLeft || _landRight)) || (_landDown && (_landLeft || _landRight))) continue;


                // Land on two opposite sides means the rim cell lies in a gap between buildings,
                // so it becomes abyss.
                if ((_landUp && _landDown) || (_landRight && _landLeft))
                {
                    map[id] = Abyss;
                    continue;
                }

                _expLandDown = map[id - cols] == ExpandedLand;
                _expLandLeft = map[id - 1] == ExpandedLand;

                // A rim cell with no land beside it becomes abyss, except at the outer corner of a
                // rim, which has rim cells below and to the left and empty ground above and to the
                // right.
                if (!_landLeft && !_landRight && !_landUp && !_landDown)
                {
                    if (!(_expLandDown && _expLandLeft && map[id + cols] == 0 && map[id + 1] == 0))
                    {
                        map[id] = Abyss;
                        continue;
                    }
                }

                _expLandUp = map[id + cols] == ExpandedLand;
                _expLandRight = map[id + 1] == ExpandedLand;

                // Land on one side with rim on the opposite side also makes an abyss; any other
                // rim cell stays ExpandedLand. Cells already turned into Abyss earlier in the scan
                // no longer count as rim here.
                if ((_landLeft && _expLandRight) || (_landRight && _expLandLeft) || (_expLandUp && _landDown) ||
                    (_expLandDown && _landUp))
                    map[id] = Abyss;
            }
        }

        private static void SetClusteredCell(int[] map, int id, int clusterValue)
        {
            // Land and rim codes take the bare cluster number, wall mixes get WallMark, abyss gets
            // AbyssMark, and UselessWall loses its cluster.
            switch (map[id])
            {
                case ExpandedLand:
                case ExpandedWall:
                case Land:
                    map[id] = clusterValue;
                    break;

                case LandAndExpandedWall:
                case LandAndWall:
                case Wall:
                    map[id] = clusterValue | WallMark;
                    break;

                case Abyss:
                    map[id] = clusterValue | AbyssMark;
                    break;

                case UselessWall:
                    map[id] = UselessWallMark;
                    break;

                default:
                    map[id] = clusterValue;
                    break;
            }
        }

        private static bool Union(ClusterId[] clusterIds, int clusterIdsLength, int id1, int id2)
        {
            // Both root searches share one budget of 1000 steps.
            int cnt = 1000; // safe recursion stopper
            while (!clusterIds[id1].IsRoot && cnt-- > 0)
                id1 = clusterIds[id1].Parent;
            while (!clusterIds[id2].IsRoot && cnt-- > 0)
                id2 = clusterIds[id2].Parent;

            // Both slots are already in the same set, so nothing changes and the method returns
            // false.
            if (id1 == id2) return false;
            // The smaller slot always becomes the root, so slot 0 is never re-parented.
            if (id1 > id2)
            {
                int t = id2;
                id2 = id1;
                id1 = t;
            }

            int id = clusterIds[id2].Id;
            // Every entry that points at the losing root, the root itself included, moves to the
            // winner. Each Parent therefore keeps pointing straight at a root, and the walks above
            // take at most one step.
            for (int i = 0; i < clusterIdsLength; ++i)
            {
                if (clusterIds[i].Parent != id) continue;
                clusterIds[i].ResetParent(clusterIds[id1].Id);
            }

            return true;
        }

        private static void FirstPass(int[] map, int cols, bool jumpsAllowed, ref ClusterId[] clusterIds)
        {
            int i;
            // Entries left from an earlier build are reset before reuse.
            for (i = 0; i < clusterIds.Length; ++i)
                clusterIds[i] = new ClusterId();

            int clusterIdsLength = 0;
            int clusterNum = StartClusterNum;
            for (int m = 0; m < map.Length; ++m)
            {
                // Cells that do not join a region stay as they are, except UselessWall, which
                // becomes its flag.
                if (!IsUsefull(map[m], jumpsAllowed))
                {
                    if (map[m] == UselessWall) map[m] = UselessWallMark;
                    continue;
                }


                // A neighbour counts only once it is labeled; flag-only cells have cluster 0 and
                // are treated as absent, and so is the left neighbour in column 0 and the up
                // neighbour in row 0.
                int left = m%cols > 0 && map[m - 1] > 0 ? map[m - 1]&ClusterMask : -1;
                int up = m >= cols && map[m - cols] > 0 ? map[m - cols]&ClusterMask : -1;

                if (left > 0)
                {
                    if (up > 0)
                    {
                        if (left == up)
                        {
                            SetClusteredCell(map, m, left);
                        }
                        else
                        {
                            // When two different labels meet, the cell takes the smaller one and
                            // their slots are merged; for example left 5 and up 3 give 3 and
                            // Union(2, 4).
                            SetClusteredCell(map, m, Math.Min(up, left));
                            Union(clusterIds, clusterIdsLength, up - 1, left - 1);
                        }
                    }
                    else
                    {
                        SetClusteredCell(map, m, left);
                    }
                }
                else if (up > 0)
                {
                    SetClusteredCell(map, m, up);
                }
                else
                {
                    // A cell with no labeled neighbour starts a new cluster. The array doubles
                    // when full, and the ref parameter hands the new array back to the caller.
                    SetClusteredCell(map, m, clusterNum);

                    if (clusterIds.Length <= clusterIdsLength)
                    {
                        var newArray = new ClusterId[clusterIdsLength*2];
                        Array.Copy(clusterIds, newArray, clusterIdsLength);
                        clusterIds = newArray;
                    }
                    clusterIds[clusterIdsLength] = new ClusterId(clusterIdsLength);
                    ++clusterIdsLength;

                    ++clusterNum;
                }
            }
        }

        private static void SecondPass(int[] map, ClusterId[] clusterIds)
        {
            for (int i = 0; i < map.Length; ++i)
            {
                int originalValue = map[i];
                // Zero and negative cells were not labeled and stay as they are.
                if (originalValue <= 0) continue;

                int cId = (originalValue & ClusterMask) - 1;
                // Slot 0 is skipped since it always remains its own root; negative slots come from
                // flag-only cells.
                if (cId <= 0) continue;

                // Example: WallMark|5 uses slot 4; if its root is slot 2, the cell becomes
                // WallMark|3.
                int newValue = clusterIds[cId].Parent + 1;
                map[i] = (originalValue & FlagsMask) | (newValue); //   Zero value reserved for null cluster.
            }
        }

        private static void ClusterizeNew(int[] map, int cols, bool jumpsAllowed)
        {
            FirstPass(map, cols, jumpsAllowed, ref _clusterIds);
            SecondPass(map, _clusterIds);
        }

        private static void MapCityObj(int[] map, int rows, int cols, FRect objRect, bool isWall)
        {
            // The rectangle is clamped to the grid and filled from start inclusive to end
            // exclusive.
            int xStart = Math.Max(0, objRect.X1.ToInt());
            int xEnd = Math.Min(cols, objRect.X2.ToInt());
            int yStart = Math.Max(0, objRect.Y1.ToInt());
            int yEnd = Math.Min(rows, objRect.Y2.ToInt());

            for (int y = yStart; y < yEnd; ++y)
            {
                for (int x = xStart; x < xEnd; ++x)
                {
                    // Interior cells overwrite whatever was there, including an earlier rim or
                    // building.
                    map[y*cols + x] = isWall ? -2 : Land;
                }
            }

            // The rim is row yEnd just past the fill, then column xEnd from yStart to yEnd
            // inclusive, which covers the shared corner. For x 2..4 and y 3..5: the fill is x 2–3
            // at y 3–4, the row is y 5 at x 2–3, and the column is x 4 at y 3–5.
            int valX = yEnd;
            if (valX < rows)
            for (int xx = xStart; xx < xEnd; ++xx)
            {
                MapExpandedCityObjectCell(map, cols, xx, valX, objRect, isWall);
            }

            int valY = xEnd;
            if (valY < cols)
            for (int yy = yStart; yy <= yEnd && yy < rows; ++yy)
            {
                MapExpandedCityObjectCell(map, cols, valY, yy, objRect, isWall);
            }
        }

        private static void MapExpandedCityObjectCell(int[] map, int cols, int x, int y, FRect objRect, bool isWall)
        {
            int index = y*cols + x;
            if (isWall)
            {
                // A rim write only changes empty ground or a rim of the other kind; interior and
                // other codes are left alone.
                if (map[index] == 0) map[index] = ExpandedWall;
                else if (map[index] == ExpandedLand)
                {
                    // A wall rim over a land rim becomes LandAndWall when the cell lies inside
                    // this rectangle, otherwise LandAndExpandedWall.
                    if (objRect.Contains(new FV(x, y))) map[index] = LandAndWall;
                    else map[index] = LandAndExpandedWall;
                }
            }
            else
            {
                // A land rim over a wall rim becomes LandAndWall.
                if (map[index] == 0) map[index] = ExpandedLand;
                else if (map[index] == ExpandedWall) map[index] = LandAndWall;
            }
        }

        private static void DebugMap(int[] map, int rows, int cols, string msg = null)
        {
        }
    }
}
