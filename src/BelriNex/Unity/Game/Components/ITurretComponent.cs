/*
 * Exposes the int id of the last target as read-only.
 */
namespace BelriNex.Unity.Game.Components
{
    public interface ITurretComponent
    {
        int LastTargetId { get; }
    }
}
