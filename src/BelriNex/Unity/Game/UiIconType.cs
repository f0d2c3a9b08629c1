/*
 * Icon kinds, numbered in sequence from CollectGold at zero.
 */
namespace BelriNex.Unity.Game
{
	public enum UiIconType
	{
		CollectGold = 0,
		CollectSteam,
		BuildProgressbar,
		Crowded,
		Barracks,
		Spell,
		Laboratory,
		PveShip,
		AddResource
	}
}
