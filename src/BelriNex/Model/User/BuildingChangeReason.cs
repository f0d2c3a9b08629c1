/*
 * Reasons a building changed, from Constructed at zero to TriggeredTrap.
 */
namespace BelriNex.Model.User
{
	public enum BuildingChangeReason
	{
		Constructed,
		ConstructionCancelled,
		ConstructionStarted,
		HqLevelUp,
		Reloaded,
		Boosted,
		TriggeredTrap,
	}
}
