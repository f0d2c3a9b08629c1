namespace BelriNex.Unity.Game.Common
{
    /// <summary>
    /// Player unit description ids, named as the debug battle harness names them.
    /// </summary>
    public enum UnitType
    {
        Melee = 1,
        Archer = 2,
        Giant = 3,
        Thief = 4,
        Kami = 5,
        Air = 6,
        Giro = 7,
        Healer = 8,
        Dragon = 9,
    }
}
