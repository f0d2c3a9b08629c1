using BelriNex.Model.BattleBots;

namespace BelriNex.Unity.Game.Common
{
    /// <summary>
    /// Counts and ids the debug battle harness builds its armies with.
    /// </summary>
    public static class Consts
    {
        /// <summary>
        /// Player unit kinds, ids 1 to 9 (UnitType).
        /// </summary>
        public const int UnitCount = 9;

        /// <summary>
        /// Spells, ids 1 to 3: shell, medkit and AoE.
        /// </summary>
        public const int SpellCount = 3;

        /// <summary>
        /// Robot unit description ids, as the battle bots know them.
        /// </summary>
        public static class Robots
        {
            public const int Piranya = BotBase.Piranya;
            public const int Mehastraj = BotBase.Mehastraj;
            public const int Robopila = BotBase.Robopila;
            public const int Clipper = BotBase.Clipper;
            public const int Helicopter = BotBase.TutorialHelicopterClone;
        }
    }
}
