/*
 * Enum of seven expand modes, where None is the zero default.
 */
namespace BelriNex.Model.BattleBots.SpawnPoints
{
    public enum ExpandType
    {
        None,
        Wide,
        Shifted,
        Far,
        FarSameTarget,
        Middle,
        MiddleFar,
    }
}
