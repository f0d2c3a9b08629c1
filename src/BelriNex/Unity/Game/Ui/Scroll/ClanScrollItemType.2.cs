/*
 * Enum of clan scroll item kinds, where None is zero.
 */
namespace BelriNex.Unity.Game.Ui.Scroll
{
    public enum ClanScrollItemType
    {
        None,
        Title,
        Buttons,
    }
}
