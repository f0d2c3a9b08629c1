/*
 * Shows one clan row. ApplyContent passes the clan id to SetClan, which blanks the row and
 * registers it with UserLabelUpdater; ShowInfo later fills in the name, icon, league, member count
 * and war flag. A click opens that clan's info panel.
 */
using Common.Nexus;
using BelriNex.Unity.Game.Ui.Home;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Scroll
{
	public class ClanItemScript : RealScrollItem<ClanItemContent>, IUserLabel
	{
		public Image ClanIcon;
		public ClanLeagueIcon ClanLeague;
		public TextMeshProUGUI ClanName;
		public TextMeshProUGUI ClanMembersCount;
		public Image HighlightedImage;

		public GameObject ClanWarsBlock;
		
		public ObjectId MemberId { get; private set; }

		public void SetClan(ObjectId clanId)
		{
			ClanName.text = string.Empty;
			ClanIconHelper.SetImage(ClanIcon, 0);
			ClanMembersCount.text = string.Empty;
			ClanWarsBlock.SetActive(false);
			
			// The previous MemberId is passed before it is replaced, so the registration call sees
			// both the new and the old clan.
			UserLabelUpdater.Instance.RegisterClan(clanId, this, MemberId);
			MemberId = clanId;
			
			if (HighlightedImage!= null)
			{
				// Highlights the row of the user's own clan.
				HighlightedImage.color = MemberId == Share.User.Clan
					? LeaderboardMemberScript.HighlightColor
					: LeaderboardMemberScript.DefaultColor;
			}
		}

		void IUserLabel.ShowInfo(Model.Types.UserInfo userInfo, Model.Clan.ClanInfo info)
		{
			ClanName.text = info.Name;
			ClanIconHelper.SetImage(ClanIcon, info.Icon);

			if (ClanLeague != null)
			{
				// The league icon is shown only for a league above 0.
				if (info.League > 0)
				{
					ClanLeague.gameObject.SetActive(true);
					ClanLeague.Set(info.League);
				}
				else
				{
					ClanLeague.gameObject.SetActive(false);
				}
			}
			// Member count over a fixed 50, e.g. 12 members shows "12/50".
			ClanMembersCount.text = $"{info.Members}/{50}";
			ClanWarsBlock.SetActive(info.War);
		}

		public void OnClanClick()
		{
			Share.PrimaryScenes.InfoAndRatings.Layer.BindPanel(PanelType.ClanInfo, MemberId, false);
		}
		
		protected override void ApplyContent()
		{
			SetClan(Content.Clan.Id);
		}
	}
}
