/*
 * Fills one clan member row from a ClanMemberContent. SetMember shows the user label, rank and the
 * donated, received and rating figures, and highlights the signed-in user. For the viewer's own
 * clan only, it colours an activity icon by the days since the latest login. The row number comes
 * from the content index.
 */
using System;
using Common.Nexus;
using Model.Types;
using BelriNex.Model.Clan;
using BelriNex.Model.Types;
using BelriNex.Unity.Client.Interfaces;
using BelriNex.Unity.Game.Ui.Home;
using TMPro;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Scroll
{
	public class ClanMemberScript : ClanScrollElementBase
	{
		public TextMeshProUGUI Number;
		public UserLabelScript UserLabelScript;
		public TextMeshProUGUI Donated;
		public TextMeshProUGUI Received;
		public TextMeshProUGUI Rating;
		public TextMeshProUGUI Rank;
		public Image ActivityIcon;

		public Image HighlightedImage;
		ClanMember _clanMember;

		public void SetMember(ObjectId clan, ClanMember clanMember)
		{
			_clanMember = clanMember;

			var info = Share.Client.Info.User.Get(_clanMember.User);
			// Cached user info that names another clan is reset, so the label is fetched again for
			// this member.
			if (info.Valid() && info.Clan != clan)
			{
				Share.Client.Info.User.Reset(_clanMember.User);
			}
			UserLabelScript.SetUser(_clanMember.User);
			UserLabelScript.ShowFullInfo(true);
			Rank.text = GetRankText(_clanMember.Rank);
			Donated.text = _clanMember.Donated.ToStringWithSpaces();
			Received.text = _clanMember.Received.ToStringWithSpaces();
			Rating.text = _clanMember.Rating.ToStringWithSpaces();
			if (HighlightedImage != null)
			{
				HighlightedImage.color = clanMember.User == Share.Client.Auth.User
					? LeaderboardMemberScript.HighlightColor
					: LeaderboardMemberScript.DefaultColor;
			}

			if (Share.User.Clan == clan)
			{
				ActivityIcon.gameObject.SetActive(true);
				var lastDate = DateTime.MinValue;
				// Finds the latest login; with no logins, lastDate stays DateTime.MinValue and the
				// icon turns gray.
				foreach (var loginTime in clanMember.Logins)
				{
					if (loginTime > lastDate)
					{
						lastDate = loginTime;
					}
				}
				var difference = (DateTime.UtcNow - lastDate).TotalDays;
				Color color;
				// Under 2 days is green, under 7 yellow, anything else gray; e.g. a last login 3.5
				// days ago gives yellow.
				if (difference < 2)
				{
					color = ConfigGraphics.UiIndicatorGreenColor;
				}
				else if (difference < 7)
				{
					color = ConfigGraphics.UiIndicatorYellowColor;
				}
				else
				{
					color = ConfigGraphics.UiIndicatorGrayColor;
				}
				ActivityIcon.color = color;
			}
			else
			{
				ActivityIcon.gameObject.SetActive(false);
			}
		}

		static string GetRankText(ClanRank rank)
		{
			// The localization key is "ClanRank." plus the enum name, e.g. a rank named X gives
			// "ClanRank.X".
			return LangUtils.Lang("ClanRank." + rank.ToString("G"));
		}

		public void OnClanMemberClick()
		{
			UserLabelMenuLayer.OpenUserMenu(UserLabelScript, _clanMember);
		}

		protected override void ApplyContent()
		{
			var item = (ClanMemberContent) Content;
			SetMember(item.ClanId, item.Member);
			Number.text = $"{item.Index}";
		}
	}
}
