/*
 * Enum of five campaign sprites, numbered 0 to 4 by position.
 */
namespace BelriNex.Unity.Game
{
    public enum PveCampaignSprite
    {
        Island,
        Factory,
        FactoryRuined,
        Lock,
        Robot,
    }
}
