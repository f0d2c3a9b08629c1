/*
 * Internal enum of tip kinds, where None is the zero default.
 */
namespace BelriNex.Unity.Game.Ui
{
    internal enum TipType
    {
        None,
        Constructing,
        Upgrading,
        New,
    }
}
