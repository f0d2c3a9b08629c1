/*
 * Enum of seven victim kinds, where Regular is the zero default.
 */
namespace BelriNex.Model.Battle
{
    public enum VictimType
    {
        Regular,
        Rich,
        Upgraded,
        Revenge,
        BotAttack,
        FakeRevenge,
        War,
    }
}
