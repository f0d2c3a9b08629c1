/*
 * Enum of four immediate kinds, where Default is the zero value.
 */
namespace BelriNex.Model.Config
{
    public enum ImmediateType
    {
        Default,
        Troops,
        Help,
        ClanReserve,
    }
}
