/*
 * Base HUD for a battle. Init shows or hides widgets by tutorial and PvE state, starts a 30 s
 * countdown before a PvP victim fight, builds the weapon buttons, and draws the resources and
 * damage. Update redraws resources and damage only when their values differ from the cached
 * _lastResources and _lastDamage. In a tutorial victim phase it also shows a hint hand while no
 * attacker units exist. Weapon panels come from a private pool and fill the fixed slots first,
 * then extra wrapper slots; ClearWeaponsPanel returns the panels and destroys those wrappers.
 * Holding the fast button runs the tick at 8x, and leaving the scene stack restores 1x.
 */
using System;
using System.Linq;
using UnityEngine.Assertions;
using BelriNex.Model;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Unity.GameEngine;
using Unity.Localization;
using Unity.Utils;

namespace BelriNex.Unity.Game.Ui.Battle
{
	public class BattleLayerBase : UiLayerBase
	{
		public TextMeshProUGUI TimeLeftTitle;
		public TimeLeftScript TimeLeft;
		public GameObject TimeLeftBlock;
		public GameObject RatingBlock;
		public GameObject DefeatRatingLabel;
		public GameObject DefeatRatingBlock;
		public GameObject WeaponsBlock;
		public Transform ContentPanel;
		public Transform[] WeaponSlots;
		public GameObject EmptySlotPrefab;
		public ToggleGroup WeaponsToggleGroup;
		public GameObject FastButton;
		public ResourceAmount RewardGold;
		public ResourceAmount RewardSteam;
		public UserLabelScript Victim;
		public GameObject EndBattleButton;
		public GameObject OverallDamage;
		public GameObject ResetCamera;
		public Transform EarnedStars;
		public TextMeshProUGUI DamageValue;
		public TextMeshProUGUI LevelName;
		public GameObject TutorialText1;
		public GameObject TutorialText2;

		public event UnityEngine.Events.UnityAction EndBattle;

		protected BelriNex.Model.Battle.Battle Battle;

		/// <summary>
		/// Private pool for weapon panels, filled by CreateWeaponButtons and drained by
		/// ClearWeaponsPanel.
		/// </summary>
		private readonly PoolManager _weaponPanelsPool = new PoolManager(null);
		/// <summary>
		/// Remaining loot as last drawn. Update compares against it to decide whether to redraw.
		/// </summary>
		private BelriNex.Model.Types.Resources _lastResources;
		private int _lastDamage;

		private bool _inTutorial;
		/// <summary>
		/// Tutorial battle level, or 0 outside the tutorial. A nonzero value enables the hint hand
		/// in Update.
		/// </summary>
		private int _inTutorialHand;
		private GameObject _tutorialHand;

		public virtual void Init(BelriNex.Model.Battle.Battle battle, CampaignLevel pveLevel = null)
		{
			Battle = battle;
			_inTutorial = QuestsUtils.InTutorial();
			_inTutorialHand = _inTutorial ? QuestsUtils.TutorialBattleLevel() : 0;
			if (TimeLeftBlock != null)
			{
				TimeLeftBlock.SetActive(!_inTutorial);
			}
			if (EndBattleButton != null)
			{
				EndBattleButton.SetActive(!_inTutorial);
			}
			if (TutorialText1 != null)
			{
				TutorialText1.SetActive(QuestsUtils.TutorialBattleLevel() == 1);
			}
			if (TutorialText2 != null)
			{
				TutorialText2.SetActive(QuestsUtils.TutorialBattleLevel() == 2);
			}
			// The robot-attack tutorial hides the weapon controls and the reward amounts.
			var hideControlsBlock = _inTutorial && QuestsUtils.IsTutorialRobotsAttackUs();
			if (WeaponsBlock != null)
			{
				WeaponsBlock.SetActive(!hideControlsBlock);
			}
			if (RewardGold != null)
			{
				RewardGold.gameObject.SetActive(!hideControlsBlock);
			}
			if (RewardSteam != null)
			{
				RewardSteam.gameObject.SetActive(!hideControlsBlock);
			}
			if (RatingBlock != null)
			{
				// Rating widgets appear only in PvP outside the tutorial.
				RatingBlock.SetActive(!_inTutorial && !battle.Pve);
			}
			if (DefeatRatingLabel != null)
			{
				DefeatRatingLabel.SetActive(!_inTutorial && !battle.Pve);
			}
			if (DefeatRatingBlock != null)
			{
				DefeatRatingBlock.SetActive(!_inTutorial && !battle.Pve);
			}
			if (LevelName != null)
			{
				LevelName.gameObject.SetActive(false);
			}

			if (battle != null)
			{
				// In a PvP victim phase outside the tutorial, a 30 s countdown runs down. Its
				// seconds turn red for the last 10 and enlarge for the last 3, and at zero it
				// calls the scene's StartFight.
				if (battle.Mode == BattleMode.Victim)
				{
					if (!_inTutorial && !battle.Pve)
					{
						if (TimeLeftBlock != null)
						{
							TimeLeftBlock.SetActive(true);
						}
						TimeLeftTitle.text = "Battle.StartsIn".Lang();
						TimeLeft
							.InitTime(TimeSpan.FromSeconds(30))
							.GoDown()
							.RedSeconds(10)
							.LastSecondsBig(3)
							.ActionOnZero(((BattleScene)Scene).StartFight);
					}
					else
					{
						if (TimeLeftBlock != null)
						{
							TimeLeftBlock.SetActive(false);
						}
					}
				}

				// Panels are clickable toggles only in Battle mode. In the victim phase they only
				// display counts.
				CreateWeaponButtons(battle.Mode == BattleMode.Battle);

				if (!battle.Pve)
				{
					Victim.SetUser(battle.Defender.Id);
				}
				Victim.gameObject.SetActive(!_inTutorial && !battle.Pve);
				// The campaign level name is shown only for PvE outside the tutorial, and only
				// when a level is given.
				if (!_inTutorial && battle.Pve && pveLevel != null && LevelName != null)
				{
					LevelName.gameObject.SetActive(true);
					LevelName.text = ShareUtils.DisplayName(pveLevel);
				}

			}
			OverallDamage.SetActive(false);
			DrawResources();
			DrawDamage();
		}

