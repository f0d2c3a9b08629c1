/*
 * Defines a spawn-point record with a position and two int fields, and an interface returning
 * point collections for several attack kinds plus an int check of one position.
 */
using Common.Geometry;
using BelriNex.Model.Config;

namespace BelriNex.Model.Battle
{
    public struct SpawnPointInfo
    {
        public Vector Pos;
        public int Bld;
        public int Weight;
    }

    public interface ISpawnPointsGetter
    {
        /// <summary>
        /// maxPtsForBuilding is 4 when the caller omits it.
        /// </summary>
        PointsCollection TowerDestroyersPoints(int maxPtsForBuilding = 4);
        PointsCollection AirPoints();
        PointsCollection ResourcesAttackPoints(bool ignoreWalls);
        PointsCollection HqAttackPoints();
        int CheckPos(Vector pos);
    }
}
