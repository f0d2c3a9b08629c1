/*
 * Drives one weapon slot in the UI: an icon with count, level, cost, requirement text and optional
 * minus, remove and info controls. Callers start from a clean panel via Reset, which
 * SetFromWeapon, SetFromBattleWeapon and Set call for them, then chain the fluent setters, each of
 * which returns the same panel. Input arrives in one of two modes: a Toggle in a ToggleGroup,
 * wired by InitToggle, or the PressAndHoldButton, wired by EnableButton or EnablePressAndHold.
 * Either way, the callbacks receive the panel's Index. SetState tints all images together, and
 * Update plays a short scale pulse when a hold starts.
 */
using System;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Audio;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Unity.Localization;
using Unity.Utils;

using TimeSpan = System.TimeSpan;
using Utils = Unity.Utils.Utils;
using Toggle = UnityEngine.UI.Toggle;
using Image = UnityEngine.UI.Image;
using BelriNex.Model.Battle;


namespace BelriNex.Unity.Game.Ui
{
	public class WeaponPanelScript : MonoBehaviour
	{
		/// <summary>
		/// Length in seconds of the press pulse played by Update; the curve's time input runs from
		/// 0 to 1 over this span.
		/// </summary>
		private const float ClickAnimationTime = 0.12f;

		public Image ButtonBase;
		public Image ButtonSeparator;
		public Image UnitIcon;
		public TextMeshProUGUI Count;
		public TextMeshProUGUI Level;
		public GameObject Stopped;
		public GameObject RequirementText;
		public GameObject LevelPanel;
		public GameObject Minus;
		public GameObject Remove;
		public Button Info;
		public PressAndHoldButton ThisButton;
		public ResourceAmount Cost;
		public GameObject CostBackground;
		public GameObject ExtendedClickArea;
		/// <summary>
		/// Sampled with normalised time 0..1 during the click pulse; the sampled value becomes the
		/// uniform x/y scale of the panel's RectTransform.
		/// </summary>
		public AnimationCurve ClickAnimationCurve;

		public int Index { get; private set; }
		public WeaponType Type { get; private set; }
		public int DescriptionId { get; private set; }

		/// <summary>
		/// Receives Index when the toggle is selected or when OnButton runs; Reset clears it.
		/// </summary>
		private System.Action<int> _action;
		private System.Action<int> _infoAction;

		/// <summary>
		/// The hold callback gets (Index, cnt, dif) as reported by ThisButton; the release callback
		/// gets (Index, cnt).
		/// </summary>
		private System.Action<int, int, int> _holdAction;
		private System.Action<int, int> _releaseAction;

		/// <summary>
		/// Set once the toggle listener has been added and never cleared, not even by Reset, so
		/// listeners do not stack when a panel is reused; while it is true, StartAnimateClick does
		/// nothing.
		/// </summary>
		private bool _toggleInited;

		/// <summary>
		/// Last shown count and level; -1 forces the first SetCount or SetLevel to write text.
		/// Reset leaves both as they are, so a reused panel only rewrites the text when the new
		/// value differs.
		/// </summary>
		private int _count = -1;
		private int _level = -1;

		private bool _clan;

		/// <summary>
		/// Time.time when the pulse started; 0 means no pulse is running.
		/// </summary>
		private float _clickStartTime;

		public Toggle Toggle
		{
			// Looked up on every access, so methods copy it into a local to avoid repeated
			// GetComponent calls.
			get { return gameObject.GetComponent<Toggle>(); }
		}

