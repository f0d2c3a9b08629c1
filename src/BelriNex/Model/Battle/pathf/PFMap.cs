using Common.Geometry;
using Common.Nexus;

namespace BelriNex.Model.Battle.pathf
{
    /// <summary>
    /// An int per half-unit cell of the battle field, so a 44×44 city gives an 88×88 map. Cells are
    /// addressed by linear index x + y * W, by cell coordinates (GetDirect, Debug) or by world
    /// positions (FVector, FInt pairs).
    /// </summary>
    public class PFMap
    {
        private readonly int[] _data;

        public PFMap(FSize citySize)
        {
            W = citySize.WidthInt * 2;
            H = citySize.HeightInt * 2;
            _data = new int[W * H];
        }

        public int W { get; private set; }
        public int H { get; private set; }
        public int Length { get { return _data.Length; } }

        public int this[int index]
        {
            get { return _data[index]; }
            set { _data[index] = value; }
        }

        public int this[FVector pos]
        {
            get { return _data[Pos2Index(pos)]; }
            set { _data[Pos2Index(pos)] = value; }
        }

        public int this[FInt x, FInt y]
        {
            get { return _data[Pos2Index(new FVector(x, y))]; }
            set { _data[Pos2Index(new FVector(x, y))] = value; }
        }

        /// <summary>
        /// World position to cell: two cells per unit, rounded down (raw value over 128).
        /// </summary>
        public Vector FVector2Local(FInt x, FInt y)
        {
            return new Vector(x.RawValue >> 7, y.RawValue >> 7);
        }

        public int Pos2Index(FVector pos)
        {
            var local = FVector2Local(pos.X, pos.Y);
            return local.X + local.Y * W;
        }

        /// <summary>
        /// The centre of the cell, e.g. index 0 gives (0.25, 0.25).
        /// </summary>
        public FVector Index2Pos(int index)
        {
            var y = index / W;
            var x = index - y * W;
            return new FVector(FInt.FromRaw(x * 128 + 64), FInt.FromRaw(y * 128 + 64));
        }

        public int GetDirect(int x, int y)
        {
            return _data[x + y * W];
        }

        public void Fill(int value)
        {
            ArrayUtils.Fill(_data, value);
        }

        /// <summary>
        /// The value of cell (x, y), or -1 outside the map.
        /// </summary>
        public int Debug(int x, int y)
        {
            return x >= 0 && y >= 0 && x < W && y < H ? _data[x + y * W] : -1;
        }

        /// <summary>
        /// Whole world units, as FVector.XInt gives them.
        /// </summary>
        public bool InBounds(int x, int y)
        {
            return x >= 0 && y >= 0 && x * 2 < W && y * 2 < H;
        }

        public bool InBounds(FVector pos)
        {
            var local = FVector2Local(pos.X, pos.Y);
            return local.X >= 0 && local.Y >= 0 && local.X < W && local.Y < H;
        }

        /// <summary>
        /// The neighbour (of eight) with the lowest value, for walking a filled map back from a cell
        /// to its start. Returns the cell itself when no neighbour is lower.
        /// </summary>
        public int PrevPoint(int index)
        {
            var y = index / W;
            var x = index - y * W;
            var best = index;
            var bestValue = _data[index];
            for (var d = 0; d < NavigatorWave.Ofsx.Length; d++)
            {
                var nx = x + NavigatorWave.Ofsx[d];
                var ny = y + NavigatorWave.Ofsy[d];
                if (nx < 0 || ny < 0 || nx >= W || ny >= H)
                    continue;
                var n = nx + ny * W;
                if (_data[n] < bestValue)
                {
                    bestValue = _data[n];
                    best = n;
                }
            }
            return best;
        }
    }
}
