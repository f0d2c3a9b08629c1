/*
 * Shows one clan row in the ratings list. Both public Set overloads go through the private Set,
 * which registers the row with UserLabelUpdater, colours the row for own or other clans and
 * toggles the rating and no-fights parts. The ranked overload adds the place, rating and reward.
 * Name and icon arrive later through ShowInfo, and a click passes the clan id to the callback.
 */
namespace BelriNex.Unity.Game.Ui.ClanWar {
	using System;
	using global::Common.Nexus;
	using TMPro;
	using Model.Clan;
	using Model.Types;
	using global::Unity.Utils.UiGraphics;
	using global::Unity.GameEngine;
	using Images=UnityEngine.UI.Image;
	using UnityEngine;

	public class ClanWithRating : MonoBehaviour, IUserLabel {
		public ObjectId Clan;

		public TextMeshProUGUI Name;
		public TextMeshProUGUI Rating;
		public TextMeshProUGUI Reward;
		public TextMeshProUGUI Place12;
		public TextMeshProUGUI Place34;

		public Images Highlight;
		public Images Icon;
		public ClanLeagueIcon ClanLeague;

		public ImageUv1 Background;
		public Images BackgroundLine;
		public ImageUv1 ClanNameBg;

		public GameObject RatingRoot;
		public GameObject RewardRoot;
		public GameObject NoFightsRoot;

		public UiButtonEventListener[] ButtonEventListeners;

		Action<ObjectId> _selectClan;
		Color _bgLineColor;

		/// <summary>
		/// The reward number is followed by TextMeshPro sprite tags.
		/// </summary>
		const string RewardFormat = "{0} <sprite=\"TextImages\" name=\"gem\"> + <sprite=\"TextImages\" name=\"steam\"> + <sprite=\"TextImages\" name=\"gold\">";

		public void Set(int place, ObjectId clan, int league, int rating, int reward, Action<ObjectId> selectClan) {
			Set(clan, league, selectClan, true);

			// Places below 3 use the Place12 label and the rest use Place34. For example, 2 goes
			// to Place12 and 3 to Place34.
			var place12 = place < 3;
			var t = place12 ? Place12 : Place34;
			t.text = place.ToString();
			t.gameObject.SetActive(true);

			Rating.text = rating.ToString();
			Reward.text = string.Format(RewardFormat, reward);
		}

		public void Set(ObjectId clan, int league, Action<ObjectId> selectClan) {
			Set(clan, league, selectClan, false);
		}

		/// <summary>
		/// The name background is green for the player's own clan and yellow otherwise. The line
		/// uses the saved line colour at half alpha.
		/// </summary>
		void SetColors(bool myClan) {
			ClanNameBg.color = myClan ? ConfigGraphics.UiGradientGreenColor : ConfigGraphics.UiGradientYellowColor;
			Background.color = ConfigGraphics.UiGradientLightBeigeColor;
			BackgroundLine.color = ColorUtils.ChangeAlpha(_bgLineColor, 0.5f);

			for (var i = 0; i < ButtonEventListeners.Length; ++i) {
				ButtonEventListeners[i].UpdateColor();
			}
		}

		void Set(ObjectId clan, int league, Action<ObjectId> selectClan, bool hasFights) {
			_selectClan = selectClan;
			// RegisterClan receives the new clan and the old Clan value, which is overwritten only
			// afterwards.
			UserLabelUpdater.Instance.RegisterClan(clan, this, Clan);
			Clan = clan;
			_bgLineColor = BackgroundLine.color;
			SetColors(clan == Share.Client.User.Clan);
			Place12.gameObject.SetActive(false);
			Place34.gameObject.SetActive(false);
			RatingRoot.SetActive(hasFights);
			RewardRoot.SetActive(hasFights);
			NoFightsRoot.SetActive(!hasFights);
			SetLeague(league);
		}

		public void ChangeSelectState(bool value) {
			SetColors(Clan==Share.Client.User.Clan);
			Highlight.gameObject.SetActive(value);
		}

		public void ShowInfo(UserInfo userInfo, ClanInfo info) {
			Name.text = info.Name;
			Home.ClanIconHelper.SetImage(Icon, info.Icon);
		}

		/// <summary>
		/// A league of 0 or less hides the icon. If ClanLeague is not assigned, this step is
		/// skipped.
		/// </summary>
		void SetLeague(int league) {
			if (ClanLeague != null) {
				if (league > 0) {
					ClanLeague.gameObject.SetActive(true);
					ClanLeague.Set(league);
				} else {
					ClanLeague.gameObject.SetActive(false);
				}
			}
		}

		public void OnClick() {
			if (_selectClan != null) {
				_selectClan(Clan);
			}
		}
	}
}
