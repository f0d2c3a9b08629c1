// Plain stand-in for the VKontakte web SDK bridge: the player is never signed in, nothing is posted and payments fail.
using System;

namespace Unity.Social
{
	public class VkontakteManager : ISocnet
	{
		public SocnetPlatform Type { get { return SocnetPlatform.Vkontakte; } }

		public bool Ready { get { return false; } }
		public string MySocialId { get { return null; } }
		public string AuthKey { get { return null; } }

		public bool CanWallPost { get { return false; } }

		public void DoPostWall(string text, string title, string imageUrl)
		{
		}

		public bool CanInviteFriend { get { return false; } }

		public void DoInviteFriend(Action<bool> onResult)
		{
			if (onResult != null)
				onResult(false);
		}

		public void IsGroupMember(string groupId, Action<bool> onResult)
		{
			onResult(false);
		}

		public void GetFriendsInApp(Action<SocialFriend[]> onFriends)
		{
			onFriends(new SocialFriend[0]);
		}

		public void BuyLot(SocialBuyLot lot, Action onSuccess, Action onError)
		{
			onError();
		}

		/// <summary>
		/// The player's application permission bits; none are granted.
		/// </summary>
		public void GetUserSettings(Action<int> onPermissions)
		{
			onPermissions(0);
		}
	}
}