		public override void OnSceneActivated()
		{
		}

		public void OnResetCamera()
		{
			CameraUtilsEx.ToDefault();
		}

		public void Update()
		{
			if (Battle != null)
			{
				// The hand is created once, on first need, and is shown only while no attacker
				// units are on the field.
				if (_inTutorialHand != 0 && Battle.Mode == BattleMode.Victim)
				{
					if (_tutorialHand == null)
					{
						_tutorialHand = CreateTutorialHand(_inTutorialHand);
					}
					_tutorialHand.SetActive(NoAttakers);
				}
				// Remaining loot is available resources minus resources already taken. It is
				// redrawn only when it changes.
				if (Battle.AvailableResources - Battle.Summary.Resources != _lastResources)
				{
					DrawResources();
				}
				if (Battle.Summary.Damage != _lastDamage)
				{
					DrawDamage();
				}
			}
			ResetCamera.SetActive(CameraUtilsEx.Rotated);
		}

		public void DrawDamage()
		{
			if (Battle == null)
			{
				// Without a battle, every star uses the empty sprite (index 0) and the damage
				// reads 0%.
				foreach (Transform t in EarnedStars)
				{
					t.GetComponent<Image>().sprite = Share.PrefabLinks.SmallStars[0];
				}
				DamageValue.text = "0%";
			}
			else
			{
				var starsLeft = 0;
				_lastDamage = Battle.Summary.Damage;
				foreach (Transform t in EarnedStars)
				{
					// The first Summary.Stars children get the filled sprite (index 1) and the
					// rest get the empty one. For example, 1 star out of 3 gives filled, empty,
					// empty.
					t.GetComponent<Image>().sprite = Share.PrefabLinks.SmallStars[starsLeft++ < Battle.Summary.Stars ? 1 : 0];
				}
				DamageValue.text = string.Format("{0}%", Battle.Summary.Damage);
			}
		}

		public virtual void FightMode()
		{
			OverallDamage.SetActive(!QuestsUtils.IsTutorialRobotsAttackUs());
		}

		private bool NoAttakers
		{
			get
			{
				// True when the attacker-unit list of the battle objects is empty.
				return Battle.Objs.Objs[(int)BattleObjectType.AttackerUnit].Count == 0;
			}
		}

		public void OnEndBattle()
		{
			if (EndBattle != null)
			{
				EndBattle();
			}
		}

		public void OnFastDown()
		{
			// Holding the button runs the tick at 8x speed. Releasing it through OnFastUp restores
			// 1x.
			Share.Tick.SpeedUp = 8;
		}

		public void OnFastUp()
		{
			Share.Tick.SpeedUp = 1;
		}

