/*
 * Feeds the vertical friend list. Init runs once: it pools the row prefab and copies the prefab
 * photo sprite into the shared default image. SetItems turns friends into numbered row contents of
 * one size and hands them to the scroller.
 */
using System.Collections.Generic;
using System.Linq;
using BelriNex.Unity.Share.Pools;
using UnityEngine;
using Unity.Utils;

namespace BelriNex.Unity.Game.Ui.Scroll
{
	public class SocialFriendsScrollOptimizer : VerticalScrollOptimizer<SocialFriendItemContent, SocialFriendScript>
	{
		public GameObject Prefab;
		public bool SizeFromPrefab;
		public Sprite DefaultImage;

		public bool UseRawSize
		{
			// The prefab size is used only when a prefab exists and SizeFromPrefab is set;
			// otherwise RawSize is used.
			get { return Prefab == null || !SizeFromPrefab; }
		}

		[HidableField("UseRawSize", false)]
		public Vector2 RawSize = new Vector2(675f, 60f);

		public override void Init()
		{
			if (Inited)
				return;

			base.Init();

			UiPool.CreatePool(Prefab, 8, null);

			var spt = Prefab.GetComponent<SocialFriendScript>();
			if (spt != null)
			{
				SocialFriendItemContent.DefaultImage = spt.Photo.sprite;
			}
		}

		public void SetItems(List<SocialFriendWithUserId> items)
		{
			var socialFriends = new List<SocialFriendItemContent>();
			if (items != null)
			{
				var size = !UseRawSize ? ItemSize(Prefab, RawSize) : RawSize;
				// Numbers start at one: the friend at i = 2 is shown as row 3.
				socialFriends.AddRange(items.Select((t, i) => new SocialFriendItemContent(t.SocialFriend, t.UserId, i + 1, size)));
			}
			// Null items give an empty list, which empties the scroll.
			SetContent(socialFriends, string.Empty);
		}

		protected override SocialFriendScript GetNewEntry()
		{
			return GetNewEntry(Prefab, 1);
		}
	}
}