		/// <summary>
		/// Returns the panel to a blank, non-interactive state so a pooled or reused panel keeps
		/// nothing from its last use. Child widgets are hidden, tints and materials return to
		/// normal, the toggle is switched off and disabled, all callbacks are cleared and any pulse
		/// is stopped. Optional references are null-checked, but UnitIcon and ButtonBase are used
		/// without a check.
		/// </summary>
		public void Reset()
		{
			Index = -1;
			DescriptionId = -1;

			_clan = false;

			if (Count != null)
			{
				Count.gameObject.SetActive(false);
				Count.alignment = TextAlignmentOptions.MidlineLeft;
			}
			if (Stopped != null)
			{
				Stopped.SetActive(false);
			}
			if (RequirementText != null)
			{
				RequirementText.SetActive(false);
			}
			if (LevelPanel != null)
			{
				LevelPanel.SetActive(false);
				Image image = LevelPanel.GetComponent<Image>();
				image.color = ClientUtils.ColorNormal;
				image.material = null;
			}
			DisableExtendedClick();
			if (Minus != null)
			{
				DisableMinus();
			}
			if (Remove != null)
			{
				DisableRemove();
			}
			if (Info != null)
			{
				Info.gameObject.SetActive(false);
			}
			if (ThisButton != null)
			{
				DisablePressAndHold();
				// Re-registers the hold and release handlers with a zero pause; EnablePressAndHold
				// later replaces the pause.
				ThisButton.Events(OnHoldButton, OnReleaseButton, TimeSpan.Zero);
				ThisButton.gameObject.SetActive(true);
				ThisButton.transition = Selectable.Transition.ColorTint;
			}
			if (Cost != null)
			{
				Cost.gameObject.SetActive(false);
				CostBackground.SetActive(false);
			}
			UnitIcon.color = ClientUtils.ColorNormal;
			UnitIcon.material = null;
			ButtonBase.color = ClientUtils.ColorNormal;
			ButtonBase.material = null;
			if (ButtonSeparator != null)
			{
				ButtonSeparator.color = ButtonBase.color;
				ButtonSeparator.material = ButtonBase.material;
			}
			Toggle toggle = Toggle;
			if (toggle != null)
			{
				toggle.interactable = false;
				toggle.enabled = false;
				toggle.isOn = false;
			}
			// Runs after the toggle is switched off so that the unselected sprite is shown.
			UpdateButtonBaseSprite();

			_action = null;
			_infoAction = null;
			_holdAction = null;
			_releaseAction = null;

			StopAnimationClick();
		}

		public WeaponPanelScript EnableExtendedClick()
		{
			if (ExtendedClickArea != null)
			{
				ExtendedClickArea.SetActive(true);
			}
			return this;
		}

		public WeaponPanelScript DisableExtendedClick()
		{
			if (ExtendedClickArea != null)
			{
				ExtendedClickArea.SetActive(false);
			}
			return this;
		}

		public WeaponPanelScript SetFromWeapon(Weapon u)
		{
			Reset();

			return SetSprite(u.Type, u.DescriptionId, u.Level)
				.SetCount(u.Count, true)
				.SetLevel(u.Level);
		}

		public WeaponPanelScript SetFromBattleWeapon(BattleWeapon u)
		{
			Reset();

			// SetSprite runs first because UpdateButtonBaseSprite reads Type. SetClan calls it
			// again only when clan differs from the false value that Reset left.
			return SetSprite(u.Type, u.DescriptionId, u.Level)
				.SetClan(u.Clan)
				.SetIndex(u.Index)
				.SetCount(u.Count, true)
				.SetLevel(u.Level);
		}

		/// <summary>
		/// Shows the level when one is given.
		/// </summary>
		public WeaponPanelScript Set(WeaponType type, int descId, int level = 0)
		{
			// Example: level 3 shows the level panel with 3; the default of 0 leaves the panel
			// hidden.
			return Set(type, descId, level, level > 0);
		}

		public WeaponPanelScript Set(WeaponType type, int descId, int level, bool showLevel)
		{
			Reset();

			SetSprite(type, descId, level);
			if (showLevel)
			{
				SetLevel(level);
			}
			return this;
		}

		public WeaponPanelScript SetSprite(WeaponType type, int descId, int level)
		{
			UnitIcon.sprite = Share.PrefabLinks.UnitLinks.GetWeaponSprite(type, descId, level);
			Type = type;
			DescriptionId = descId;

			UpdateButtonBaseSprite();

			return this;
		}

