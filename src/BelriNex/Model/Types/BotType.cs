/*
 * Enum of bot kinds, where None is the zero default.
 */
namespace BelriNex.Model.Types
{
    public enum BotType
    {
        None,
        Robot,
        Destroyer,
        Stealer,
    }
}
