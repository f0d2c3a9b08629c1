using System.Collections.Generic;
using UnityEngine;

namespace BelriNex.Unity.Game
{
    /// <summary>
    /// Client-side graphics tuning: per-unit flight and parking values and shared UI colours.
    /// </summary>
    public static class ConfigGraphics
    {
        /// <summary> Height of a wall top over the ground, in view units. </summary>
        public const float WallHeight = 1f;

        /// <summary> Seconds between two resource-gathering effects of the same building. </summary>
        public const float ResourceGiveEffectDeltaTime = 0.3f;

        public static readonly Color UiIndicatorGreenColor = new Color32(0x6E, 0xC8, 0x2D, 0xFF);
        public static readonly Color UiIndicatorYellowColor = new Color32(0xF0, 0xC8, 0x28, 0xFF);
        public static readonly Color UiIndicatorGrayColor = new Color32(0x8C, 0x8C, 0x8C, 0xFF);

        public static readonly Color UiGradientGreenColor = new Color32(0xB4, 0xE6, 0x82, 0xFF);
        public static readonly Color UiGradientYellowColor = new Color32(0xF5, 0xDC, 0x78, 0xFF);
        public static readonly Color UiGradientLightBeigeColor = new Color32(0xF5, 0xEB, 0xD7, 0xFF);

        public static readonly Color ChangeUpImageColor = new Color32(0x5A, 0xB4, 0x1E, 0xFF);
        public static readonly Color ChangeUpTextColor = new Color32(0x3C, 0x8C, 0x14, 0xFF);
        public static readonly Color ChangeDownImageColor = new Color32(0xD2, 0x3C, 0x28, 0xFF);
        public static readonly Color ChangeDownTextColor = new Color32(0xB4, 0x28, 0x1E, 0xFF);
        public static readonly Color NoChangesTextColor = new Color32(0x78, 0x64, 0x50, 0xFF);

        /// <summary>
        /// Where a unit stands in an army camp: infantry on the ground, air units hovering.
        /// </summary>
        public enum UnitParkingType
        {
            InfantrySmall,
            InfantryBig,
            AirSmall,
            AirBig
        }

        /// <summary>
        /// Flight, turning and parking values of one unit (or flying obstacle) at one level.
        /// Angles are in degrees, speeds per second, lengths in view units.
        /// </summary>
        public class BattleUnitConfig
        {
            public float MinY;
            public float MaxY;
            public float FlyingHeight;
            public float WiggleHeight;
            public float WiggleRotX;
            public float WiggleRotZ;
            public float Bank;
            public float JetMaxPitchAngle;
            public float JetPitchSpeed;
            public float RotateSpeed = 360f;
            public float UnitRadius = 0.5f;
            public float UnitMoveSpeed = 1f;
            public float ParkingRadius = 0.5f;
            public float CampParkingY;
            public UnitParkingType ParkingType = UnitParkingType.InfantrySmall;
            public bool PrepareForAttack;
            public bool BiggerHpBar;
            public bool CircleShadow = true;
        }

        private static readonly BattleUnitConfig DefaultUnit = new BattleUnitConfig();

        /// <summary>
        /// Per unit name, one entry per level starting at level 1; levels past the last entry use
        /// the last one.
        /// </summary>
        private static readonly Dictionary<string, BattleUnitConfig[]> Units = new Dictionary<string, BattleUnitConfig[]>();

        /// <summary>
        /// The values for the named unit at the given level; an unlisted name gets the ground-unit
        /// defaults.
        /// </summary>
        public static BattleUnitConfig GetUnitConfig(string name, int level)
        {
            BattleUnitConfig[] levels;
            if (name == null || !Units.TryGetValue(name, out levels) || levels.Length == 0)
                return DefaultUnit;
            return levels[Mathf.Clamp(level - 1, 0, levels.Length - 1)];
        }
    }
}