		//	Меняет только если уровень отличается от текущего
		public WeaponPanelScript SetLevel(int level)
		{
			if (level != _level)
			{
				Level.text = level.ToString();
				_level = level;
			}

			// The panel is shown on every call, even when the text was already current.
			LevelPanel.SetActive(true);
			return this;
		}

		public WeaponPanelScript SetCount(int cnt, bool showZero = false)
		{
			// Text is rewritten when the value changed, or when zero must be shown. Example: cnt 0
			// with showZero false keeps the old text but hides the label; with showZero true it
			// writes x0 and shows it.
			if (cnt != _count || (cnt == 0 && showZero))
			{
				_count = cnt;
				if (cnt > 0 || showZero)
				{
					Count.text = "x" + cnt;
				}
			}
			Count.gameObject.SetActive(showZero || cnt > 0);
			return this;
		}

		public int GetCount()
		{
			return _count;
		}

		public int GetLevel()
		{
			return _level;
		}

		public WeaponPanelScript SetCountOnCenter()
		{
			Count.alignment = TextAlignmentOptions.Midline;
			return this;
		}

		public WeaponPanelScript SetCost(Cost cost)
		{
			Cost.Set(cost);
			Cost.gameObject.SetActive(true);
			CostBackground.SetActive(true);
			return this;
		}

		public WeaponPanelScript InitToggle(ToggleGroup group, System.Action<int> action)
		{
			Toggle toggle = Toggle;
			toggle.group = group;
			if (!_toggleInited)
			{
				toggle.onValueChanged.AddListener(OnToggle);
				_toggleInited = true;
			}
			toggle.interactable = true;
			toggle.enabled = true;

			_action = action;

			// Hides the press button so that input for this panel comes only through the toggle.
			ThisButton.gameObject.SetActive(false);

			return this;
		}

		public WeaponPanelScript SetIndex(int index)
		{
			Index = index;
			return this;
		}

		public WeaponPanelScript SetDisabled()
		{
			SetState(WeaponPanelState.Anavailable);
			return this;
		}

		/// <summary>
		/// Applies one material and colour to the icon, base, separator and level panel. Inactive
		/// and Anavailable also turn off the button's colour tint and sounds and stop any pulse.
		/// HighPrice greys the images and mutes sounds but keeps the tint transition. Unknown
		/// values fall back to the Active look with a warning.
		/// </summary>
		public void SetState(WeaponPanelState state)
		{
			Color col;
			Material material = null;
			Selectable.Transition buttonTransition = Selectable.Transition.ColorTint;
			bool buttonSounds = true;
			switch (state)
			{
				case WeaponPanelState.Active:
					col = ClientUtils.ColorNormal;
					break;
				case WeaponPanelState.Inactive:
					material = Share.PrefabLinks.SepiaMaterial;
					col = ClientUtils.ColorInactive;
					buttonTransition = Selectable.Transition.None;
					buttonSounds = false;
					StopAnimationClick();
					break;
				case WeaponPanelState.Anavailable:
					material = Share.PrefabLinks.SepiaMaterial;
					col = ClientUtils.ColorAnavilable;
					buttonTransition = Selectable.Transition.None;
					buttonSounds = false;
					StopAnimationClick();
					break;
				case WeaponPanelState.HighPrice:
					material = Share.PrefabLinks.SepiaMaterial;
					col = ClientUtils.ColorInactive;
					buttonSounds = false;
					break;
				default:
					col = ClientUtils.ColorNormal;
					Debug.LogWarning("Unknown weapon panel state: " + state);
					break;
			}

			UnitIcon.material = material;
			UnitIcon.color = col;

			if (ButtonBase != null)
			{
				ButtonBase.material = material;
				ButtonBase.color = col;

				if (ButtonSeparator != null)
				{
					ButtonSeparator.material = ButtonBase.material;
					ButtonSeparator.color = ButtonBase.color;
				}
			}

			if (LevelPanel != null)
			{
				Image image = LevelPanel.GetComponent<Image>();
				image.material = material;
				image.color = col;
			}
			if (ThisButton != null)
			{
				ThisButton.transition = buttonTransition;
				ThisButton.SoundsDisabled = !buttonSounds;
			}
		}

