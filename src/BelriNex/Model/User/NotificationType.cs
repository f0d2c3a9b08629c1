/*
 * Notification kinds, numbered from 1, from Worker through NewSeason.
 */
namespace BelriNex.Model.User
{
	public enum NotificationType
	{
		Worker = 1,
		ArmyReady,
		Research,
		Shield,
		WeaponReady,
		Obstacle,
		NewSeason,
	}
}
