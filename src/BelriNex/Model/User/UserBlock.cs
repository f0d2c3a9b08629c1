/*
 * Ids of user data blocks, in sequence from Header at 1 to Layouts at 16.
 */
namespace BelriNex.Model.User
{
	public enum UserBlock
	{
		Header = 1,
		Resources,
		Weapons,
		Info,
		Research,
		OfflineEvents,
		Obstacles,
		PveCampaigns,
		Achievement,
		PveMap,
		Statistics,
		Payments,
		Chat,
		Quests,
		Notifications,
		Layouts,
	}
}
