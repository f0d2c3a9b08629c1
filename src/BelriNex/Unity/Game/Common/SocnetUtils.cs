/*
 * Static helpers around Share.Socnet, the active social network: they check and make localized
 * wall posts with a platform-specific image, pick the platform icon from Share.PrefabLinks, open
 * the group page through a page JavaScript call, and run an asynchronous settings check whose
 * callback is kept in a static field until the response arrives. Each public member first checks
 * Share.Socnet for null.
 */
using System;
using Unity.Localization;
using Unity.Social;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Common
{
    public class SocnetUtils
    {
        //Vkontakte
        public static string GroupUrlVkontakte = "https://vk.com/examplegroup";

        public static bool CanWallPost
        {
            get
            {
                // False when no network is set, which also keeps the post methods from reaching
                // the image getters.
                return (Share.Socnet != null && Share.Socnet.CanWallPost);
            }
        }

        public static void DoPostAchievement()
        {
            if (CanWallPost)
            {
                // The image getter reads Share.Socnet.Type without its own null check, so it
                // relies on the CanWallPost guard above.
                Share.Socnet.DoPostWall(LangUtils.Lang("Socnet.WallPost.achievement_text"), LangUtils.Lang("Socnet.WallPost.achievement_title"), AchievementImgUrl);
            }
        }

        public static void DoPostPveBattleVictory()
        {
            if (CanWallPost)
            {
                Share.Socnet.DoPostWall(LangUtils.Lang("Socnet.WallPost.pve_battle_victory_text"), LangUtils.Lang("Socnet.WallPost.pve_battle_victory_title"), PveBattleCompleteImgUrl);
            }
        }

        public static Sprite SocnetIcon
        {
            get
            {
                if (Share.Socnet == null)
                    return null;

                // Platforms without a case get null, as with no network.
                switch (Share.Socnet.Type)
                {
                    case SocnetPlatform.Vkontakte:
                        return Share.PrefabLinks.SocnetVkIcon;

                    case SocnetPlatform.MailRu:
                        return Share.PrefabLinks.SocnetMailruIcon;

                    case SocnetPlatform.Odnoklassniki:
                        return Share.PrefabLinks.SocnetOdnoklassnikiIcon;

                    case SocnetPlatform.Facebook:
                        return Share.PrefabLinks.SocnetFacebookIcon;
                }

                return null;
            }
        }

        //Navigate to group
        public static void NavigateToGroup()
        {
            string url = GroupUrl;
            if (string.IsNullOrEmpty(url))
                return;

            // Calls window.open in the hosting web page; only Vkontakte has a URL, so other
            // platforms return before this.
            Application.ExternalCall("window.open", url);
        }

        public static string GroupUrl
        {
            get
            {
                if (Share.Socnet != null)
                {
                    switch (Share.Socnet.Type)
                    {
                        case SocnetPlatform.Vkontakte:
                            return GroupUrlVkontakte;
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Holds the callback while a Vkontakte request is pending; a second check before the
        /// response replaces it, and only the latest callback is invoked.
        /// </summary>
        static Action<bool> _settingsQuestCompletedResponce;

        //Check for quest completed
        public static void CheckForSocnetSettingsQuestCompleted(Action<bool> response)
        {
            if (Share.Socnet == null)
            {
                response(false);
                return;
            }

            // Stored before the request so VkSettingsResponse can find it.
            _settingsQuestCompletedResponce = response;

            switch (Share.Socnet.Type)
            {
                case SocnetPlatform.Vkontakte:
                    ((VkontakteManager)Share.Socnet).GetUserSettings(VkSettingsResponse);
                    break;

                default:
                    // Cleared before invoking so a callback that starts a new check does not have
                    // its new callback wiped afterwards.
                    var responceAction = _settingsQuestCompletedResponce;
                    _settingsQuestCompletedResponce = null;
                    responceAction(false);
                    break;
            }
        }

        static void VkSettingsResponse(int permissions)
        {
            // Responses with no pending callback are ignored.
            if (_settingsQuestCompletedResponce == null)
                return;

            // True only when all four bits are set; e.g. 1283 = 1 + 2 + 256 + 1024 gives true,
            // while 1027 lacks 256 and gives false.
            bool hasPhotos = ((permissions & 1) != 0);
            bool hasGroup = ((permissions & 2) != 0);
            bool hasWall = ((permissions & 256) != 0);
            bool hasWallYESET = ((permissions & 1024) != 0);

            var responceAction = _settingsQuestCompletedResponce;
            _settingsQuestCompletedResponce = null;

            responceAction(hasPhotos
                           && hasGroup
                           && hasWall
                           && hasWallYESET);
        }

        static string AchievementImgUrl
        {
            get
            {
                // MailRu, Facebook and unlisted platforms fall through to null.
                switch (Share.Socnet.Type)
                {
                    case SocnetPlatform.Vkontakte:
                        return "photo-000000000_000000000";

                    case SocnetPlatform.MailRu:
                        break;

                    case SocnetPlatform.Odnoklassniki:
                        return "https://images.example/mobile/socnet/Game_Odnoklassniki_492x364.jpg";

                    case SocnetPlatform.Facebook:
                        break;
                }

                return null;
            }
        }

        static string PveBattleCompleteImgUrl
        {
            get
            {
                return AchievementImgUrl;
            }
        }
    }
}
