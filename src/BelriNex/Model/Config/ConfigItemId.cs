/*
 * Identifies a section of the game config, passed to ICityItem.ConfigUpdated.
 */
namespace BelriNex.Model.Config
{
	public enum ConfigItemId
	{
		Building,
		Unit,
		Shop,
		Misc,
		Raid,
		Research,
		Spell,
		Obstacle,
		Pve,
		Achievement,
		Quest,
		Campaign,
	}
}
