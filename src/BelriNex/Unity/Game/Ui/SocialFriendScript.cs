/*
 * Shows one friend row with first and last name, a user label and a photo. The photo is either
 * reused from a cache of sprites keyed by URL, shared by every row, or downloaded. SetFriend fills
 * the row and either reuses a cached sprite or starts a download. Update then polls that download
 * each frame and, once it finishes, caches the sprite and displays it.
 */
using BelriNex.Model.Clan;
using BelriNex.Model.User;

namespace BelriNex.Unity.Game.Ui {
    using System.Collections.Generic;

    using UnityEngine;
    using UnityEngine.UI;

    public class SocialFriendScript : MonoBehaviour, IUserLabel {
        public TMPro.TextMeshProUGUI Number;
        public Image Photo;
        public TMPro.TextMeshProUGUI FirstName;
        public TMPro.TextMeshProUGUI LastName;
        public UserLabelScript User;
        /// <summary>
        /// Static, so a photo loaded by one row is reused by all others; the shown code only adds
        /// entries.
        /// </summary>
        private static readonly Dictionary<string,Sprite> Url2Photo = new Dictionary<string, Sprite>(); 

        /// <summary>
        /// Pending download, or null when there is nothing to poll.
        /// </summary>
        private WWW _loadPhoto;
        private SocialFriendWithUserId _friendInfo;

        public void SetFriend(SocialFriendWithUserId friendInfo) {
            _friendInfo = friendInfo;

            var friend = _friendInfo.SocialFriend;

            FirstName.text = friend.Name;
            LastName.text = friend.LastName;

            User.SetUser(_friendInfo.UserId);

            // Clearing the override lets Photo.sprite show until a new download completes.
            Photo.overrideSprite = null;
            Sprite sprite;
            if (Url2Photo.TryGetValue(friend.PhotoFullUrl, out sprite)) {
                Photo.sprite = sprite;
                _loadPhoto = null;
            } else {
                // Replaces any unfinished request, so a reused row never shows the earlier
                // friend's photo.
                _loadPhoto = new WWW(friend.PhotoFullUrl);
            }
        }

        /// <summary>
        /// Ignores both arguments and re-applies the stored user id, so SetFriend must have run
        /// first.
        /// </summary>
        public void ShowInfo(UserInfo userInfo, ClanInfo info) {
            User.SetUser(_friendInfo.UserId);
        }

        public void Update() {
            if (_loadPhoto == null)
                return;

            if (_loadPhoto.isDone) {
                // Textures 16 pixels wide or narrower count as failures and are logged, not
                // cached.
                if (string.IsNullOrEmpty(_loadPhoto.error) && _loadPhoto.texture != null && _loadPhoto.texture.width > 16) {
                    var sprite = Sprite.Create(_loadPhoto.texture, new Rect(0, 0, _loadPhoto.texture.width, _loadPhoto.texture.height), new Vector2(0, 0));
                    Url2Photo[_loadPhoto.url] = sprite;
                    Photo.overrideSprite = sprite;
                } else {
                    Debug.Log("Error load friend img=" + _loadPhoto.url + " " + _loadPhoto.error);
                }
                // Cleared after either outcome; a failed URL is not cached, so the next SetFriend
                // retries it.
                _loadPhoto = null;
            }
        }
    }

    public class SocialFriendWithUserId {
        public global::Unity.Social.SocialFriend SocialFriend;
        public global::Common.Nexus.ObjectId UserId;
    }
}
