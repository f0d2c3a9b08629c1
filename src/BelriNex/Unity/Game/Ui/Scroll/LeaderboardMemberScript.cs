/*
 * Shows one leaderboard row, either for a player or for a clan. ApplyContent skips rows whose
 * shown data hasn't changed since the last call. Otherwise it writes the rank, then calls SetUser
 * or SetClan according to the league type, and formats the rating. Clan details arrive later:
 * SetClan clears the fields and registers with UserLabelUpdater, which then calls
 * IUserLabel.ShowInfo. MemberId holds the shown player or clan id, which drives the highlight
 * colour and OnClanClick.
 */
using System;
using Common.Nexus;
using BelriNex.Client;
using BelriNex.Model;
using BelriNex.Model.Clan;
using BelriNex.Model.Types;
using BelriNex.Unity.Game.Ui.Home;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Scroll
{
    public class LeaderboardMemberScript : LeaderboardItemBase, IUserLabel
    {
        /// <summary>
        /// The row shown for the signed-in user, or for the user's clan, gets HighlightColor; every
        /// other row gets DefaultColor.
        /// </summary>
        public static readonly Color HighlightColor = ConfigGraphics.UiGradientGreenColor;
        public static readonly Color DefaultColor = ConfigGraphics.UiGradientLightBeigeColor;

        public ObjectId MemberId { get; private set; }

        public TextMeshProUGUI Number;
        public GameObject PlaceChangeRoot;
        public TextMeshProUGUI PlaceChangeText;
        public Image PlaceChangeImage;
        public Image ClanIcon;
        public ClanLeagueIcon ClanLeague;
        public TextMeshProUGUI ClanName;
        public UserLabelScript UserLabelScript;
        public GameObject LeagueAndLevelBlock;
        public TextMeshProUGUI Rating;
        public TextMeshProUGUI AttacksWon;
        public TextMeshProUGUI DefensesWon;
        public TextMeshProUGUI ClanMembersCount;
        public Image HighlightedImage;
        public Image CupImage;
        public Image ClanScoresImage;

        /// <summary>
        /// Last applied content, for Changed. _prevId starts at -1 and shown ranks start at 1, so
        /// the first Changed call returns before reading the unset _prevMember.
        /// </summary>
        private LeagueMember _prevMember;
        private LeagueType _prevLeagueType;
        private int _prevId = -1;

        /// <summary>
        /// Rect is set only by Init, hence the null check. When present, the LayoutElement's
        /// preferred height becomes the rect's height.
        /// </summary>
        private void OnEnable()
        {
            var layoutComponent = GetComponent<LayoutElement>();
            if (layoutComponent != null && Rect != null)
                Rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,
                    layoutComponent.preferredHeight);
        }

        /// <summary>
        /// Player rows never show a place change; the league and level block appears only on the
        /// Top board.
        /// </summary>
        public void SetUser(LeagueMember leagueMember, bool asTopUsers = false)
        {
            MemberId = leagueMember.Id;

            LeagueAndLevelBlock.SetActive(asTopUsers);

            UserLabelScript.SetUser(leagueMember.Id);
            AttacksWon.text = leagueMember.AttackVictories.ToString();
            DefensesWon.text = leagueMember.DefenceVictories.ToString();

            UserLabelScript.ShowFullInfo(true);

            if (HighlightedImage != null)
                HighlightedImage.color = MemberId == Share.Client.Auth.User
                    ? HighlightColor
                    : DefaultColor;

            if (PlaceChangeRoot != null)
                PlaceChangeRoot.SetActive(false);
        }

        /// <summary>
        /// Name, icon and member count stay blank until ShowInfo fills them. RegisterClan receives
        /// the previous MemberId before MemberId is overwritten with the clan id.
        /// </summary>
        public void SetClan(ObjectId clanId, bool asTopClans, int change)
        {
            ClanName.text = string.Empty;
            ClanIconHelper.SetImage(ClanIcon, 0);
            ClanMembersCount.text = string.Empty;

            UserLabelUpdater.Instance.RegisterClan(clanId, this, MemberId);
            MemberId = clanId;

            if (HighlightedImage != null)
                HighlightedImage.color = MemberId == Share.User.Clan
                    ? HighlightColor
                    : DefaultColor;

            // The top-clan board shows a cup; other clan boards show the scores image and the
            // place change.
            if (CupImage != null)
                CupImage.gameObject.SetActive(asTopClans);

            if (ClanScoresImage != null)
                ClanScoresImage.gameObject.SetActive(!asTopClans);

            if (PlaceChangeRoot != null)
                PlaceChangeRoot.SetActive(!asTopClans);

            if (!asTopClans)
                ShowPlaceChange(change);
        }

        /// <summary>
        /// Zero shows "=" with no arrow. A positive change rotates the arrow +90 degrees with the
        /// up colours, and a negative one rotates it -90 with the down colours, showing the
        /// absolute value. For example, -3 shows "3" with the down arrow. Unlike SetClan, this
        /// method uses PlaceChangeRoot without a null check.
        /// </summary>
        private void ShowPlaceChange(int change)
        {
            if (change == 0)
            {
                PlaceChangeImage.gameObject.SetActive(false);
                PlaceChangeText.text = "<size=22>=</size>";
                PlaceChangeText.color = ConfigGraphics.NoChangesTextColor;
                PlaceChangeText.gameObject.SetActive(true);
            }
            else
            {
                Color imageColor, textColor;
                Quaternion rotation;

                if (change > 0)
                {
                    rotation = Quaternion.Euler(0f, 0f, 90f);
                    imageColor = ConfigGraphics.ChangeUpImageColor;
                    textColor = ConfigGraphics.ChangeUpTextColor;
                }
                else
                {
                    rotation = Quaternion.Euler(0f, 0f, -90f);
                    imageColor = ConfigGraphics.ChangeDownImageColor;
                    textColor = ConfigGraphics.ChangeDownTextColor;
                }

                PlaceChangeImage.rectTransform.localRotation = rotation;
                PlaceChangeImage.color = imageColor;
                PlaceChangeText.color = textColor;
                PlaceChangeImage.gameObject.SetActive(true);

                PlaceChangeText.text = Math.Abs(change).ToString();
                PlaceChangeText.gameObject.SetActive(true);
            }

            PlaceChangeRoot.SetActive(true);
        }

        /// <summary>
        /// userInfo is ignored here. The name has its TextMeshPro tags stripped, and the count is
        /// shown against a fixed 50, for example "12/50". The league icon appears only for League
        /// above 0.
        /// </summary>
        void IUserLabel.ShowInfo(UserInfo userInfo, ClanInfo info)
        {
            ClanName.text = info.Name.RemoveTextMeshProTags();
            ClanIconHelper.SetImage(ClanIcon, info.Icon);
            ClanMembersCount.text = string.Format("{0}/{1}", info.Members, 50);

            if (ClanLeague != null)
            {
                if (info.League > 0)
                {
                    ClanLeague.gameObject.SetActive(true);
                    ClanLeague.Set(info.League);
                }
                else
                    ClanLeague.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Opens the clan info panel with MemberId, which on a player row holds the player's id.
        /// </summary>
        public void OnClanClick()
        {
            Share.PrimaryScenes.InfoAndRatings.Layer.BindPanel(PanelType.ClanInfo,
                                                               MemberId);
        }

        /// <summary>
        /// Compares the rank, the league type and the member fields this row shows.
        /// </summary>
        private bool Changed(LeaderboardItemContent content)
        {
            return _prevId != content.Index || _prevLeagueType != content.LeagueType
                   || _prevMember.Id != content.Member.Id
                   || _prevMember.AttackVictories != content.Member.AttackVictories
                   || _prevMember.DefenceVictories != content.Member.DefenceVictories
                   || _prevMember.Rating != content.Member.Rating
                   || _prevMember.ClanTopOldPlace != content.Member.ClanTopOldPlace;
        }

        protected override void ApplyContent()
        {
            // The cast assumes member content; the header content in LeaderboardScrollOptimizer
            // goes to the Header row instead.
            var content = (LeaderboardItemContent) Content;

            if (!Changed(content))
                return;

            Number.text = string.Format("{0}", content.Index);

            if (!content.LeagueType.IsClan())
                SetUser(content.Member, content.LeagueType == LeagueType.Top);
            else
            {
                // Old place minus the current rank: an old place of 5 now at rank 3 gives +2,
                // shown as a rise. An old place of 0 or less gives 0 and shows "=".
                var change = content.Member.ClanTopOldPlace > 0
                    ? content.Member.ClanTopOldPlace - content.Index
                    : 0;
                SetClan(content.Member.Id, content.LeagueType == LeagueType.ClanTop, change);
            }

            Rating.text = global::Unity.Localization.TimeUtils.ToStringWithSpaces(content.Member.Rating);

            // Stored only after a full update, so skipped calls leave the previous values in
            // place.
            _prevId = content.Index;
            _prevLeagueType = content.LeagueType;
            _prevMember = content.Member;
        }
    }
}
