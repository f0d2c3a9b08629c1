/*
 * A delegate type that receives one BuildingActionType.
 */
using BelriNex.Model.User;

namespace BelriNex.Unity.Game.Ui.Home
{
	public delegate void BuildingAction(BuildingActionType action);
}
