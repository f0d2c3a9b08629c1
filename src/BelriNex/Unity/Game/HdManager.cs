using System;
using UnityEngine;

namespace BelriNex.Unity.Game
{
    /// <summary>
    /// Chooses SD or HD detail from the frame rate measured at home and keeps the choice in
    /// PlayerPrefs. An unset setting reads as Sd, so a device starts in SD until it shows it is
    /// fast enough.
    /// </summary>
    public static class HdManager
    {
        private const string SettingKey = "GraphicsSettings";

        /// <summary>
        /// HD is switched off when the measured fps falls below this.
        /// </summary>
        public const int SdBelowFps = 25;

        /// <summary>
        /// SD is switched to HD when the measured fps reaches this. The gap to SdBelowFps keeps a
        /// device near one bound from switching back and forth.
        /// </summary>
        public const int HdFromFps = 45;

        /// <summary>
        /// Raised with the new value and whether the player chose it (false for a switch made
        /// from the measured fps).
        /// </summary>
        public static event Action<bool, bool> HdChanged;

        public static bool Hd
        {
            get { return (ClientGraphicsSettings)PlayerPrefs.GetInt(SettingKey) == ClientGraphicsSettings.Hd; }
        }

        /// <summary>
        /// Takes a measured home fps and switches the detail when it is out of the current
        /// setting's range.
        /// </summary>
        public static void Fps(int fps)
        {
            if (Hd && fps < SdBelowFps)
                Set(false, false);
            else if (!Hd && fps >= HdFromFps)
                Set(true, false);
        }

        private static void Set(bool hd, bool manual)
        {
            PlayerPrefs.SetInt(SettingKey, (int)(hd ? ClientGraphicsSettings.Hd : ClientGraphicsSettings.Sd));
            var handler = HdChanged;
            if (handler != null)
                handler(hd, manual);
        }
    }
}
