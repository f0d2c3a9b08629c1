/*
 * Fills one leaderboard row, either for a player through SetUser or for a clan through SetClan,
 * and tints it when it belongs to the signed-in user or their clan. MemberId holds whichever id
 * the row was last set to, and OnClanClick opens the clan info panel with it. Clan details arrive
 * later through the explicit IUserLabel.ShowInfo, after SetClan registers the row with
 * UserLabelUpdater.
 */
using Common.Nexus;
using BelriNex.Model.Clan;
using BelriNex.Model.User;
using BelriNex.Model;
using BelriNex.Unity.Game.Ui.Home;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui
{
	public class LeaderboardMemberScript : MonoBehaviour, IUserLabel
	{
		public TMPro.TextMeshProUGUI Number;
		public Image ClanIcon;
		public TMPro.TextMeshProUGUI ClanName;
		public UserLabelScript UserLabelScript;
		public GameObject LeagueAndLevelBlock;
		public TMPro.TextMeshProUGUI Rating;
		public TMPro.TextMeshProUGUI AttacksWon;
		public TMPro.TextMeshProUGUI DefensesWon;
		public TMPro.TextMeshProUGUI ClanMembersCount;
		public Image HighlightedImage;

		/// <summary>
		/// Tint for the row of the signed-in user or their own clan; other rows stay white.
		/// </summary>
		public static readonly Color HighlightColor = new Color(199.0f / 255.0f, 247.0f / 255.0f, 176.0f / 255.0f);

		void IUserLabel.ShowInfo(UserInfo userInfo, ClanInfo info)
		{
			ClanName.text = info.Name;
			ClanIconHelper.SetImage(ClanIcon, info.Icon);
			// The member count is shown against a fixed cap of 50.
			ClanMembersCount.text = string.Format("{0}/{1}", info.Members, 50);
		}

		public ObjectId MemberId { get; private set; }

		public void SetUser(LeagueMember leagueMember, bool asTopUsers = false)
		{
			MemberId = leagueMember.Id;
			// The league and level block shows only in top-users mode.
			LeagueAndLevelBlock.SetActive(asTopUsers);

			UserLabelScript.SetUser(leagueMember.Id);
			AttacksWon.text = leagueMember.AttackVictories.ToString();
			DefensesWon.text = leagueMember.DefenceVictories.ToString();
			UserLabelScript.ShowFullInfo(true);
			// HighlightedImage may be left unassigned, so the tint is skipped then.
			if (HighlightedImage != null)
				HighlightedImage.color = MemberId == Share.Client.Auth.User ? HighlightColor : Color.white;
		}

		public void SetClan(ObjectId clanId)
		{
			// Clears the old clan details so they don't show until ShowInfo fills them in.
			ClanName.text = string.Empty;
			ClanIconHelper.SetImage(ClanIcon, 0);
			ClanMembersCount.text = string.Empty;

			// Registers with the id from before this call, so this line must stay ahead of the
			// overwrite below.
			UserLabelUpdater.Instance.RegisterClan(clanId, this, MemberId);
			MemberId = clanId;

			if (HighlightedImage != null)
				HighlightedImage.color = MemberId == Share.User.Clan ? HighlightColor : Color.white;
		}

		public void OnClanClick()
		{
			// After SetClan, MemberId holds the clan id; after SetUser it holds the player id.
			Share.PrimaryScenes.InfoAndRatings.Layer.BindPanel(PanelType.ClanInfo, MemberId, false);
		}
	}
}