		/// <summary>
		/// Greys the panel as Inactive and labels it with the lab level, using the localised
		/// Lab.NeedLevel text.
		/// </summary>
		public WeaponPanelScript SetNeedLab(int level)
		{
			SetState(WeaponPanelState.Inactive);
			return SetRequirement("Lab.NeedLevel", level);
		}

		/// <summary>
		/// Picks the localisation key by producer type, hides the level and marks the panel
		/// Anavailable; an unknown type leaves an empty key and logs a warning.
		/// </summary>
		public WeaponPanelScript SetNeedProducer(WeaponType producerType, int level)
		{
			string key;
			switch (producerType)
			{
				case WeaponType.Unit:
					key = "Barrack.Units.NeedLevel";
					break;
				case WeaponType.Spell:
					key = "Barrack.Spells.NeedLevel";
					break;
				default:
					key = string.Empty;
					Debug.LogWarning("Unknown weapon type: " + producerType);
					break;
			}
			LevelPanel.SetActive(false);
			SetState(WeaponPanelState.Anavailable);
			return SetRequirement(key, level);
		}

		private WeaponPanelScript SetRequirement(string textKey, int level)
		{
			TextMeshProUGUI text = RequirementText.GetComponent<TextMeshProUGUI>();
			// The level is passed to LangUtils.Lang together with the key.
			text.text = textKey == null ? string.Empty : LangUtils.Lang(textKey, level);
			RequirementText.SetActive(true);

			return this;
		}

		public WeaponPanelScript SetMaxReached()
		{
			TextMeshProUGUI text = RequirementText.GetComponent<TextMeshProUGUI>();
			text.text = LangUtils.Lang("Lab.MaxLevel");
			RequirementText.SetActive(true);

			// The requirement text is set before SetDisabled, which greys the panel as
			// Anavailable.
			return SetDisabled();
		}

		public WeaponPanelScript EnableMinus()
		{
			Minus.SetActive(true);
			return this;
		}

		public WeaponPanelScript DisableMinus()
		{
			Minus.SetActive(false);
			return this;
		}

		public WeaponPanelScript EnableRemove()
		{
			Remove.SetActive(true);
			return this;
		}

		public WeaponPanelScript DisableRemove()
		{
			Remove.SetActive(false);
			return this;
		}

		public WeaponPanelScript EnableInfo(System.Action<int> action)
		{
			_infoAction = action;			
			Info.gameObject.SetActive(true);
			return this;
		}

		public WeaponPanelScript EnableButton(System.Action<int> action)
		{
			_action = action;
			// Plain click mode: press-and-hold is switched off and the button is enabled, and
			// _action fires from OnButton.
			ThisButton.PressAndHold = false;
			ThisButton.interactable = true;
			ThisButton.enabled = true;
			return this;
		}

		public WeaponPanelScript SetClan(bool clan)
		{
			// Redraws the sprites only when the flag actually changes.
			if (_clan != clan)
			{
				_clan = clan;
				UpdateButtonBaseSprite();
			}
			return this;
		}

		public bool IsClan()
		{
			return _clan;
		}

		public WeaponPanelScript EnablePressAndHold(System.Action<int, int, int> hold, System.Action<int, int> release, TimeSpan pause = default(TimeSpan))
		{
			ThisButton.PressAndHold = true;
			ThisButton.interactable = true;
			ThisButton.enabled = true;
			ThisButton.Pause = pause;

			_holdAction = hold;
			_releaseAction = release;

			return this;
		}

