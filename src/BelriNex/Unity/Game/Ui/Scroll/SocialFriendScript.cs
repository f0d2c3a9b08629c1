/*
 * Shows one friend row: its number, names, user label and photo. ApplyContent wraps the row
 * content in a SocialFriendWithUserId and passes it to SetFriend. SetFriend takes the photo from a
 * texture the friend already has, from the static cache that all rows share, or by downloading its
 * URL in a coroutine. If the row is inactive, the download waits until OnEnable.
 */
using System.Collections;
using System.Collections.Generic;
using BelriNex.Model.Clan;
using BelriNex.Model.Types;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace BelriNex.Unity.Game.Ui.Scroll
{
	public class SocialFriendScript : RealScrollItem<SocialFriendItemContent>, IUserLabel
	{
		/// <summary>
		/// Keyed both by photo URL and by texture instance id string, so recycled rows don't
		/// rebuild sprites or download again.
		/// </summary>
		private static readonly Dictionary<string, Sprite> Url2Photo = new Dictionary<string, Sprite>();

		public TextMeshProUGUI Number;

		public Image Photo;

		public TextMeshProUGUI FirstName;

		public TextMeshProUGUI LastName;

		public UserLabelScript User;

		private SocialFriendWithUserId _friendInfo;
		private string _urlToLoad;

		public void SetFriend(SocialFriendWithUserId friendInfo)
		{
			_friendInfo = friendInfo;
			var f = _friendInfo.SocialFriend;
			FirstName.text = f.Name;
			LastName.text = f.LastName;

			User.SetUser(_friendInfo.UserId, null, null);

			Sprite photo = null;
			_urlToLoad = null;
			// Stops a download still running for this recycled row's previous friend, so it can't
			// overwrite the new photo.
			StopAllCoroutines();
			if (f.PhotoTexture != null)
			{
				if (!Url2Photo.TryGetValue(f.PhotoTexture.GetInstanceID().ToString(), out photo))
				{
					photo = CreateSprite(f.PhotoTexture);
				}
				Photo.overrideSprite = photo;
			}
			else if (string.IsNullOrEmpty(f.PhotoFullUrl) || Url2Photo.TryGetValue(f.PhotoFullUrl, out photo))
			{
				// With no URL, photo stays null, which clears the override so the base sprite
				// shows.
				Photo.overrideSprite = photo;
			}
			else
			{
				// Unity won't start a coroutine on an inactive object, so the URL is kept for
				// OnEnable.
				if (gameObject.activeInHierarchy)
					StartCoroutine(SetPhoto(f.PhotoFullUrl));
				else
					_urlToLoad = f.PhotoFullUrl;
			}
		}

		public void ShowInfo(UserInfo userInfo, ClanInfo info)
		{
			User.SetUser(_friendInfo.UserId, null, null);
		}

		public void OnEnable()
		{
			if (!string.IsNullOrEmpty(_urlToLoad))
			{
				StartCoroutine(SetPhoto(_urlToLoad));
				_urlToLoad = null;
			}
		}

		IEnumerator SetPhoto(string url)
		{
			Photo.overrideSprite = null;
			var www = new WWW(url);
			yield return www;
			var t = www.texture;
			Sprite photo;
			// A texture 16 pixels wide or less counts as a failed load. It gets DefaultImage and
			// isn't cached.
			if (string.IsNullOrEmpty(www.error) && t != null && t.width > 16)
			{
				photo = CreateSprite(t);
				Url2Photo[url] = photo;
			}
			else
			{
				Debug.LogFormat("Error load friend img, path {0}, error {1}", www.url, www.error);
				photo = SocialFriendItemContent.DefaultImage;
			}
			
			Photo.overrideSprite = photo;
		}

		private static Sprite CreateSprite(Texture2D t)
		{
			var photo = Sprite.Create(t, new Rect(0f, 0f, t.width, t.height), Vector2.zero);
			Url2Photo[t.GetInstanceID().ToString()] = photo;
			return photo;
		}

		protected override void ApplyContent()
		{
			Number.text = string.Format("{0}", Content.Index);
			// Resets the base sprite first, because SetFriend only sets overrideSprite.
			Photo.sprite = SocialFriendItemContent.DefaultImage;
			var fwo = new SocialFriendWithUserId();
			fwo.SocialFriend = Content.SosialFriend;
			fwo.UserId = Content.UserId;
			SetFriend(fwo);
		}
	}
}
