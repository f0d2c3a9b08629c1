/*
 * Reasons attached to resource changes, numbered from 1 with no gaps despite the blank lines, so
 * Collect is 12, BuyGems is 26 and Admin is 27.
 */
namespace BelriNex.Model.User
{
	public enum ResourceChangeReason
	{
		Build = 1,
		CancelBuild,
		Stolen,
		LeagueBonus,
		RemoveObstacle,
		Achievement,
		BuyResource,
		BuyShield,
		Upgrade,
		Attack,
		Boost,

		Collect,
		Produce,
		Dequeue,
		ReloadTrap,
		Research,
		ImmediateBuild,
		ImmediateComplete,
		CreateClan,
		CollectGraves,
		ImmediateSail,
		RequestHelp,
		Robbed,
		CancelRemoveObstacle,
		Pve,

		BuyGems,

		Admin,
	}
}
