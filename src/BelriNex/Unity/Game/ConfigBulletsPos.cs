using UnityEngine;

namespace BelriNex.Unity.Game
{
    public static partial class ConfigBulletsPos
    {
        private const int MaxSectors = 8;

        /// <summary>
        /// 8 sectors of 45 degrees cover the full 360-degree circle.
        /// </summary>
        private const int SectorAngle = 45;

        /// <summary>
        /// Hit points on each building's body, written by GenerateBuildingBulletPointsConfig:
        /// [building id][slot][sector] = x,y,z triplets relative to the building's origin. Slot 0
        /// is the construction model, slot 1 the PvE model, slot level + 1 the war model of a level.
        /// </summary>
        private static readonly float[][][][] Data =
        #region data
        {
        };
        #endregion
    }
}
