/*
 * Enum numbered 1 to 5, so zero matches no member.
 */
namespace BelriNex.Model.Pve
{
    public enum PvePlayEvent
    {
        Explored = 1,
        CampaignFound = 2,
        HoldFull = 3,
        Returned = 4,
        Idle = 5,
    }
}
