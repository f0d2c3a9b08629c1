/*
 * Shows one campaign level marker on the PvE map. Init binds the marker to its container and
 * level, sets all four name labels and moves Upper out of the marker's hierarchy. Set derives the
 * lock, point, factory, star and tutorial-arrow visibility from CanAttack and LevelStars. Selected
 * picks which single name label shows and whether the battle buttons appear. Pressed asks the
 * container to select this marker and may start a battle.
 */
using BelriNex.Model.Config;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;
using Common.Nexus;
using BelriNex.Model.Pve;
using BelriNex.Model.Types;
using Unity.GameEngine;

namespace BelriNex.Unity.Game.Ui.OPve
{
	public class OPveLevel : MonoBehaviour
	{
		public GameObject[] Stars;
		public TMPro.TextMeshProUGUI Name;
		public TMPro.TextMeshProUGUI SelectedName;
		public TMPro.TextMeshProUGUI LockedName;
		public TMPro.TextMeshProUGUI RuinedName;
		public Button BattleButton;
		public GameObject Factory;
		public GameObject FactoryRuined;
		public GameObject Lock;
		public GameObject RoboButton;
		public GameObject Point;
		public GameObject StarsBlock;
		public GameObject TutorialArrow;
		public GameObject Upper;

		IPveLevelContainer _layer;

		public CampaignLevel Level { get; private set; }

		public void Init(IPveLevelContainer layer, CampaignLevel levelInfo)
		{
			_layer = layer;
			Level = levelInfo;
			var displayName = ShareUtils.DisplayName(Level);
			Name.text = displayName;
			SelectedName.text = displayName;
			LockedName.text = displayName;
			RuinedName.text = displayName;
			Unbind(Upper);
		}


        /// <summary>
        /// Выводит объект из иерархии родителя.
        /// 
        /// Работает только для UI.
        /// 
        /// Что делает:
        /// Перецепит к родителю своего родителя, сохранив мировые координаты, потом сделает последним в иерархии.
        /// Отображение для UI будет одинаковое, если реальные атрибуты canvas совпадают с виртуальными.
        /// </summary>
        void Unbind(GameObject o)
		{
			o.transform.SetParent(transform.parent.parent, true);
			o.transform.SetAsLastSibling();
		}

		public bool CanAttack
		{
			get
			{
				CampaignLevelStatus s;
				// The status returned through the out parameter is discarded; only
				// AttackResult.Success counts as attackable.
				return Share.User.Pve.CheckAttack(Level, false, out s) == AttackResult.Success;
			}
		}

		public int LevelStars
		{
			get { return Share.User.Pve.LevelStatus(Level).Stars; }
		}

		public void Set()
		{
			var canAttack = CanAttack;
			StarsBlock.SetActive(canAttack);
			Lock.SetActive(!canAttack);
			Point.SetActive(canAttack);
			// Three stars mean the factory is ruined, so while the level is attackable exactly one
			// of Factory and FactoryRuined is shown.
			Factory.SetActive(canAttack && LevelStars < 3);
			FactoryRuined.SetActive(canAttack && LevelStars >= 3);
			if (canAttack)
			{
				// Star i is lit when i < LevelStars; with 2 stars, Stars[0] and Stars[1] are on
				// and the rest are off.
				for (int i = 0; i < Stars.Length; i++)
					Stars[i].SetActive(i < LevelStars);
			}

			// The arrow is optional and appears only in the tutorial, on an attackable level with
			// no stars yet.
			if (TutorialArrow != null)
				TutorialArrow.SetActive(QuestsUtils.InTutorial() && canAttack && LevelStars == 0);

			Selected(false);
		}
		#region ActiveUnActive
		internal void Selected(bool value)
		{
			// All four labels are hidden first so exactly one is shown, in priority order:
			// selected, locked, ruined, normal.
			Name.gameObject.SetActive(false);
			SelectedName.gameObject.SetActive(false);
			LockedName.gameObject.SetActive(false);
			RuinedName.gameObject.SetActive(false);
			if (value)
				SelectedName.gameObject.SetActive(true);
			else if (!CanAttack)
				LockedName.gameObject.SetActive(true);
			else if (LevelStars >= 3)
				RuinedName.gameObject.SetActive(true);
			else
				Name.gameObject.SetActive(true);

			if (value)
			{
				if (CanAttack)
				{
					RoboButton.SetActive(true);
					BattleButton.gameObject.SetActive(true);
				}
				else
				{
					// Selecting a locked level enlarges the lock instead of showing buttons;
					// deselecting restores scale 1.
					Lock.transform.localScale = new Vector3(1.2f, 1.2f, 1f);
				}
			}
			else
			{
				Lock.transform.localScale = new Vector3(1f, 1f, 1f);
				RoboButton.SetActive(false);
				BattleButton.gameObject.SetActive(false);
			}
		}
		#endregion

		public void Pressed()
		{
            // Select returns true only if this marker was already selected, so the first press
            // selects it and a second press on an attackable level attacks; during the tutorial,
            // only the tutorial battle level can be attacked.
            if (_layer.Select(this) && CanAttack)
            {
                if (!QuestsUtils.InTutorial() || QuestsUtils.TutorialBattleLevel() == Level.Id)
                {
                    _layer.PveBattle(Level);
                }
            }
		}
	}
}
