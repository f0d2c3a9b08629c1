/*
 * Pins down the fixed-point geometry types and the grid path finder with worked numbers. FInt
 * keeps 8 fraction bits, so each value is stored as value × 256: products and quotients are
 * rescaled, conversions from float round to the nearest step, and IntValue floors. FVector, FRect
 * and FSize are checked for measuring, rounding, half-open containment and rotation. A small
 * string-backed grid feeds PathFinder for a detour that must not cut wall corners and for a target
 * that cannot be reached.
 */
using System;
using System.Collections.Generic;
using Common.Geometry;
using Xunit;

namespace BelriNex.Tests.Foundation
{
    public class GeometryTests
    {
        [Fact]
        public void FIntKeepsEightFractionBits()
        {
            // 1.5 × 256 = 384 raw; b is 2.5, or 640 raw.
            var a = (FInt)1.5f;
            var b = (FInt)2.5;
            Assert.Equal(384, a.RawValue);
            // The raw product 384 × 640 = 245760 is shifted back by 256, giving 960, which is
            // 3.75.
            Assert.Equal(960, (a * b).RawValue);
            // 7 / 2 = 3.5, stored as 896.
            Assert.Equal(FInt.FromRaw(896), (FInt)7 / 2);
            // Quotients truncate: 0.6 is 153.6 raw steps.
            Assert.Equal(FInt.FromRaw(153), a / b);
            // Sums add raw values directly: 384 + 640 = 1024, which is 4.
            Assert.Equal(1024, (a + b).RawValue);
            Assert.Equal(3, (a * 2).IntValue);
            Assert.Equal((FInt)2.5f, FInt.SqrtI((FInt)6.25));
            // MulDiv scales the raw value: 300 × 1 / 3 = 100.
            Assert.Equal(FInt.FromRaw(100), FInt.FromRaw(300).MulDiv(1, 3));
        }

        [Fact]
        public void FIntRoundsToNearestStepAndFloorsToInt()
        {
            // 0.3 × 256 = 76.8, which rounds to 77 rather than truncating to 76.
            Assert.Equal(77, ((FInt)0.3).RawValue);
            // 1.4 × 256 = 358.4, which rounds down to 358.
            Assert.Equal(358, ((FInt)1.4f).RawValue);
            // Negatives round symmetrically: −76.8 becomes −77.
            Assert.Equal(-77, ((FInt)(-0.3)).RawValue);
            var minusHalf = (FInt)(-0.5f);
            // −0.5 is −128 raw; IntValue floors toward negative infinity, so it gives −1 and not
            // 0.
            Assert.Equal(-1, minusHalf.IntValue);
            Assert.Equal(-1, (int)minusHalf);
            Assert.Equal(0, minusHalf.Ceil());
            // Raw 257 is just above 1.0, so Ceil goes up to 2.
            Assert.Equal(2, FInt.FromRaw(257).Ceil());
            Assert.True(((FInt)3).IsInt);
            Assert.False(FInt.FromRaw(257).IsInt);
        }

        [Fact]
        public void FVectorMeasuresAndRoundsInRawUnits()
        {
            var v = new FVector(3, 4);
            Assert.Equal((FInt)5, v.Magnitude);
            Assert.Equal((FInt)25, v.SMagnitude);
            // The squared distance in raw units is 25 × 256 × 256.
            Assert.Equal(25 * 65536, FVector.Zero.SDistanceTo256(v));
            // Norm(1) truncates: 3/5 is 153.6 raw and 4/5 is 204.8 raw, which become 153 and 204.
            Assert.Equal(new FVector(153, 204, true), v.Norm(1));
            // Raw (384, 128) is (1.5, 0.5); both halves round up, to (2, 1).
            Assert.Equal(new FVector(2, 1), new FVector(384, 128, true).Round());
            // ToVector floors each axis: −0.5 becomes −1 and 0.5 becomes 0.
            Assert.Equal(new Vector(-1, 0), new FVector((FInt)(-0.5f), (FInt)0.5f).ToVector());
            Assert.Equal(new FVector(2, 3), (new FVector(1, 2) + FVector.One) * 2 / 2);
            Assert.Equal(1024, new FVector(0, 1).Ang);
            // The angle of (1,0) differs from that of (0,−1) by 1024, the same value as the angle
            // of (0,1), so a quarter turn spans 1024 angle units.
            Assert.Equal(1024, AngMath.Dif(new FVector(1, 0).Ang, new FVector(0, -1).Ang));
        }

