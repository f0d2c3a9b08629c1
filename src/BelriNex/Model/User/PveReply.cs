/*
 * Result codes for PvE commands: Success, also named Ok, is zero, and the other values are refusal
 * reasons.
 */
namespace BelriNex.Model.User
{
	public enum PveReply
	{
		Success = 0,
		Ok = Success,
		NotRevealed,
		InvalidMove,
		CrossIsle,
		NotExplored,
		SelfCross,
		NotExist,
		NotAvailable,
		Returning,
		StorageFilled,
		NotHome,
		NoUnits,
		NoRoom,
		Sailing,
		TooFar,
		NoResources,
	}
}
