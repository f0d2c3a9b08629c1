/*
 * Enum starting at 1, so zero matches neither Info nor Battles.
 */
namespace BelriNex.Model.ClanWar
{
    public enum ClanWarBlock
    {
        Info = 1,
        Battles = 2,
    }
}
