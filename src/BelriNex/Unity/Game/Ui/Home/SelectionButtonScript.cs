/*
 * Controls one action button in the selection panel: its icon, cost, labels and countdown timer.
 * SetButton restores the normal clickable layout, and SetBoosted swaps it for a non-clickable
 * countdown. SetRequest shows a gem cost and a countdown only when cost is above zero. Timers
 * started here are given the home scene's UpdateSelected as their action. SetEnabled dims the icon
 * and label to half alpha.
 */
using System;
using TMPro;
using Common.Nexus;
using BelriNex.Model.Types;
using BelriNex.Unity.Game.Common;
using Unity.Localization;
using UnityEngine;
using UnityEngine.UI;
using Unity.Utils;

namespace BelriNex.Unity.Game.Ui.Home {
	public class SelectionButtonScript: MonoBehaviour {
		public Image Icon;
		public Button Button;
		public ResourceAmount Cost;

		public TextMeshProUGUI Label;
		public TextMeshProUGUI Label2;
		public TextMeshProUGUI ButtonTime;
		public GameObject TimeLeftLabel;

		public CountDownTimerScript CountDownTimer;
		public GameObject TutorialArrow;

		/// <summary>
		/// Starts true, so a first SetEnabled(true) changes nothing, not even Button.interactable.
		/// </summary>
		private bool _enabled = true;

		public void CheckCost() {
			if (Cost != null) {
				Cost.DoCheckEnough();
			}
		}

		public void SetBoostTime(TimeSpan value) {
			ButtonTime.text = TimeUtils.ToUiString(value, string.Empty, false, false);
		}

		public void SetBoosted(DateTime end) {
			Button.interactable = false;
			Cost.gameObject.SetActive(false);
			Label.gameObject.SetActive(false);
			ButtonTime.gameObject.SetActive(false);
			TimeLeftLabel.SetActive(true);
			CountDownTimer.gameObject.SetActive(true);

			// Set, SetAction and Start are chained, so the timer has its end time and action
			// before it runs.
			CountDownTimer.Set(end).SetAction(Share.PrimaryScenes.HomeScene.UpdateSelected).Start();
		}

		public void SetButton() {
			Button.interactable = true;
			Cost.gameObject.SetActive(true);
			Label.gameObject.SetActive(true);
			ButtonTime.gameObject.SetActive(true);
			TimeLeftLabel.SetActive(false);
			CountDownTimer.gameObject.SetActive(false);
			// The timer is stopped as well as hidden, so it no longer counts toward the old end
			// time.
			CountDownTimer.Stop(false);
		}

		public void SetRequest(int cost, DateTime end) {
			if (cost > 0) {
				Cost.gameObject.SetActive(true);
				CountDownTimer.gameObject.SetActive(true);
				// Half-transparent icon while a request is pending, the same colour SetEnabled
				// uses for disabled.
				Icon.color = new Color(1.0f, 1.0f, 1.0f, 0.5f);

				Cost.Set(ResourceId.Gems, cost, false);
				CountDownTimer.Set(end).SetAction(Share.PrimaryScenes.HomeScene.UpdateSelected).Start();
			}
			else {
				Cost.gameObject.SetActive(false);
				CountDownTimer.gameObject.SetActive(false);
				Icon.color = Color.white;
			}
		}

		public void SetButton(TimeSpan time, int cost) {
			// Restores the clickable layout first, so a button left in the boosted state is usable
			// before its cost and time are filled in.
			SetButton();
			Cost.Set(ResourceId.Gems, cost, false);
			SetBoostTime(time);
		}

		public void SetEnabled(bool enabled) {
			// Repeated calls with the same value are skipped.
			if (_enabled != enabled) {
				_enabled = enabled;

				Button.interactable = enabled;
				if (Icon != null) {
					Icon.color = enabled ? Color.white : new Color(1.0f, 1.0f, 1.0f, 0.5f);
				}
				if (Label != null) {
					// Only alpha changes, so the label keeps its own RGB colour.
					Label.color = Label.color.ChangeAlpha(enabled ? 1.0f : 0.5f);
				}
			}
		}
	}
}
