using UnityEngine;

namespace BelriNex.Unity.Game.Ui
{
    /// <summary>
    /// Tints shared by buttons and slots: normal, inactive (greyed out) and unavailable (darker).
    /// </summary>
    public static class ClientUtils
    {
        public static readonly Color ColorNormal = Color.white;
        public static readonly Color ColorInactive = new Color(0.6f, 0.6f, 0.6f, 1f);
        public static readonly Color ColorAnavilable = new Color(0.4f, 0.4f, 0.4f, 1f);
    }
}