		/// <summary>
		/// Builds one panel per battle weapon. The first WeaponSlots.Length panels go into the
		/// fixed slots, and each extra panel gets a new EmptySlotPrefab wrapper under ContentPanel.
		/// With 4 slots and 6 weapons, two wrappers are created.
		/// </summary>
		private void CreateWeaponButtons(bool activeUnitButtons)
		{
			if (ContentPanel == null)
			{
				return;
			}
			WeaponPanelScript defaultSelect = null;
			var count = Battle.Weapons.Length;
			ClearWeaponsPanel();
			int i = 0;
			foreach (var weapon in Battle.Weapons)
			{
				var go = _weaponPanelsPool.GetFromPool(Share.PrefabLinks.UnitPanelWithHeaderPrefab, count - i);
				var panel = go.GetComponent<WeaponPanelScript>();
				panel.SetFromBattleWeapon(weapon);
				if (activeUnitButtons)
				{
					// In Battle mode each panel joins the toggle group and reports clicks to
					// OnUnitButton. The first panel is remembered as the default choice.
					panel.InitToggle(WeaponsToggleGroup, OnUnitButton).SetCountOnCenter();
					if (i == 0)
					{
						defaultSelect = panel;
					}
				}
				if (i < WeaponSlots.Length)
				{
					panel.gameObject.transform.SetParent(WeaponSlots[i], false);
				}
				else
				{
					var cont = Instantiate(EmptySlotPrefab).transform;
					cont.SetParent(ContentPanel, false);
					panel.gameObject.transform.SetParent(cont, false);
				}
				var rt = panel.gameObject.RectTransform();
				// Stretches the panel to fill its slot, with the pivot near the bottom edge.
				rt.pivot = new Vector2(0.5f, 0.2f);
				rt.anchorMax = new Vector2(1.0f, 1.0f);
				rt.anchorMin = new Vector2(0.0f, 0.0f);
				rt.offsetMax = Vector2.zero;
				rt.offsetMin = Vector2.zero;
				i++;
			}
			if (defaultSelect != null)
			{
				// Preselects the first weapon after every panel has been built.
				defaultSelect.Toggle.isOn = true;
			}
		}

		private void ClearWeaponsPanel()
		{
			if (ContentPanel == null)
			{
				return;
			}
			// The panel is taken as the first grandchild of each ContentPanel child. Children at
			// index WeaponSlots.Length or above are treated as extra wrappers and destroyed; Unity
			// defers Destroy to the end of the frame, so childCount stays stable during this loop.
			for (int i = 0; i < ContentPanel.childCount; i++)
			{
				var child = ContentPanel.GetChild(i);
				var panel = child.childCount > 0 ? child.GetChild(0).gameObject : null;
				if (panel != null)
				{
					_weaponPanelsPool.ReturnToPool(panel, true, false);
				}
				if (i >= WeaponSlots.Length)
				{
					Destroy(child.gameObject);
				}
			}
		}

		protected override void OnExitSceneStack()
		{
			base.OnExitSceneStack();
			ClearWeaponsPanel();
			ClearTutorialHand();
			// Restores normal speed so fast-forward does not carry over after the battle HUD
			// leaves.
			Share.Tick.SpeedUp = 1;
		}

		virtual protected void OnUnitButton(int index)
		{
		}

		/// <summary>
		/// Expects the i-th child of ContentPanel to hold the panel for weapon i as its first
		/// child. A weapon with a count of zero has its panel set inactive.
		/// </summary>
		internal void UpdateUnitCounts()
		{
			if (ContentPanel == null)
			{
				return;
			}
			for (var i = 0; i < Battle.Weapons.Length; i++)
			{
				var weaponPanel = ContentPanel.GetChild(i).GetChild(0).GetComponent<WeaponPanelScript>();
                weaponPanel.SetCount(Battle.Weapons[i].Count, true);
			    if (Battle.Weapons[i].Count == 0)
			    {
                    weaponPanel.SetState(WeaponPanelState.Inactive);
			    }
			}
		}

		protected virtual void DrawResources()
		{
			if (Battle == null)
			{
				RewardGold.SetAmount(0);
				RewardSteam.SetAmount(0);
			}
			else
			{
				// Cached here so that Update redraws only after the remaining loot changes.
				_lastResources = Battle.AvailableResources - Battle.Summary.Resources;
				RewardGold.SetAmount((int)_lastResources.Gold);
				RewardSteam.SetAmount((int)_lastResources.Steam);
			}
		}

		private GameObject CreateTutorialHand(int tutorialId)
		{
			// Tutorial 2 uses the multi-spawn hand, and every other level uses the single-spawn
			// one. Its position is read from TutorialBattleHand at index tutorialId - 1, converted
			// from model to view coordinates, and the hand is turned -45 degrees about the Y axis.
			var prefab = tutorialId == 2 ? Share.PrefabLinks.TutorialUnitMultySpawnPrefab : Share.PrefabLinks.TutorialUnitSpawnPrefab;
			var p = ConfigTutorial.TutorialBattleHand[tutorialId - 1]; 
			var g = (GameObject)Instantiate(prefab, View.Model2View(p), Quaternion.AngleAxis(-45, Vector3.up));
			g.transform.SetParent(Scene.Root.transform);
			return g;
		}

		private void ClearTutorialHand()
		{
			if (_tutorialHand != null)
			{
				Destroy(_tutorialHand);
				// Cleared so that a later battle creates a fresh hand.
				_tutorialHand = null;
			}
		}
	}
}
