/*
 * Weapon panel states, from Active at zero to HighPrice at three.
 */
namespace BelriNex.Unity.Game.Ui
{
	public enum WeaponPanelState
	{
		Active = 0,
		Inactive = 1,
		Anavailable = 2,
		HighPrice = 3
	}
}
