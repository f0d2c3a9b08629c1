/*
 * Enum of arrow kinds, where None is the zero default.
 */
namespace BelriNex.Unity.Game
{
    public enum NoobsArrowType
    {
        None,

        Build,
        Upgrade,
        MakeArmy,
        Battle,
        Pvp,
        Pve,
        ZorgsWave,
        RemoveFlyer,
    }
}
