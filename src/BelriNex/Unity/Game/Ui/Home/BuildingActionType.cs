/*
 * Actions offered for a building, with explicit values 0 to 19, passed to BuildingAction handlers.
 */
namespace BelriNex.Unity.Game.Ui.Home
{
	public enum BuildingActionType
	{
		Info = 0,
		Cancel = 1,
		Build = 2,
		SelectLine = 3,
		RotateLine = 4,
		Immediate = 5,
		Upgrade = 6,
		Downgrade = 7,
		Collect = 8,
		Produce = 9,
		Research = 10,
		RemoveObstacle = 11,
		RemoveFlyingObstacle = 12,
		Boost = 13,
		BoostAll = 14,
		GotoPve = 15,
		Reload = 16,
		ReloadAll = 17,
		MyClan = 18,
		RequestTroops = 19,
	}
}
