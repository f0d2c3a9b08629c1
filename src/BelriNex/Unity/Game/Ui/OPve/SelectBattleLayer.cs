/*
 * Layer that lists the PvE campaign markers next to a PvP button. Set runs each time the layer
 * becomes active. It refreshes rating, match cost, shield and progress, updates every marker,
 * selects the last attackable one and scrolls it into view. Select keeps a single selected marker
 * and shows the loot still left on its level. Both PvP and PvE battles go through StartBattle,
 * which waits for a previous battle still finishing.
 */
using Unity.GameEngine;
using BelriNex.Model.Config;
using BelriNex.Model.Pve;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using System;
using System.Linq;
using Common.Nexus;
using BelriNex.Model;
using BelriNex.Unity.Game.Ui.Home;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.OPve
{
	public class SelectBattleLayer : UiLayerBase, IPveLevelContainer
	{
		public TMPro.TextMeshProUGUI Rating;
		public TMPro.TextMeshProUGUI PveProgress;
		public ResourceAmount MatchCost;
		public ShieldLayoutController Shield;
		public TMPro.TextMeshProUGUI PveGold;
		public TMPro.TextMeshProUGUI PveSteam;

		public Button PvpButton;
		public Transform PveContent;
		public ScrollRect Scroll;

		public GameObject TutorialArrow1;
		public GameObject TutorialArrow2;

		OPveLevel _selected;

		protected override bool HaveCloseAnimation { get { return false; } }

		internal void Init()
		{
			foreach (var level in PveContent.ComponentInAllChildren<OPveLevel>())
				level.Init(this, null);
		}

		internal void Set()
		{
			TutorialArrow1.SetActive(QuestsUtils.TutorialBattleLevel() == 1);
			TutorialArrow2.SetActive(QuestsUtils.TutorialBattleLevel() == 2);
			PvpButton.interactable = !QuestsUtils.InTutorial();
			Rating.text = Share.User.Rating.ToString();
			// The match cost depends on the headquarters level of the city's buildings.
			MatchCost.SetAmount(Share.ConfigCity.Raid.AttackCost(BuildingsUtils.HqLevel(Share.City.Buildings)).Value);

			// The shield is hidden once its expiry is not after the city's current time.
			if (Share.User.Shield <= Share.City.Now)
				Shield.gameObject.SetActive(false);
			else
			{
				Shield.gameObject.SetActive(true);
				Shield.Set();
			}

			OPveLevel lastOPveLevel = null;
			_selected = null;
			var played = 0;
			var total = 0;
			// Each marker adds 3 to the total, and lastOPveLevel ends as the last attackable
			// marker in hierarchy order.
			foreach (var level in PveContent.ComponentInAllChildren<OPveLevel>())
			{
				level.Set();
				played += level.LevelStars;
				total += 3;
				if (level.CanAttack)
					lastOPveLevel = level;
			}

			// The arrows are moved to the end of their sibling order so they draw over the
			// markers.
			TutorialArrow1.transform.SetAsLastSibling();
			TutorialArrow2.transform.SetAsLastSibling();
			
			PveProgress.text = string.Format("{0}/{1}", played, total);

			if (lastOPveLevel != null)
			{
				Select(lastOPveLevel);

				// Layout is forced to update so the positions and heights read below are current.
				Canvas.ForceUpdateCanvases();

				var levelY = ((RectTransform)lastOPveLevel.gameObject.transform.parent.transform).localPosition.y;
				var contentHeight = ((RectTransform)PveContent).GetHeight();
				var containerHeight = ((RectTransform)Scroll.gameObject.transform).GetHeight();
				// This centres the marker's parent in the viewport; with levelY -900, container
				// 400 and content 2000, it gives 1 - (900 - 200) / 1600 = 0.5625, clamped to 0..1.
				Scroll.verticalNormalizedPosition = (1 - (((-levelY) - (containerHeight / 2)) / (contentHeight - containerHeight))).Clamp01();
			}
		}

		public bool Select(OPveLevel panel)
		{
			// Returns true for the already selected panel and false for a new selection;
			// OPveLevel.Pressed relies on this.
			if (_selected == panel)
				return true;
			if (_selected != null)
				_selected.Selected(false);
			_selected = panel;
			_selected.Selected(true);
			var campaignLevel = _selected.Level;
			var status = Share.User.Pve.LevelStatus(campaignLevel);
			// The loot left is the level's resources minus what was stolen, floored at 0; 1000
			// minus 1200 stolen shows 0.
			PveGold.text = (Math.Max(0, campaignLevel.Resources[ResourceId.Gold] - status.Stolen[ResourceId.Gold])).ToStringWithSpaces();
			PveSteam.text = (Math.Max(0, campaignLevel.Resources[ResourceId.Steam] - status.Stolen[ResourceId.Steam])).ToStringWithSpaces();
			return false;
		}


		public override void OnSceneActivated()
		{
		}

		protected override void ActiveChanged(bool value)
		{
			base.ActiveChanged(value);
			if (value)
				Set();
		}

		void StartBattle(Action battleStarter)
		{
			// If the previous battle is still finishing, the UI is frozen and the starter runs
			// when it ends, but only if this layer is still active.
			if (Share.Client.Battle.WaitingForFinish)
			{
				Share.Client.Battle.OnFinishAction = () =>
				{
					Share.UiEngine.Freezer.Unfreeze(3);
					if (Active)
						battleStarter();
				};
				Share.UiEngine.Freezer.Freeze(3, true);
			}
			else
				battleStarter();
		}

		public void OnPvp()
		{
			StartBattle(StartPvp.StartPvpBattle);
		}

		public void OnClose()
		{
			Scene.Close();
		}

		/// <summary>
		/// Проверяет возможность атаки и запускает битву на уровне кампании.
		/// </summary>
		public void PveBattle(CampaignLevel level)
		{
			// A first call with the last argument false gives the result; the starter calls it
			// again with true after the battle scene is prepared.
			var result = Share.Client.Battle.PveAttack(level, false, false);
			if (result == AttackResult.Success)
			{
				StartBattle(() =>
				{
                    Share.PrimaryScenes.ShowBattleScene().PrepareForPve(level);
					Share.Client.Battle.PveAttack(level, false, true);
				});
			}
			else
				MessageBoxLayer.ShowCantAttack(result);
		}
	}
}