        [Fact]
        public void FRectIsHalfOpenAndRotatesAboutTheOrigin()
        {
            // A 3x2 footprint centred at (5.5, 7) covers x 4..7 and y 6..8.
            var rect = FRect.FromCenterAndSize(new FVector((FInt)5.5f, 7), new FSize(3, 2));
            Assert.Equal(FRect.FromCorners(4, 6, 7, 8).ToString(), rect.ToString());
            // The low corner is inside, but x = 7 lies on the excluded upper edge.
            Assert.True(rect.Contains(new FVector(4, 6)));
            Assert.False(rect.Contains(new FVector(7, 7)));
            // Rects that only share the edge x = 7 do not intersect.
            Assert.False(rect.Intersects(FRect.FromCorners(7, 6, 9, 8)));
            // A segment along y = 7 crosses the interior, while one along y = 6 only runs on the
            // boundary.
            Assert.True(rect.InteriorIntersects(new FVector(0, 7), new FVector(10, 7)));
            Assert.False(rect.InteriorIntersects(new FVector(0, 6), new FVector(10, 6)));
            // The nearest point clamps (9, 1) to the rect: x becomes 7 and y becomes 6.
            Assert.Equal(new FVector(7, 6), rect.NearestPointTo(new FVector(9, 1)));
            // R90 maps (x, y) to (y, −x): x 4..7 becomes y −7..−4, and y 6..8 becomes x 6..8.
            Assert.Equal(FRect.FromCorners(6, -7, 8, -4).ToString(), rect.Rotate(Rotation.R90).ToString());
            Assert.Equal(new FSize(2, 3), new FSize(3, 2).Rotate(Rotation.R270));
            // ToRect floors the low corner and raises the high corner: 4.5..6.5 widens to 4..7.
            Assert.Equal(new Rect(4, 6, 7, 8).ToString(), FRect.FromCorners((FInt)4.5f, 6, (FInt)6.5f, 8).ToRect.ToString());
        }

        [Fact]
        public void SpiralVisitsEachCellOnceNearestRingsFirst()
        {
            var cells = new List<Vector>(Vector.IterateSpiral(1, 1, 4, 3));
            // The second assert checks for duplicates: 12 distinct cells equal the 12 cells
            // returned.
            Assert.Equal(12, cells.Count);
            Assert.Equal(12, new HashSet<Vector>(cells).Count);
            Assert.Equal(new Vector(1, 1), cells[0]);
            // The eight cells after the start must all be within one step of (1, 1) on both axes,
            // so the first ring is finished before farther cells.
            for (var i = 1; i < 9; ++i)
                Assert.True(Math.Abs(cells[i].X - 1) <= 1 && Math.Abs(cells[i].Y - 1) <= 1);
        }

        /// <summary>
        /// A map given as strings, where v.Y picks the row string and v.X the character; only '.'
        /// is walkable, and Cols is taken from the first row.
        /// </summary>
        private sealed class Grid : IPathFinderContext
        {
            private readonly string[] _rows;

            public Grid(params string[] rows)
            {
                _rows = rows;
            }

            public int Cols { get { return _rows[0].Length; } }

            public int Rows { get { return _rows.Length; } }

            public bool Walkable(Vector v)
            {
                return _rows[v.Y][v.X] == '.';
            }
        }

        [Fact]
        public void PathFinderGoesAroundAWallWithoutCuttingCorners()
        {
            var grid = new Grid(
                ".#...",
                ".#.#.",
                ".#.#.",
                "...#.");
            var path = new List<Vector>();

            Assert.True(new PathFinder().Find(grid, path, new Vector(0, 0), new Vector(4, 0)));

            Assert.Equal(new Vector(0, 0), path[0]);
            Assert.Equal(new Vector(4, 0), path[path.Count - 1]);
            for (var i = 1; i < path.Count; ++i)
            {
                var a = path[i - 1];
                var b = path[i];
                Assert.True(grid.Walkable(b));
                // Each step is exactly one king move: the larger of the two axis offsets is 1.
                Assert.True(Math.Max(Math.Abs(a.X - b.X), Math.Abs(a.Y - b.Y)) == 1);
                // A diagonal step also needs both orthogonal neighbours free, which is the
                // no-corner-cutting rule.
                Assert.True(grid.Walkable(new Vector(a.X, b.Y)) && grid.Walkable(new Vector(b.X, a.Y)));
            }
            // Down column 0, along row 3, up column 2, along row 0: every diagonal shortcut here
            // would pass a wall corner.
            Assert.Equal(11, path.Count);
        }

        [Fact]
        public void PathFinderFailsWhenTheTargetIsWalledOff()
        {
            var grid = new Grid(
                "..#..",
                "..#..",
                "..#..");
            // The path is pre-filled so the test can check that a failed search clears it.
            var path = new List<Vector> {new Vector(9, 9)};

            // Column 2 is wall in every row, so (4, 2) cannot be reached from (0, 0).
            Assert.False(new PathFinder().Find(grid, path, new Vector(0, 0), new Vector(4, 2)));
            Assert.Empty(path);
        }
    }
}
