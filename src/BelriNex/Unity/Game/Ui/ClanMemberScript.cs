/*
 * Fills one clan member row: the user label, the localized rank, the donated, received and rating
 * figures, and a highlight when the row belongs to the signed-in user. SetMember stores the
 * member, so it must run before OnClanMemberClick, which hands that stored member to the user
 * menu.
 */
using Common.Nexus;
using Model.Types;
using BelriNex.Model.Clan;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Ui.Home;
using TMPro;
using Unity.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui
{
	public class ClanMemberScript : MonoBehaviour
	{
		public TextMeshProUGUI  Number;
		public UserLabelScript  UserLabelScript;
		public TextMeshProUGUI  Donated;
		public TextMeshProUGUI  Received;
		public TextMeshProUGUI  Rating;
		public TextMeshProUGUI  Rank;
		
		private ClanMember _clanMember;
		
		public  Image HighlightedImage;
		
		public void SetMember(ObjectId clan, ClanMember clanMember)
		{
			_clanMember = clanMember;
			UserInfo userInfo = Share.Client.Info.User.Get(_clanMember.User, false);
			
			// When the cached user info is valid but names a clan other than the one being listed,
			// that user's cached entry is reset.
			if (userInfo.Valid() && userInfo.Clan != clan)
				Share.Client.Info.User.Reset(_clanMember.User);
			
			UserLabelScript.SetUser(_clanMember.User);
			UserLabelScript.ShowFullInfo(true);
			Rank.text = GetRankText(_clanMember.Rank);
			Donated.text = _clanMember.Donated.ToStringWithSpaces();
			Received.text = _clanMember.Received.ToStringWithSpaces();
			Rating.text = _clanMember.Rating.ToStringWithSpaces();

			// Non-matching rows are set back to white, so a reused panel does not keep an earlier
			// highlight.
			HighlightedImage.color = clanMember.User == Share.Client.Auth.User ? LeaderboardMemberScript.HighlightColor : Color.white;
		}
		
		public void OnClanMemberClick()
		{
			UserLabelMenuLayer.OpenUserMenu(UserLabelScript, _clanMember);
		}
		
		private static string GetRankText(ClanRank rank)
		{
			// Format "G" gives the enum member's name, so the lookup key is "ClanRank." followed
			// by that name.
			return LangUtils.Lang("ClanRank." + rank.ToString("G"));
		}
	}
}