		public WeaponPanelScript DisablePressAndHold()
		{
			ThisButton.PressAndHold = false;
			ThisButton.interactable = false;
			ThisButton.enabled = false;
			return this;
		}

		private void OnToggle(bool value)
		{
            // The base of a selected panel grows to 110% in x and y and returns to 1 when
            // deselected. The callback fires only on selection, not on deselection.
            ButtonBase.gameObject.transform.localScale = value ? new Vector3(1.1f, 1.1f, 1) : new Vector3(1 , 1 , 1);
            UpdateButtonBaseSprite();

			if (_action != null && value)
			{
				_action(Index);
			}
		}


		private void UpdateButtonBaseSprite()
		{
			// ButtonBase and the separator are updated only when the object has a Toggle.
			if (Toggle != null)
			{
				// UnitPanel has four variants indexed by (clan ? 2 : 0) + (on ? 1 : 0), so a
				// selected clan unit uses 3. SpellPanel holds off and on at 0 and 1. The separator
				// index is 2 for spells, 1 for clan units and 0 otherwise.
				ButtonBase.sprite = (Type == WeaponType.Unit)
					? Share.PrefabLinks.UnitPanel[(_clan ? 2 : 0) + (Toggle.isOn ? 1 : 0)]
					: Share.PrefabLinks.SpellPanel[Toggle.isOn ? 1 : 0];
				if (ButtonSeparator != null)
				{
					ButtonSeparator.sprite = Share.PrefabLinks.WeaponPanelSeparator[(Type == WeaponType.Spell) ? 2 : _clan ? 1 : 0];
				}
			}
		}

		public void OnButton()
		{
			if (_action != null)
			{
				_action(Index);
			}
		}

		public void Update()
		{
			if (_clickStartTime > 0)
			{
				if (Time.time > _clickStartTime + ClickAnimationTime)
				{
					StopAnimationClick();
				}
				else
				{
					// Example: 0.06 s after the start, time is 0.5 and the curve value at 0.5
					// becomes the scale; after 0.12 s the pulse stops and the scale returns to 1.
					float time = (Time.time - _clickStartTime) / ClickAnimationTime;
					float scale = ClickAnimationCurve.Evaluate(time);
					Utils.RectTransform(this).localScale = new Vector3(scale, scale, 1);
				}
			}
		}

		private void StartAnimateClick()
		{
			// A running pulse is not restarted, and a panel that has ever been used as a toggle
			// gets no pulse at all.
			if (_clickStartTime > 0 || _toggleInited)
			{
				return;
			}
			_clickStartTime = Time.time;
		}

		private void StopAnimationClick()
		{
			_clickStartTime = 0;
			Utils.RectTransform(this).localScale = Vector3.one;
		}

		public void OnInfo()
		{
			if (_infoAction != null)
			{
				_infoAction(Index);
			}
		}

		public void OnHoldButton(int cnt, int dif)
		{
			StartAnimateClick();
			if (_holdAction != null)
			{
				_holdAction(Index, cnt, dif);
			}
		}

		public void OnReleaseButton(int cnt)
		{
			if (_releaseAction != null)
			{
				_releaseAction(Index, cnt);
			}
		}

		/// <summary>
		/// Returns the panel at child position index under parent. When there are not that many
		/// children, it takes a new panel from the UI pool, resets it and parents it without
		/// keeping its world position. Example: with 4 children, index 4 creates a fresh panel
		/// appended as the fifth.
		/// </summary>
		public static WeaponPanelScript Panel(Transform parent, int index)
		{
			WeaponPanelScript panel;
			if (index < parent.childCount)
			{
				panel = parent.GetChild(index).GetComponent<WeaponPanelScript>();
			}
			else
			{
				panel = PoolUtils.GetFromUiPool(Share.PrefabLinks.UnitPanelWithHeaderPrefab, 3).GetComponent<WeaponPanelScript>();
				panel.Reset();
				panel.gameObject.transform.SetParent(parent, false);
			}
			return panel;
		}
	}
}
