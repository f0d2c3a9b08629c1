/*
 * Builds the panel of building actions for the current selection: a title plus
 * SelectionButtonScript buttons indexed by BuildingActionType. Awake fills that index from the
 * inspector fields and hides each button. Callers then use HideAllActions and ShowAction for the
 * actions that apply, and clicks are forwarded through OnBuildingAction. Update refreshes live
 * costs and the collect state about once per second. LateUpdate sets the animator's "Show" flag
 * when the visible buttons go from none to some, or back.
 */
using System;
using Common.Nexus;
using Unity.GameEngine;
using Unity.Localization;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using TMPro;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Home {
	public class SelectionLayer: UiLayerBase {
		public TextMeshProUGUI TitleText;
		public SelectionButtonScript InfoButton;
		public SelectionButtonScript SelectLineButton;
		public SelectionButtonScript RotateLineButton;
		public SelectionButtonScript CancelButton;
		public SelectionButtonScript BuildButton;
		public SelectionButtonScript UpgradeButton;
		public SelectionButtonScript DowngradeButton;
		public SelectionButtonScript ImmediateButton;
		public SelectionButtonScript ProduceButton;
		public SelectionButtonScript ResearchButton;
		public SelectionButtonScript CollectButton;
		public SelectionButtonScript RemoveObstacle;
		public SelectionButtonScript RemoveFlyingObstacle;
		public SelectionButtonScript BoostButton;
		public SelectionButtonScript BoostAllButton;
		public SelectionButtonScript GotoPveButton;
		public SelectionButtonScript ReloadButton;
		public SelectionButtonScript ReloadAllButton;
		public SelectionButtonScript MyClanButton;
		public SelectionButtonScript RequestTroopsButton;

		public Animator ButtonsAnimator;
		private bool _lastAnimatorShow;

		/// <summary>
		/// Sized by EnumUtils.MapSize and indexed by the enum's integer value; slots stay null for
		/// unassigned buttons.
		/// </summary>
		private SelectionButtonScript[] _buttons;
		/// <summary>
		/// Set by ShowImmediate and ShowCollect and cleared by HideAllActions; Update calls them
		/// while those buttons are active.
		/// </summary>
		private Func<int> _immediateCostFunc;
		private Func<bool> _canCollectFunc;

		/// <summary>
		/// MinValue makes the first Update refresh at once.
		/// </summary>
		private DateTime _lastUpdate = DateTime.MinValue;
		/// <summary>
		/// Starts false, so the first frame with a visible button triggers Appear.
		/// </summary>
		private bool _previousHasActions;

		public event BuildingAction OnBuildingAction;

		protected override bool HaveCloseAnimation {
			get { return false; }
		}

		public string UpdateTitle(ICityObjectDescription description, int level, int amount = 1) {
			// A display name with level 3 and amount 2 gives the name, then " (" plus the
			// LevelShort text plus " 3)", then " x2"; level 0 and amount 1 add nothing, and a null
			// description gives an empty title.
			string title = description == null ? string.Empty : string.Format("{0}{1}{2}",
				ShareUtils.DisplayName(description),
				level > 0 ? string.Format(" ({0} {1})", LangUtils.Lang("LevelShort"), level) : string.Empty,
				amount > 1 ? string.Format(" x{0}", amount) : string.Empty);
			TitleText.text = title;
			return title;
		}

		public string UpdateTitle(ObstacleDescription obstacleDescription) {
			string title = obstacleDescription == null ? string.Empty : ShareUtils.DisplayName(obstacleDescription);
			TitleText.text = title;
			return title;
		}

		public bool HasActions() {
			// Uses activeSelf, so a button counts as shown even when a parent is inactive.
			for (int i = 0; i < _buttons.Length; i++) {
				var btn = _buttons[i];
				if (btn != null && btn.gameObject.activeSelf) {
					return true;
				}
			}

			return false;
		}

		public void HideAllActions() {
			TitleText.text = string.Empty;
			_immediateCostFunc = null;
			_canCollectFunc = null;

			// Only hides; costs, labels and timers set earlier stay on the buttons until they are
			// shown again.
			foreach (var btn in _buttons) {
				if (btn != null) {
					btn.gameObject.SetActive(false);
				}
			}
		}

		public SelectionButtonScript ShowAction(BuildingActionType action, Sprite icon = null) {
			// The action's button must have been assigned in Awake; an unassigned slot holds null
			// here.
			var btn = _buttons[(int)action];
			btn.gameObject.SetActive(true);

			if (icon != null) {
				btn.Icon.sprite = icon;
			}

			return btn;
		}

		public SelectionButtonScript ShowAction(BuildingActionType action, Cost cost, Sprite icon = null) {
			var btn = ShowAction(action, icon);
			btn.Cost.Set(cost);
			return btn;
		}

		public void ShowUpgradeOrRepair(Cost cost, Building bld) {
			var btn = ShowAction(BuildingActionType.Upgrade, cost);
			// A building at level 0 gets the repair label; a null building or any higher level
			// gets the upgrade label.
			btn.Label.text = Lang.Instance[bld != null && bld.Level == 0 ? "Selection.Repair" : "Selection.Upgrade"];
			btn.TutorialArrow.SetActive(QuestsUtils.InTutorial() && QuestsUtils.TutorialNeedUpgradeHighlight(bld));
		}

		public void ShowImmediate(Func<int> immediateFunc) {
			SelectionButtonScript btn = ShowAction(BuildingActionType.Immediate);
			_immediateCostFunc = immediateFunc;
			// The cost is read once here, and Update reads it again each second.
			btn.Cost.Set(ResourceId.Gems, immediateFunc(), false);
			btn.TutorialArrow.SetActive(QuestsUtils.InTutorial());
		}

		public void ShowCollect(Sprite icon, Func<bool> canCollectFunc) {
			SelectionButtonScript btn = ShowAction(BuildingActionType.Collect, icon);
			_canCollectFunc = canCollectFunc;
			// Enabled state is read once here, and Update checks it again each second.
			btn.SetEnabled(_canCollectFunc());
		}

		public void ShowRequest(int cost, DateTime end) {
			ShowAction(BuildingActionType.RequestTroops).SetRequest(cost, end);
		}

		public void ShowBoosted(DateTime end) {
			ShowAction(BuildingActionType.Boost).SetBoosted(end);
		}

		public void ShowBoost(TimeSpan time, int cost) {
			ShowAction(BuildingActionType.Boost).SetButton(time, cost);
		}
			
		protected void Update() {
			// Uses UTC wall-clock time, so the refresh runs at most once per second whatever the
			// game's time scale.
			if (DateTime.UtcNow - _lastUpdate > TimeSpan.FromSeconds(1)) {
				if (ImmediateButton.gameObject.activeSelf) {
					// Relies on ShowImmediate having stored _immediateCostFunc whenever the
					// Immediate button is active.
					_buttons[(int)BuildingActionType.Immediate].Cost.SetAmount(_immediateCostFunc());
				}

				if (CollectButton.gameObject.activeSelf) {
					_buttons[(int)BuildingActionType.Collect].SetEnabled(_canCollectFunc());
				}

				if (RequestTroopsButton.gameObject.activeSelf) {
					Cost cost = Share.City.Weapons.ImmediateRequestHelpCost();
					// The amount changes only for a positive cost, so a zero cost leaves the last
					// shown amount in place.
					if (cost.Value > 0) {
						_buttons[(int)BuildingActionType.RequestTroops].Cost.SetAmount(cost.Value);
					}
				}

				// Every visible button then checks its cost again.
				for (int i = 0; i < _buttons.Length; i++) {
					if (_buttons[i] != null && _buttons[i].gameObject.activeSelf) {
						_buttons[i].CheckCost();
					}
				}

				_lastUpdate = DateTime.UtcNow;
			}
		}

		protected void LateUpdate() {
			// LateUpdate runs after every Update of the frame, so buttons shown this frame are
			// counted.
			bool hasActions = HasActions();
			if (hasActions && !_previousHasActions) {
				Appear();
			}
			if (!hasActions && _previousHasActions) {
				Disappear();
			}
			_previousHasActions = hasActions;
		}

		protected void Awake() {
			TitleText.text = string.Empty;

			// Index equals enum value, so the size must cover every action value.
			_buttons = new SelectionButtonScript[EnumUtils.MapSize<BuildingActionType>()];
			AddButton(BuildingActionType.Info, InfoButton);
			AddButton(BuildingActionType.SelectLine, SelectLineButton);
			AddButton(BuildingActionType.RotateLine, RotateLineButton);
			AddButton(BuildingActionType.Cancel, CancelButton);
			AddButton(BuildingActionType.Build, BuildButton);
			AddButton(BuildingActionType.Upgrade, UpgradeButton);
			AddButton(BuildingActionType.Downgrade, DowngradeButton);
			AddButton(BuildingActionType.Immediate, ImmediateButton);
			AddButton(BuildingActionType.Produce, ProduceButton);
			AddButton(BuildingActionType.Research, ResearchButton);
			AddButton(BuildingActionType.Collect, CollectButton);
			AddButton(BuildingActionType.RemoveObstacle, RemoveObstacle);
			AddButton(BuildingActionType.RemoveFlyingObstacle, RemoveFlyingObstacle);
			AddButton(BuildingActionType.Boost, BoostButton);
			AddButton(BuildingActionType.BoostAll, BoostAllButton);
			AddButton(BuildingActionType.GotoPve, GotoPveButton);
			AddButton(BuildingActionType.Reload, ReloadButton);
			AddButton(BuildingActionType.ReloadAll, ReloadAllButton);
			AddButton(BuildingActionType.MyClan, MyClanButton);
			AddButton(BuildingActionType.RequestTroops, RequestTroopsButton);
		}

		private void AddButton(BuildingActionType act, SelectionButtonScript btn) {
			if (btn == null) {
				// Logs the missing button and leaves its slot null; the loops above skip null
				// slots.
				Debug.LogErrorFormat("Button not assigned for {0}", act);
				return;
			}

			// act is this call's parameter, so each listener reports its own action.
			btn.Button.onClick.AddListener(() => OnButtonActionClick(act));
			_buttons[(int)act] = btn;
			// Buttons start hidden until ShowAction.
			btn.gameObject.SetActive(false);
		}

		private void OnButtonActionClick(BuildingActionType act) {
			// With no subscribers, clicks are dropped.
			if (OnBuildingAction != null) {
				OnBuildingAction(act);
			}
		}

		public void Appear() {
			_lastAnimatorShow = true;
			RunAnimator();
		}

		public void Disappear() {
			_lastAnimatorShow = false;
			RunAnimator();
		}

		protected override void ActiveChanged(bool value) {
			if (value) {
				// On activation, the last requested Show state is applied to the animator again.
				RunAnimator();
			}
		}

		private void RunAnimator() {
			// The animator controller needs a bool parameter named "Show".
			ButtonsAnimator.SetBool("Show", _lastAnimatorShow);
		}
	}
}
