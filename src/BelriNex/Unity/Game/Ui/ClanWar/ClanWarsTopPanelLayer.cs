/*
 * Top bar of the clan war screen. The scene supplies callbacks through Init, SetBack and
 * SetOnReserve, and the button handlers forward to them. A back action swaps the home button for
 * the back button, and a reserve action shows the reserve button. Set fills in the title, the
 * attack text and the end timer.
 */
namespace BelriNex.Unity.Game.Ui.ClanWar {
	using System;
	using Common;
	using Model.ClanWar;
	using TMPro;
	using global::Unity.GameEngine;
	using global::Unity.Localization;
	using UnityEngine;

	public class ClanWarsTopPanelLayer : UiLayerBase {
		Action _onClose;
		Action _onBack;
		Action _onRatings;
		Action _onReserve;

		public TextMeshProUGUI Title;
		public GameObject BackButton;
		public GameObject HomeButton;
		public GameObject RatingsButton;
		public GameObject ReserveButton;
		public TextMeshProUGUI AttacksText;
		public GameObject Wait;
		public GameObject ResetButton;
		public GameObject TimerPanel;
		public GameObject LeftTopInfoPanel;
		public CountDownTimerScript Timer;

		/// <summary>
		/// Starts with the home button shown and the info panel hidden. The reset button is shown
		/// only when Share.IsDebug is set.
		/// </summary>
		internal void Init(Action onClose, Action onRatings) {
			_onClose = onClose;
			_onRatings = onRatings;
			SetBack(null);
			SetInfoVisible(false);
			ResetButton.SetActive(Share.IsDebug);
		}

		public void Set(ClanWar myClanWar) {
			SetInfoVisible(true);
			Title.text = LangUtils.Lang("ClanWar.Header");
			UpdateAttacksText(myClanWar);
			Timer.Set(myClanWar.Info.End);
		}

		public void SetWait(bool visible) {
			Wait.SetActive(visible);
		}

		public void SetInfoVisible(bool visible) {
			LeftTopInfoPanel.SetActive(visible);
		}

		/// <summary>
		/// Resets attacks through the debug client, then refreshes the text from the scene's
		/// current war.
		/// </summary>
		public void OnReset() {
			Share.Client.Debug.ResetClanWarAttacks();
			UpdateAttacksText(Share.PrimaryScenes.ClanWars.MyClanWar);
		}

		/// <summary>
		/// Shows the GetMyAttackCount value against a fixed 2, or the cannot-fight text when
		/// CantClanWarBecauseJustEnteredClan holds.
		/// </summary>
		void UpdateAttacksText(ClanWar clanWar) {
			AttacksText.text = !ClanWarClientUtils.CantClanWarBecauseJustEnteredClan()
				? LangUtils.Lang("ClanWar.MyAttacks", ClanWarClientUtils.GetMyAttackCount(clanWar), 2)
				: LangUtils.Lang("ClanWar.CantFightToday");
		}

		internal void SetBack(Action onBack) {
			_onBack = onBack;
			BackButton.SetActive(onBack!=null);
			HomeButton.SetActive(onBack==null);
		}

		/// <summary>
		/// Has no null check, so Init must have run before the button is pressed.
		/// </summary>
		public void OnClose() {
			_onClose();
		}

		public void OnBack() {
			if (_onBack!=null) {
				_onBack();
			}
		}

		public void OnRatings() {
			if (_onRatings != null) {
				_onRatings();
			}
		}

		public void OnReserve() {
			if (_onReserve != null) {
				_onReserve();
			}
		}

		public void SetOnReserve(Action onReserve) {
			_onReserve = onReserve;
			ReserveButton.SetActive(_onReserve!=null);
		}
	}
}
