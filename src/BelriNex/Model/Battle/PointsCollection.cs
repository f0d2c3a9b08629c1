using System.Collections.Generic;
using Common.Geometry;

namespace BelriNex.Model.Battle
{
    /// <summary>
    /// Spawn points offered to a bot, with the largest point weight kept for scaling.
    /// </summary>
    public class PointsCollection
    {
        private readonly List<SpawnPointInfo> _points;

        public PointsCollection(IEnumerable<SpawnPointInfo> points)
        {
            _points = new List<SpawnPointInfo>(points);
            UpdateMaxWeight();
        }

        public IEnumerable<SpawnPointInfo> Points { get { return _points; } }

        /// <summary>
        /// At least 1, so it can divide.
        /// </summary>
        public int MaxWeight { get; private set; }

        /// <summary>
        /// Keeps the points whose squared distance to center is at most distSqr.
        /// </summary>
        public void Filter(Vector center, int distSqr)
        {
            _points.RemoveAll(p =>
            {
                var dx = p.Pos.X - center.X;
                var dy = p.Pos.Y - center.Y;
                return dx * dx + dy * dy > distSqr;
            });
            UpdateMaxWeight();
        }

        private void UpdateMaxWeight()
        {
            MaxWeight = 1;
            foreach (var p in _points)
                if (p.Weight > MaxWeight)
                    MaxWeight = p.Weight;
        }
    }
}
