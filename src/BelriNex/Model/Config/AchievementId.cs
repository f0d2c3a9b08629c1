/*
 * Achievement identifiers, numbered from 1, so no member has the value zero.
 */
namespace BelriNex.Model.Config
{
	public enum AchievementId
	{
		GoldStorage = 1,
		Obstacles,
		Units,
		Hq,
		StealGold,
		StealSteam,
		Rating,
		DestroyWall,
		DestroyHq,
		DestroyBuilder,
		WinAttack,
		WinDefence,
		DestroyMortar,
		Donate,
	}
}
