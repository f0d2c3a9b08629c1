/*
 * Two-value enum in which Unimportant is zero and so the default.
 */
namespace BelriNex.Model.Config
{
    public enum ObstacleImportance
    {
        Unimportant,
        Important,
    }
}
