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
    }
}
