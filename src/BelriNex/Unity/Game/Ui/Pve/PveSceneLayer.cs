/*
 * Runs the heads-up layer of the PVE map scene: buttons that call the callbacks given to Init,
 * resource counters, a label with the cost to finish at once, a row of quest buttons, and tutorial
 * arrows. UpdateImmediateCost is meant to be polled; it limits itself to two refreshes a second
 * and rewrites the label only when the cost or its affordability changes. Each time the layer
 * becomes active, the quest row is matched against the PVE quests the player should see at this
 * point in the animation. Existing buttons are kept or reused where possible before new ones are
 * made. Init must run before UpdateImmediateCost, because it captures the label's normal colour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelriNex.Model.Config;
using BelriNex.Model.Pve;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Pve
{
	public class PveSceneLayer : global::Unity.GameEngine.UiLayerBase
	{
		public GameObject HomeButton;

		public GameObject StartButton;

		public GameObject StopButton;

		public GameObject FastButton;

		public GameObject UnitsPlusButton;

		public GameObject SailControls;

		public UserLabelScript User;

		public TMPro.TextMeshProUGUI ImmediateCost;

		public ResourceLayoutController Gold;

		public ResourceLayoutController Steam;

		public ResourceLayoutController Gems;

		public Transform Quests;

		public GameObject QuestButtonPrefab;

		public PveShipHoldInfo ShipInfo;

		public GameObject BackButtonTutorialArrow;

		public GameObject StartButtonTutorialArrow;

		private Action _onGoHome;

		private Action _onStart;

		private Action _onStop;

		private Action _onImmediate;

		/// <summary>
		/// Last shown cost and red state; the label is only written when one of these changes.
		/// </summary>
		private int _prevCost = -1;

		private bool _prevCostRed;

		/// <summary>
		/// Normal label colour, put back when the player can afford the cost again.
		/// </summary>
		private Color _costColor;

		/// <summary>
		/// Time.time before which UpdateImmediateCost does nothing.
		/// </summary>
		private float _nextUpdate;

		protected override bool HaveCloseAnimation
		{
			get
			{
				return false;
			}
		}

		public void Init(Action onGoHome, Action onStart, Action onStop, Action onImmediate)
		{
			_onGoHome = onGoHome;
			_onStart = onStart;
			_onStop = onStop;
			_onImmediate = onImmediate;
			_costColor = ImmediateCost.color;
			Gems.Click += GemsClick;
		}

		protected override void OnEnterSceneStack()
		{
			base.OnEnterSceneStack();
			User.SetUser(Share.Client.Auth.User);
			User.SetInteractableForUser(true);
		}
		
		private void GemsClick()
		{
			if (!QuestsUtils.InTutorial())
			{
				Share.PrimaryScenes.ShopScene.ShowTreasureCategory();
			}
		}

		public void UpdateInfo(bool showStartButton, bool showStopButton, bool showFastButton, bool showUnitsButton)
		{
			StartButton.SetActive(showStartButton);
			StopButton.SetActive(showStopButton);
			FastButton.SetActive(showFastButton);
			UnitsPlusButton.SetActive(showUnitsButton);
		}

		/// <summary>
		/// Runs only while the fast button is shown and at most every 0.5 s; called at time 3.2
		/// with _nextUpdate 3.0, it refreshes and next allows 3.7. The cost turns red only when it
		/// is strictly above the gems held: cost 50 with 40 gems is red, and cost 40 with 40 gems
		/// is not.
		/// </summary>
		public void UpdateImmediateCost()
		{
			float time = Time.time;
			if (time > _nextUpdate && FastButton.activeSelf)
			{
				_nextUpdate = time + 0.5f;
				int value = Share.User.Pve.Map.Path.ImmediateCompleteCost(true).Value;
				if (_prevCost != value)
				{
					_prevCost = value;
					ImmediateCost.text = value.ToString();
				}
				bool flag = value > Share.City.Resources.Value[ResourceId.Gems];
				if (_prevCostRed != flag)
				{
					_prevCostRed = flag;
					ImmediateCost.color = ((!flag) ? _costColor : Color.red);
				}
			}
		}

		public override void OnSceneActivated()
		{
		}

		protected override void ActiveChanged(bool value)
		{
			if (value)
			{
				UpdateQuests();
			}
		}
		
		/// <summary>
		/// Starts from the taken PVE quest ids and then replays the events the animator reports as
		/// new. A pending QuestComplete puts its quest back and a pending QuestTaken takes it out,
		/// so the row matches what the animation has reached. Quests missing from the config or not
		/// PVE are skipped.
		/// </summary>
		public List<int> CurrentQuests()
		{
			List<int> result = QuestsUtils.TakenPve().Select((Quest q) => q.Id).ToList();
			foreach (PveEvent newEvents in Share.PveAnimator.GetNewEventsAll())
			{
				if (newEvents.Content is QuestComplete)
				{
					int quest = ((QuestComplete)newEvents.Content).Quest;
					if (Share.ConfigCity.Quest[quest] != null)
					{
						if (QuestsUtils.IsPve(Share.ConfigCity.Quest[quest]))
						{
							result.Add(quest);
						}
					}
				}
				else if (newEvents.Content is QuestTaken)
				{
					int quest2 = ((QuestTaken)newEvents.Content).Quest;
					if (Share.ConfigCity.Quest[quest2] != null)
					{
						if (QuestsUtils.IsPve(Share.ConfigCity.Quest[quest2]))
						{
							result.Remove(quest2);
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Matches buttons to quests in three passes: an exact match keeps its button untouched; a
		/// remaining quest takes over the spare button whose quest is nearest the end of its
		/// PreviousPveList; leftover buttons play their finish animation and quests still unmatched
		/// get new buttons. Example: previous list [5, 7, 9] with spares for 5 and 9 gives
		/// distances 3 and 1, so the button for 9 is reused.
		/// </summary>
		public void UpdateQuests()
		{
			List<int> unmatchedQuests = CurrentQuests();
			List<PveQuestButton> spareButtons = new List<PveQuestButton>();
			for (int i = 0; i < Quests.childCount; i++)
			{
				PveQuestButton button = Quests.GetChild(i).GetComponent<PveQuestButton>();
				// Buttons already flagged Removed are neither reused nor finished again.
				if (!button.Removed)
				{
					spareButtons.Add(button);
				}
			}
			// Walks backwards so RemoveAt(index) does not shift entries not yet visited.
			for (int index = unmatchedQuests.Count - 1; index >= 0; index--)
			{
				int currentQuest = unmatchedQuests[index];
				for (int j = 0; j < spareButtons.Count; j++)
				{
					if (spareButtons[j].Quest == currentQuest)
					{
						unmatchedQuests.RemoveAt(index);
						spareButtons.RemoveAt(j);
						break;
					}
				}
			}
			if (spareButtons.Count > 0)
			{
				for (int index = unmatchedQuests.Count - 1; index >= 0; index--)
				{
					int currentQuest = unmatchedQuests[index];
					List<int> previousQuests = QuestsUtils.PreviousPveList(currentQuest);
					PveQuestButton bestButton = null;
					int bestDistance = int.MaxValue;
					for (int k = 0; k < spareButtons.Count; k++)
					{
						PveQuestButton candidate = spareButtons[k];
						int previousIndex = previousQuests.IndexOf(candidate.Quest);
						if (previousIndex >= 0)
						{
							int distance = previousQuests.Count - previousIndex;
							if (distance < bestDistance)
							{
								bestDistance = distance;
								bestButton = candidate;
							}
						}
					}
					if (bestButton != null)
					{
						bestButton.Set(currentQuest);
						unmatchedQuests.RemoveAt(index);
						// Taken out of the spares so that no other quest reuses it and it does not
						// get the finish animation.
						spareButtons.Remove(bestButton);
						bestButton.AnimateShine();
					}
				}
			}
			foreach (PveQuestButton item in spareButtons)
			{
				item.AnimateFinish();
			}
			spareButtons.Clear();
			foreach (int questId in unmatchedQuests)
			{
				GameObject gameObject = UnityEngine.Object.Instantiate(QuestButtonPrefab);
				PveQuestButton newButton = gameObject.GetComponent<PveQuestButton>();
				// Passing false keeps the prefab's local layout instead of its world position.
				newButton.gameObject.transform.SetParent(Quests, false);
				newButton.Set(questId);
				newButton.AnimateCreated();
			}
		}

		public void OnClickButtonGoHome()
		{
			if (_onGoHome != null)
			{
				_onGoHome();
			}
		}
		
		public void OnClickButtonStart()
		{
			if (_onStart != null)
			{
				_onStart();
			}
		}

		public void OnClickButtonStop()
		{
			if (_onStop != null)
			{
				_onStop();
			}
		}

		public void OnClickButtonImmediate()
		{
			if (_onImmediate != null)
			{
				_onImmediate();
			}
		}
		
		/// <summary>
		/// The same control opens the army picker while the plus button is shown and otherwise
		/// toggles the ship hold panel.
		/// </summary>
		public void OnClickUnits()
		{
			if (UnitsPlusButton.activeSelf)
			{
				Share.PrimaryScenes.ShowPveArmyPickerScene(null);
			}
			else
			{
				ShipInfo.ToggleVisibility();
			}
		}

		public void SetRightButtonsActive(bool active)
		{
		}
		
		/// <summary>
		/// A null quest restores the full HUD and hides both arrows. Otherwise the user label is
		/// hidden and the home button is shown only with the back arrow. The sail controls are
		/// shown for the start arrow, or while the path is sailing on a PVE quest. The stop button
		/// is always hidden.
		/// </summary>
		public void UpdateTutorialVisibility(Quest q, bool needStartArrow, bool needBackArrow)
		{
			if (q == null)
			{
				StartButtonTutorialArrow.SetActive(false);
				BackButtonTutorialArrow.SetActive(false);
				User.gameObject.SetActive(true);
				HomeButton.SetActive(true);
				SailControls.SetActive(true);
				return;
			}
			User.gameObject.SetActive(false);
			StartButtonTutorialArrow.SetActive(needStartArrow);
			BackButtonTutorialArrow.SetActive(needBackArrow);
			HomeButton.SetActive(needBackArrow);
			SailControls.SetActive(needStartArrow || (Share.User.Pve.Map.Path.Sailing && QuestsUtils.IsPve(q)));
			StopButton.SetActive(false);
		}
	}
}
