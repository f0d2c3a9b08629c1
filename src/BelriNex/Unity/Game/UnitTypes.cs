using BelriNex.Model.Config;

namespace BelriNex.Unity.Game
{
    /// <summary>
    /// Unit description ids that get their own battle effects and sounds.
    /// </summary>
    public static class UnitTypes
    {
        public const int LeatherArcher = 2;
        public const int Thief = 4;
        public const int Airship = 6;
        public const int Bazooka = 7;
        public const int Healer = UnitDescription.HealerId;
        public const int Dragon = 9;
    }

    /// <summary>
    /// Spell description ids: the battle model explodes Shell and Aoe and heals with Medkit.
    /// </summary>
    public static class SpellTypes
    {
        public const int Shell = 1;
        public const int Medkit = 2;
        public const int Aoe = 3;
    }
}
