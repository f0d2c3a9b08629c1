/*
 * Internal enum of unit roles, where None is the zero default.
 */
namespace BelriNex.Model.BattleBots
{
    internal enum UnitRole
    {
        None,
        TowerAtacker,
        ResourceStealer,
        TowerAtackerAir,
        WallAtacker,
    }
}
