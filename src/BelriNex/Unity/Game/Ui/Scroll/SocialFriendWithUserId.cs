/*
 * Pairs a social friend with the user id that labels them in friend rows.
 */
using Common.Nexus;
using Unity.Social;

namespace BelriNex.Unity.Game.Ui.Scroll
{
	public class SocialFriendWithUserId
	{
		public SocialFriend SocialFriend;
		public ObjectId UserId;
		public int Rating;
	}
}
