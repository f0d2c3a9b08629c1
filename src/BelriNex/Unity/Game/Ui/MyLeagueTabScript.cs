/*
 * Fills the league tab in one of three modes, chosen in Set from the user's state: a notice of an
 * unseen league change, a league-levels panel for a user in league 0, or the my-league panel. In
 * the my-league mode, Set only turns the panel on and asks the client for league data;
 * ShowMyLeague fills the panel from a League value. Every method reads league names, rating bounds
 * and rewards from Share.ConfigCity.Raid.Leagues, indexed by league number. The info and back
 * buttons switch between the my-league and levels panels.
 */
using System;
using System.Linq;
using Common.Nexus;
using BelriNex.Model;
using BelriNex.Model.Config;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui
{
	public class MyLeagueTabScript : MonoBehaviour
	{
		//League change message panel
		public GameObject LeagueChangedPanel;
		//League info panel
		public GameObject LeaguesLevelsPanel;
		public GameObject MyLeaguePanel;
		public LeagueIcon LeagueIcon;
		public TMPro.TextMeshProUGUI LeagueName;
		public TMPro.TextMeshProUGUI BonusGold;
		public TMPro.TextMeshProUGUI BonusSteam;


		public TMPro.TextMeshProUGUI MainText;

		public TMPro.TextMeshProUGUI BronzeLeagueRating;
		public TMPro.TextMeshProUGUI SilverLeagueRating;
		public TMPro.TextMeshProUGUI GoldLeagueRating;
		public TMPro.TextMeshProUGUI SuperLeagueRating;

		public GameObject BackButton;

		//my league panel
		public LeagueIcon MyLeagueIcon;
		public TMPro.TextMeshProUGUI MyLeagueName;
		public TMPro.TextMeshProUGUI MyLeagueRange;
		public TMPro.TextMeshProUGUI SeasonEnds;
		public TMPro.TextMeshProUGUI MyLeagueBunusGold;
		public TMPro.TextMeshProUGUI MyLeagueBunusSteam;

		public TMPro.TextMeshProUGUI NextLeagueName;
		public LeagueIcon NextLeagueIcon;
		public TMPro.TextMeshProUGUI NextLeagueBonusGold;
		public TMPro.TextMeshProUGUI NextLeagueBonusSteam;

		public Transform LeaguesPassedContent;
		public GameObject PassedLeaguePrefab;

		public LeaderboardScrollOptimizer MyLeagueScrollOptimizer;

		public void Set()
		{
			// Every child panel is hidden first, so only the panel picked below ends up visible.
			foreach (Transform child in gameObject.transform)
				child.gameObject.SetActive(false);
            var config = Share.ConfigCity.Raid;
            // The lowest league's Max is the rating needed to leave league 0 and picks the text
            // shown in the league-0 branch.
            var minLeagueRating = config.Leagues[0].Max;
			//new
			if (Share.User.UnseenLeagueChange)
			{
                string name = Lang.Instance.TryGetText("League.Name", config.Leagues[Share.User.League].Name);
				LeagueIcon.SetLeague(Share.User.League);
				LeagueName.text = LangUtils.Lang("Leaderboard.MyLeague.League", name);
				// One reward value is formatted once and shown in both the gold and the steam
				// label.
				var ts = TimeUtils.ToStringWithSpaces(config.Leagues[Share.User.League].Reward);
				BonusGold.text = BonusSteam.text = ts;
				LeagueChangedPanel.SetActive(true);
				gameObject.SetActive(true);
				return;
			}

			//0 league
			if (Share.User.League == 0)
			{
				// For example, with Leagues[0].Max = 500, a rating of 620 gets the attack text,
				// while a rating of 300 gets the low-rating text with 500 filled in.
				var text = Share.User.Rating >= minLeagueRating ?
					LangUtils.Lang("Leaderboard.MyLeague.LeaguesLevelsAttackEnemy") :
					LangUtils.Lang("Leaderboard.MyLeague.LeaguesLevelsLowRating", minLeagueRating);
				FillLeaguesLevelsPanel(text);
				// The back button is hidden because in this mode there is no my-league panel to go
				// back to.
				BackButton.SetActive(false);
				LeaguesLevelsPanel.SetActive(true);
				gameObject.SetActive(true);
				return;
			}

			//any league
			MyLeaguePanel.SetActive(true);
			// The panel's content is not filled here; ShowMyLeague fills it.
			Share.Client.League.RequestMyLeague();
		}

		public void ShowMyLeague(League league)
		{
			var curLeague = Share.User.League;
			var nextLeague = Share.User.League + 1;
            var config = Share.ConfigCity.Raid;
            // The next league is clamped to the last config entry, so the top league shows itself
            // as next; with 10 leagues, league 9 gives min(10, 9) = 9.
            int check = Math.Min(nextLeague, config.Leagues.Length - 1);
            var curName = Lang.Instance.TryGetText("League.Name", config.Leagues[curLeague].Name);

			MyLeagueIcon.SetLeague(curLeague);
			MyLeagueName.text = curName;
			// The lower bound is the previous league's Max, so curLeague must be at least 1 here.
			MyLeagueRange.text = string.Format("{0} - {1}", config.Leagues[curLeague - 1].Max, config.Leagues[curLeague].Max);
			// The remaining time is the season end for the city's current time minus the current
			// UTC time.
			SeasonEnds.text = LangUtils.Lang("Leaderboard.MyLeague.SeasonEnds", TimeUtils.ToUiString(League.SeasonEnd(Share.City.Now) - DateTime.UtcNow));
			var ts = TimeUtils.ToStringWithSpaces(config.Leagues[curLeague].Reward);
			MyLeagueBunusGold.text = MyLeagueBunusSteam.text = ts;

			NextLeagueIcon.SetLeague(check);
			NextLeagueName.text = Lang.Instance.TryGetText("League.Name", Share.ConfigCity.Raid.Leagues[check].Name);
			ts = TimeUtils.ToStringWithSpaces(Share.ConfigCity.Raid.Leagues[check].Reward);
			NextLeagueBonusGold.text = NextLeagueBonusSteam.text = ts;

			// The child count is taken once, so existing children are reused first and new prefabs
			// are made only past that count.
			var childCount = LeaguesPassedContent.childCount;
			for (int i = 0; i < childCount; i++)
				LeaguesPassedContent.GetChild(i).gameObject.SetActive(false);

			// Lists the leagues below the current one, excluding league 0; for curLeague 4, lvl
			// runs 3, 2, 1 and maps to children 0, 1, 2.
			for (var lvl = curLeague - 1; lvl > 0; lvl--)
			{
				var n = curLeague - lvl - 1;
				GameObject o;
				if (n < childCount)
				{
					o = LeaguesPassedContent.GetChild(n).gameObject;
					o.SetActive(true);
				}
				else
				{
					o = Instantiate(PassedLeaguePrefab);
					o.transform.SetParent(LeaguesPassedContent);
				}
				o.FindRecursive("LeagueName").GetComponent<TMPro.TextMeshProUGUI>().text = Lang.Instance.TryGetText("League.Name", Share.ConfigCity.Raid.Leagues[lvl].Name);
				o.FindComponentRecursive<LeagueIcon>().SetLeague(lvl);
			}

			// The League entries are handed to the scroll optimizer as a regular leaderboard.
			MyLeagueScrollOptimizer.SetItems(league.ToList(), LeagueType.Regular);
		}

		public void OnLeagueChangedOk()
		{
			// Acknowledging the change rebinds the leaderboard panel.
			Share.PrimaryScenes.InfoAndRatings.Layer.BindPanel(Home.PanelType.Leaderboard, ObjectId.None, true);
		}

		public void OnInfoButtonClick()
		{
			MyLeaguePanel.SetActive(false);
			// The same levels panel as in league 0 is reused, but with the info text and a back
			// button.
			FillLeaguesLevelsPanel(LangUtils.Lang("Leaderboard.MyLeague.LeaguesLevelsInfo"));
			BackButton.SetActive(true);
			LeaguesLevelsPanel.SetActive(true);
		}

		public void OnLeaguesLevelsBackButton()
		{
			MyLeaguePanel.SetActive(true);
			LeaguesLevelsPanel.SetActive(false);
		}

		void FillLeaguesLevelsPanel(string mainPanelText)
		{
            var config = Share.ConfigCity.Raid;
			// Indices 0, 3, 6 and 9 are fixed, so the config needs at least 10 leagues; each label
			// shows that league's Max followed by "+".
			BronzeLeagueRating.text = string.Format("{0}+", config.Leagues[0].Max);
			SilverLeagueRating.text = string.Format("{0}+", config.Leagues[3].Max);
			GoldLeagueRating.text = string.Format("{0}+", config.Leagues[6].Max);
			SuperLeagueRating.text = string.Format("{0}+", config.Leagues[9].Max);

			MainText.text = mainPanelText;
		}
	}
}
