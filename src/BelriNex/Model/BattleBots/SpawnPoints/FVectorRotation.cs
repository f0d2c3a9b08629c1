using System;
using Common.Geometry;

namespace BelriNex.Model.BattleBots.SpawnPoints
{
    /// <summary>
    /// FVector.RotateBy as PointsGroupRounding calls it; Common.Geometry has no turn by degrees.
    /// </summary>
    internal static class FVectorRotation
    {
        /// <summary>
        /// Turns v counterclockwise by angle degrees, rounding to raw units; 90 maps (1, 0) to (0, 1).
        /// </summary>
        public static void RotateBy(ref this FVector v, int angle)
        {
            var a = angle * Math.PI / 180;
            var cos = Math.Cos(a);
            var sin = Math.Sin(a);
            double x = v.X.RawValue, y = v.Y.RawValue;
            v = new FVector((int) Math.Round(x * cos - y * sin), (int) Math.Round(x * sin + y * cos), true);
        }
    }
}
