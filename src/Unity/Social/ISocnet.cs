using System;

namespace Unity.Social
{
	/// <summary>
	/// The social network the game is embedded in: the player's identity there, wall posts,
	/// invitations, group membership, friends and payments.
	/// </summary>
	public interface ISocnet
	{
		SocnetPlatform Type { get; }

		/// <summary> True once the network has signed the player in. </summary>
		bool Ready { get; }
		string MySocialId { get; }
		/// <summary> The key the game server checks the player's identity with. </summary>
		string AuthKey { get; }

		bool CanWallPost { get; }
		void DoPostWall(string text, string title, string imageUrl);

		bool CanInviteFriend { get; }
		void DoInviteFriend(Action<bool> onResult);

		void IsGroupMember(string groupId, Action<bool> onResult);
		void GetFriendsInApp(Action<SocialFriend[]> onFriends);
		void BuyLot(SocialBuyLot lot, Action onSuccess, Action onError);
	}
}
