/*
 * Grid pathfinding over a city-sized cost map in which 0 marks goal (building) cells.
 * NavigationCellShapes builds and caches, per thread, packed cell offsets for a rectangle grown by
 * a range and for the ring just outside it, then turns them into map indices. NavigatorWave
 * spreads a wavefront (MakeMap) over Map with 8-neighbour steps. MakePath then runs a second
 * downhill wave (PathFunc) into PathMap to collect reachable goal cells, picks one, and walks back
 * through MakeBackWay, pruning points that IsBadLine shows are skippable. Front is the packed
 * coordinate queue the waves swap between, and GetDirP, GetDirPf and GetDirPSmooth follow the
 * steepest descent of Map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Geometry;
using Common.Nexus;

namespace BelriNex.Model.Battle.pathf {
    public static class NavigationCellShapes {
        /// <summary>
        /// ThreadStatic fields get no per-thread initializer, so each thread creates its
        /// dictionaries lazily on first use.
        /// </summary>
        [ThreadStatic] private static Dictionary<int, List<int>> Inners;
        [ThreadStatic] private static Dictionary<int, List<int>> Borders;

        public static IEnumerable<int> Inner(Rect r, FInt range, int mapW, int mapH) {
            var l = InnerList(r.Size.Width, r.Size.Height, range);
            foreach (var j in l) {
                var i = j;
                // Each entry packs offsets as (x+128)+(y+128)*256. The low byte and the high part
                // are unbiased and moved to the rect's corner, and cells off the map are dropped.
                // For example, 128+129*256 maps to (X1, Y1+1).
                var xx = (i & 0xFF) - 128 + r.X1;
                var yy = (i >> 8) - 128 + r.Y1;
                if (xx >= 0 && yy >= 0 && xx < mapW && yy < mapH)
                    yield return xx + yy*mapW;
            }
        }

        public static IEnumerable<int> OuterBorder(Rect r, FInt range, int mapW, int mapH) {
            var l = OuterBorderList(r.Size.Width, r.Size.Height, range);
            foreach (var j in l) {
                var i = j;
                var xx = (i & 0xFF) - 128 + r.X1;
                var yy = (i >> 8) - 128 + r.Y1;
                if (xx >= 0 && yy >= 0 && xx < mapW && yy < mapH)
                    yield return xx + yy*mapW;
            }
        }

        private static List<int> InnerList(int w, int h, FInt range) {
            unchecked {
                var hash = w;
                hash = (hash*397)^h;
                hash = (hash*397)^range.GetHashCode();
                if (Inners == null)
                    Inners = new Dictionary<int, List<int>>();
                List<int> l;
                if (!Inners.TryGetValue(hash, out l)) {
                    // Rows run outer and columns inner, so the packed values come out in ascending
                    // order. CheckInList's BinarySearch relies on that order.
                    l = IterateInner(w, h, range).ToList();
                    Inners.Add(hash, l);
                }
                return l;
            }
        }

        private static IEnumerable<int> IterateInner(int w, int h, FInt range) {
            var rangeCeil = range.Ceil();
            var ww = w + rangeCeil*2;
            var hh = h + rangeCeil*2;
            // The w×h rect sits centred in a grid enlarged by ceil(range) on every side. A cell is
            // kept when its centre (x+0.5, y+0.5) lies within range of the rect.
            var r = FRect.FromCenterAndSize(new FVector(ww, hh)/2, new FSize(w, h));
            var rr = range.RawValue*range.RawValue;
            for (var y = 0; y < hh; y++)
                for (var x = 0; x < ww; x++) {
                    var p = new FVector(x, y);
                    p += FVector.Half;
                    if (r.NearestPointTo(p).SDistanceTo256(p) < rr)
                        yield return (x - rangeCeil + 128) + (y - rangeCeil + 128)*256;
                }
        }

        private static List<int> OuterBorderList(int w, int h, FInt range) {
            unchecked {
                var hash = w;
                hash = (hash*397)^h;
                hash = (hash*397)^range.GetHashCode();
                if (Borders == null)
                    Borders = new Dictionary<int, List<int>>();
                List<int> l;
                if (!Borders.TryGetValue(hash, out l)) {
                    l = IterateBorder(w, h, range).ToList();
                    Borders.Add(hash, l);
                }
                return l;
            }
        }

        private static bool CheckInList(List<int> l, int x, int y) {
            return l.BinarySearch(x + 128 + (y + 128)*256) >= 0;
        }

        /// <summary>
        /// The border is every cell outside the inner shape that touches it in any of the 8
        /// directions. The scan grid is one cell wider on each side to reach those cells.
        /// </summary>
        private static IEnumerable<int> IterateBorder(int w, int h, FInt range) {
            var inner = InnerList(w, h, range);
            var rangeCeil = range.Ceil();
            var ww = w + rangeCeil*2 + 2;
            var hh = h + rangeCeil*2 + 2;
            for (var y = 0; y < hh; y++)
                for (var x = 0; x < ww; x++)
                    if (!CheckInList(inner, x - 1 - rangeCeil, y - 1 - rangeCeil)) {
                        var found = false;
                        for (var i = 0; i < NavigatorWave.Ofsx.Length; i++)
                            if (CheckInList(inner, x - 1 - rangeCeil + NavigatorWave.Ofsx[i],
                                y - 1 - rangeCeil + NavigatorWave.Ofsy[i])) {
                                found = true;
                                break;
                            }

                        if (found)
                            yield return (x - rangeCeil - 1 + 128) + (y - rangeCeil - 1 + 128)*256;
                    }
        }
    }

    public class NavigatorWave {
        protected delegate void MakeMapInnerFunc(int p, int np, int nx, int ny, int a);

        protected readonly Battle Battle;
        protected Front Front;
        protected Front TempFront;

        public PFMap Map;
        protected PFMap PathMap;
        protected List<int> Zeroes = new List<int>();

        /// <summary>
        /// The first four entries are orthogonal and the last four diagonal. MakeMap treats d &gt;=
        /// 4 as diagonal.
        /// </summary>
        internal static readonly int[] Ofsx = {-1, 0, 1, 0, -1, -1, 1, 1};
        internal static readonly int[] Ofsy = {0, -1, 0, 1, -1, 1, 1, -1};
        /// <summary>
        /// BldIds holds a building or wall id per cell. Weights holds an extra step cost, and
        /// IsBadPos treats any non-zero weight as blocked.
        /// </summary>
        internal readonly PFMap BldIds;
        internal readonly PFMap Weights;
        private Rect _bound;
        /// <summary>
        /// Counts goal cells accepted per building in PathFunc, capped at 3.
        /// </summary>
        private Dictionary<int, int> _bldZeroPoints = new Dictionary<int, int>();
        /// <summary>
        /// Stamps each cell with the wave iteration in which it was queued, so it is queued at most
        /// once per iteration.
        /// </summary>
        protected readonly int[] IterationsMap;
        protected int IterationCounter;
        private int _pathLimit;
        private int _firstTarget;
        private int _firstTargetW;

        protected NavigatorWave(Battle battle) {
            Battle = battle;
            Map = new PFMap(Battle.Config.Building.CitySize);
            PathMap = new PFMap(Battle.Config.Building.CitySize);
            BldIds = new PFMap(Battle.Config.Building.CitySize);
            Weights = new PFMap(Battle.Config.Building.CitySize);
            // The two fronts are swapped every wave step: one is read while the other collects the
            // next layer.
            Front = new Front(Map.Length*20);
            TempFront = new Front(Map.Length*20);
            _bound = Rect.FromCorners(0, 0, Map.W, Map.H);
            IterationsMap = new int[Map.Length];
        }

        protected void FillWall(FVector pos, int ww, int id) {
            var ind = BldIds.Pos2Index(pos);
            PutWallData(ind, ww, id);
            var test1 = pos + new FVector(1, 0);
            var test2 = pos + new FVector(0, 1);
            // The right and lower neighbours are also marked when they hold a wall, joining
            // adjacent wall cells.
            if (Battle.Objs.HasWall(test1)) PutWallData(ind + 1, ww, id);
            if (Battle.Objs.HasWall(test2)) PutWallData(ind + Map.W, ww, id);
        }

        private void PutWallData(int ind, int ww, int id) {
            BldIds[ind] = id;
            Weights[ind] = ww;
            // Map gets the wall weight only where it is still 0, so an existing value is kept.
            if (Map[ind] == 0)
                Map[ind] = ww;
        }

        public int DebugMapValue(int x, int y) {
            return Map.Debug(x, y);
        }

        public void MakePath(bool melee, bool first, FVector from, List<FVector> result, out int targetId,
            out int mainTargetId, ref FVector targetZero) {
            result.Clear();
            var hashFrom = Map.Pos2Index(from);
            if (hashFrom < 0 || hashFrom >= Map.Length)
                Battle.Log.Warn("ind out of bounds ind={0}, from={1}, id={2}", hashFrom, from);
            // When the start cell is already a goal, the path is just the start point, and
            // negative ids become 0.
            if (Map[from] == 0) {
                result.Add(from);
                targetZero = from;
                targetId = BldIds[from];
                if (targetId < 0)
                    targetId = 0;
                mainTargetId = targetId;
                return;
            }
            var fromLocal = Map.FVector2Local(from.X, from.Y);
            var targetZeroLocal = Map.FVector2Local(targetZero.X, targetZero.Y);
            Front.Clear();
            Zeroes.Clear();
            Front.Add(fromLocal.X, fromLocal.Y);
            // MaxValue marks a cell PathFunc has not reached.
            PathMap.Fill(int.MaxValue);
            PathMap[from] = 0;
            // The search may spend at most 60 beyond the start's Map distance, which bounds how
            // far the downhill wave spreads.
            _pathLimit = Map[from] + 60;
            _firstTarget = -1;
            _firstTargetW = int.MaxValue;
            _bldZeroPoints.Clear();
            MakeMap(PathFunc);
            // When no goal is reached within the limit, the path is left empty and the ids and
            // targetZero are zeroed.
            if (Zeroes.Count == 0) {
                result.Clear();
                targetId = 0;
                mainTargetId = 0;
                targetZero = FVector.Zero;
                return;
            }
            // On the first path, or when the cheapest goal cost under 4, only goals of the
            // building reached cheapest are kept.
            if (first || _firstTargetW < 4)
                Zeroes.RemoveAll(p => BldIds[p] != _firstTarget);

            // The caller's previous targetZero is reused while it is still among the reachable
            // goals; otherwise a goal is drawn from Battle.Random.
            var finalInd = targetZeroLocal.X + targetZeroLocal.Y*Map.W;
            if (!Zeroes.Contains(finalInd))
                finalInd = Zeroes[Battle.Random.Next(0, Zeroes.Count - 1)];
            targetZero = Map.Index2Pos(finalInd);
            FVector? realDestPoint = null;
            if (melee)
                realDestPoint = TargetingBehaviour.GetClosestPoint(targetZero.Rand(FInt.FromRaw(80), Battle.Random),
                    Battle.Objs.Building(BldIds[finalInd]), true);
            mainTargetId = BldIds[finalInd];
            MakeBackWay(finalInd, realDestPoint, PathMap, out targetId, result);
            // The back-walk ends on a cell position, so the first point is replaced by the exact
            // start.
            result[0] = from;
        }

        protected List<FVector> MakeBackWay(int finalInd, FVector? realDestPoint, PFMap map, out int targetId,
            List<FVector> result) {
            var p = finalInd;
            targetId = BldIds[p];
            if (realDestPoint != null)
                result.Add(realDestPoint.Value);
            result.Add(map.Index2Pos(p));
            // Walks PrevPoint back until PathMap is 0, which holds only at the start. Meeting a
            // costed cell with a wall weight discards the points collected so far and retargets to
            // that wall. After the reverse, the path therefore stops at the wall nearest the
            // start.
            do {
                p = map.PrevPoint(p);
                if (map[p] > 0 && Weights[p] > 0) {
                    result.Clear();
                    targetId = BldIds[p];
                }
                var pos = map.Index2Pos(p);
                // The previous point is dropped when the line from the one before it to pos is
                // clear at a half-width of raw 64, which straightens the path.
                if (result.Count >= 2) {
                    var prev = result[result.Count - 2];
                    if (!IsBadLine(prev.X, prev.Y, pos.X, pos.Y, FInt.FromRaw(64)))
                        result.RemoveAt(result.Count - 1);
                }
                if (result.Count > 500) {
                    DebugLog.Log.Error("too long way searching {0} {1}", Output.Enumerable(result), Battle);
                    break;
                }
                result.Add(pos);
            } while (map[p] > 0);
            result.Reverse();

            // Negative ids are returned as their positive value.
            if (targetId < 0) targetId = -targetId;
            return result;
        }

        protected void MakeMap() {
            MakeMap(InnerMakerFunc);
        }

        protected void MakeMap(MakeMapInnerFunc innerFunc) {
            ArrayUtils.Fill(IterationsMap, 0);
            int mapW = Map.W, mapH = Map.H;

            while (Front.Size() > 0) {
                var temp = TempFront;
                TempFront = Front;
                Front = temp;
                Front.Clear();
                // Each pass relaxes every front cell in one direction before trying the next
                // direction, and IterationCounter stamps the pass for IterationsMap.
                IterationCounter++;
                for (var d = 0; d < Ofsx.Length; d++)
                    for (var i = 0; i < TempFront.Size(); i++) {
                        var p = TempFront.Get(i);
                        var x = p & 0xFF;
                        var y = p >> 8;
                        var nx = x + Ofsx[d];
                        var ny = y + Ofsy[d];
                        if (!_bound.Contains(nx, ny))
                            continue;
                        if (d >= 4)
                            if (Weights.GetDirect(x + Ofsx[d], y) == 0 ^ Weights.GetDirect(x, y + Ofsy[d]) == 0)
                                continue;
                        p = x + y*mapW;
                        var np = nx + ny*mapW;
                        var newW = d < 4 ? 10 : 14;
                        innerFunc.Invoke(p, np, nx, ny, newW);
                    }
                // Duplicates are removed only when the front grows past twice the map perimeter.
                if (Front.Size() > (mapW + mapH)*2)
                    Front.SortAndKillDupes();
            }
        }

        private void InnerMakerFunc(int p, int np, int nx, int ny, int a) {
            // The new cost is the neighbour's Map value plus 10 for a straight step or 14 for a
            // diagonal one, plus that cell's wall weight. For example, a diagonal into weight 5
            // adds 19.
            if (Weights[np] > 0) a += Weights[np];
            var baseNew = Map[p] + a;
            if (Map[np] > baseNew) {
                Map[np] = baseNew;
                if (IterationsMap[np] != IterationCounter) {
                    Front.Add(nx, ny);
                    IterationsMap[np] = IterationCounter;
                }
            }
        }

        private void PathFunc(int p, int np, int nx, int ny, int a) {
            // Moves only strictly downhill on Map, charging the drop or at least 10 per step.
            // Cells whose own Map value cannot fit in the remaining budget are pruned.
            var z = Map[p] - Map[np];
            if (z <= 0)
                return;
            var m = PathMap[p] + Math.Max(z, 10);
            if (PathMap[np] > m && m < _pathLimit && Map[np] < _pathLimit - m) {
                var isZero = Map[np] == 0;
                // A goal cell is recorded the first time it is reached, for at most three cells
                // per building. Goal cells are not expanded further.
                if (isZero && PathMap[np] == int.MaxValue) {
                    var bldId = BldIds[np];
                    if (_bldZeroPoints.Increase(bldId, 1) <= 3) {
                        Zeroes.Add(np);
                        if (_firstTargetW > m) {
                            _firstTarget = bldId;
                            _firstTargetW = m;
                        }
                    }
                }
                PathMap[np] = m;
                if (!isZero && IterationsMap[np] != IterationCounter) {
                    Front.Add(nx, ny);
                    IterationsMap[np] = IterationCounter;
                }
            }
        }

        public bool IsBadPos(FVector v) {
            return IsBadPos(v, false);
        }

        public bool IsBadPos(FVector v, bool swapxy) {
            // swapxy serves IsBadLine's y-major case, swapping the coordinates back before the
            // lookup.
            return swapxy
                ? !Map.InBounds(v.YInt, v.XInt) || Weights[new FVector(v.Y, v.X)] != 0
                : !Map.InBounds(v.XInt, v.YInt) || Weights[v] != 0;
        }

        public bool IsBadPos(int xx, int yy, bool swapxy = false) {
            return swapxy ? !Map.InBounds(yy, xx) || Weights[yy, xx] != 0 : !Map.InBounds(xx, yy) || Weights[xx, yy] != 0;
        }

        protected FVector GetDirP(FVector p) {
            var result = FVector.Zero;
            var minn = (FInt) (-1);
            var half = (FInt) 0.5f;
            // Snaps p to the centre of its 0.5-wide square. Diagonal drops are divided by 1.4, so
            // a diagonal drop of 14 scores 10 and ties with an orthogonal 10; the earlier,
            // orthogonal direction then wins because the comparison is strict.
            p.X = (int) (p.X/half)*half + half/2;
            p.Y = (int) (p.Y/half)*half + half/2;
            var p1v = Map[p];
            for (var i = 0; i < Ofsx.Length; i++) {
                FInt ofx = Ofsx[i]*half;
                FInt ofy = Ofsy[i]*half;
                var xy = new FVector(p.X + ofx, p.Y + ofy);
                if (Map.InBounds(xy)) {
                    var map = (FInt) (p1v - Map[xy]);
                    if (map < 0)
                        continue;
                    if (ofx != 0 && ofy != 0) {
                        if (Weights[p.X, xy.Y] == 0 ^ Weights[xy.X, p.Y] == 0)
                            continue;
                        map /= (FInt) 1.4f;
                    }
                    if (minn < map) {
                        minn = map;
                        result = xy;
                    }
                }
            }
            return result;
        }

        public FVector GetDirPSmooth(FVector ps, int maxr, FInt botr, bool randomize) {
            var pf = GetDirPf(ps, randomize);
            for (var i = 0; i < maxr; i++) {
                if (Map[pf] <= 0)
                    break;
                // Follows the descent for up to maxr steps and stops early on a goal or when the
                // straight line from ps, widened by botr, hits a blocked cell. The farthest clear
                // point is returned.
                var pf2 = GetDirP(pf);
                if (IsBadLine(ps.X, ps.Y, pf2.X, pf2.Y, botr))
                    break;
                pf = pf2;
            }
            return pf;
        }

        public FVector GetDirPf(FVector p1, bool randomize) {
            var result = FVector.Zero;
            var maximize = (FInt) (-100);
            var baseMapV = Map[p1];
            var ofm = (FInt) 0.5f;
            var xy = p1;
            p1.X = (int) (p1.X/ofm)*ofm + ofm/2;
            p1.Y = (int) (p1.Y/ofm)*ofm + ofm/2;
            for (var i = 0; i < Ofsx.Length; i++) {
                FInt ofx = Ofsx[i]*ofm;
                FInt ofy = Ofsy[i]*ofm;
                var xy1 = new FVector(p1.X + ofx, p1.Y + ofy);
                if (Map.InBounds(xy1)) {
                    // Measured from the unsnapped p1: each drop, with an optional random bonus, is
                    // scaled by 358 for orthogonal or 256 for diagonal moves and divided by the
                    // squared distance. The result stays Zero when no neighbour qualifies.
                    var mapV = (FInt) (baseMapV - Map[xy1]);
                    if (mapV < 0)
                        continue;
                    if (randomize)
                        mapV += Battle.Random.Next(0, 9);
                    int w;
                    if (ofx*ofy != 0) {
                        if (Weights[p1.X, xy1.Y] == 0 ^ Weights[xy1.X, p1.Y] == 0)
                            continue;
                        w = 256;
                    } else w = 358;
                    var distance = xy.SDistanceTo256(xy1.X, xy1.Y);
                    mapV = mapV.MulDiv(w, distance);
                    if (maximize < mapV) {
                        maximize = mapV;
                        result = xy1;
                    }
                }
            }
            return result;
        }

        private bool do_isBadLineSplit(FInt x1, FInt y1, FInt x2, FInt y2, FInt botr, bool swapxy) {
            // Normalising to length botr and rotating gives a sideways offset, and two parallel
            // lines on either side are tested.
            var line = new FVector(x2, y2);
            line -= new FVector(x1, y1);
            line = line.Norm(botr);
            if (do_isBadLine(x1 + line.Y, y1 - line.X, x2 + line.Y, y2 - line.X, swapxy))
                return true;
            if (do_isBadLine(x1 - line.Y, y1 + line.X, x2 - line.Y, y2 + line.X, swapxy))
                return true;
            return false;
        }

        private bool do_isBadLine(FInt x1, FInt y1, FInt x2, FInt y2, bool swapxy) {
            // IsBadLine always orders the points so x is the non-decreasing major axis, so equal x
            // here means a zero-length line.
            if (x2 == x1)
                return false;
            var k = (y2 - y1)/(x2 - x1);
            var ym = y1;
            var half = (FInt) 0.5f;
            // Steps x by 0.5. When y moves into a new 0.5 band, the cell behind the crossing is
            // also checked so diagonal corners are not skipped.
            for (var xm = half + x1; xm < x2 + half; xm += half) {
                var ysave = y1 + (xm - x1)*k;
                if ((int) (ym/half) == (int) (ysave/half)) {
                    if (IsBadPos(new FVector(xm, ym), swapxy))
                        return true;
                }
                else {
                    if (IsBadPos(new FVector(xm, ym), swapxy)) return true;
                    if (IsBadPos(new FVector(xm - half, ysave), swapxy)) return true;
                    ym = ysave;
                }
            }
            return false;
        }

        protected bool IsBadLine(FInt x1, FInt y1, FInt x2, FInt y2, FInt botr) {
            // Picks the longer axis as x and orders the endpoints so it increases. swapxy tells
            // IsBadPos to undo the axis swap.
            if (FInt.Abs(y2 - y1) > FInt.Abs(x2 - x1)) {
                if (y2 < y1) return do_isBadLineSplit(y2, x2, y1, x1, botr, true);
                return do_isBadLineSplit(y1, x1, y2, x2, botr, true);
            }
            if (x2 < x1) return do_isBadLineSplit(x2, y2, x1, y1, botr, false);
            return do_isBadLineSplit(x1, y1, x2, y2, botr, false);
        }
    }

    public class Front {
        private readonly int[] _data;
        private int _pos;

        internal Front(int size) {
            _data = new int[size];
            _pos = 0;
        }

        internal void Add(int x, int y) {
            // Packs x into the low 8 bits, so x must stay under 256 for MakeMap's unpacking.
            _data[_pos++] = x + (y << 8);
        }

        internal int Get(int ind) {
            return _data[ind];
        }

        internal int Size() {
            return _pos;
        }

        internal void Clear() {
            _pos = 0;
        }

        internal void Remove(int x, int y) {
            var val = x + (y << 8);
            var ko = 0;
            // Compacts in place, removing every copy of the value.
            for (var i = 0; i < _pos; i++) {
                if (_data[i] == val) {
                    ko++;
                    continue;
                }
                if (ko > 0) _data[i - ko] = _data[i];
            }
            _pos -= ko;
        }

        public void SortAndKillDupes() {
            // Reads _data[0] directly. MakeMap calls this only on a front larger than twice the
            // perimeter, so the front is never empty there.
            Array.Sort(_data, 0, _pos);
            var prev = _data[0];
            var ko = 0;
            for (var i = 1; i < _pos; i++) {
                var val = _data[i];
                if (prev == val) {
                    ko++;
                    continue;
                }
                prev = val;
                _data[i - ko] = _data[i];
            }
            _pos -= ko;
        }
    }
}
