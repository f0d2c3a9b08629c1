/*
 * Internal enum of three sizes, running from Small as 0 to Huge as 2.
 */
namespace BelriNex.Unity.Game.UserScenes.ArmyCamp
{
    internal enum UnitSize
    {
        Small,
        Big,
        Huge,
    }
}
