/*
 * Holds one friend row's data for the scroll list: the social friend, their user id, a one-based
 * display number and the row size.
 */
using Common.Nexus;
using UnityEngine;
using Unity.Social;

namespace BelriNex.Unity.Game.Ui.Scroll
{
	public class SocialFriendItemContent : IScrollItemContent
	{
		/// <summary>
		/// Fallback photo shared by every row. The optimizer's Init sets it from the prefab photo
		/// sprite, and failed downloads fall back to it.
		/// </summary>
		public static Sprite DefaultImage;
		
		public SocialFriendItemContent(SocialFriend socialFriend, ObjectId userId, int id, Vector2 size)
		{
			SosialFriend = socialFriend;
			UserId = userId;
			Index = id;
			Size = size;
		}

		public SocialFriend SosialFriend { get; private set; }
		public ObjectId UserId { get; private set; }

		public int Index { get; private set; }
		public Vector2 Size { get; private set; }
	}
}
