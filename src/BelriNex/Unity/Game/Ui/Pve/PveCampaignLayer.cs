/*
 * Shows one campaign's map. It instantiates the campaign prefab, binds its level components to the
 * campaign levels in child order, and selects the last level that can be attacked. Selecting a
 * level shows the gold and steam still left on it. Starting a battle goes through an army choice
 * and an attack check. If a previous battle is still finishing, the UI is frozen and the start
 * waits until that battle ends.
 */
using BelriNex.Model.Config;
using BelriNex.Model.Pve;
using BelriNex.Model.Types;
using BelriNex.Unity.Game.Ui.Home;
using BelriNex.Unity.Game.Ui.OPve;
using TMPro;
using Unity.GameEngine;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using System;
using Common.Nexus;

namespace BelriNex.Unity.Game.Ui.Pve
{
	public class PveCampaignLayer : UiLayerWithFrame, IPveLevelContainer
	{
		public Transform Content;
		GameObject _pveContent;
        public GameObject[] CampaignPrefabs;

        public TextMeshProUGUI PveProgress;
        public TextMeshProUGUI PveGold;
        public TextMeshProUGUI PveSteam;

		OPveLevel _selected;
		Action _onClose;

		CampaignLevel _battleLevel;

        public void Init()
        {
        }

		public void Set(Campaign campaign, Action onClose)
		{
            Header.SetText(Lang.Instance.TryGetText("Campaign.Name", campaign.Name));

            _onClose = onClose;
			Header.SetClose(OnClose);

			Content.DestroyAllChildren();
            // The prefab array is indexed by campaign id, so it needs an entry for every id used.
            _pveContent = Instantiate(CampaignPrefabs[campaign.Id]);
			_pveContent.transform.SetParent(Content, false);

			OPveLevel first = null;
			_selected = null;

			int levelStars = 0;
			int progressMax = 0;

            int levelIndex = 0;
            foreach (var comp in _pveContent.ComponentInAllChildren<OPveLevel>())
			{
                comp.Init(this, campaign.Levels.GetOrLast(levelIndex++));
				comp.Set();

                levelStars += comp.LevelStars;
                // Each level gives at most three stars: two levels with 3 and 1 stars show 4/6.
                progressMax += 3;

				if (comp.CanAttack)
				{
					// Overwritten on each match, so the last attackable level in child order gets
					// selected.
					first = comp;
				}
			}

            PveProgress.text = string.Format("{0}/{1}", levelStars, progressMax);

			if (first != null)
			{
				Select(first);
			}
		}

        internal void OnClose()
        {
            // Closing is ignored while the tutorial runs.
            if (QuestsUtils.InTutorial())
                return;

            _onClose();
        }

		/// <summary>
		/// Returns true when panel was already selected and nothing changed, and false after
		/// switching to it.
		/// </summary>
		public bool Select(OPveLevel panel)
		{
			if (_selected == panel)
			{
				return true;
			}
			if (_selected != null)
			{
				_selected.Selected(false);
			}
			_selected = panel;
			_selected.Selected(true);

            CampaignLevel level = _selected.Level;
            CampaignLevelStatus status = Share.User.Pve.LevelStatus(level);

            // Shows what is left to take, never below zero: 1000 gold with 1200 stolen shows 0.
            PveGold.text = TimeUtils.ToStringWithSpaces(Math.Max(0, level.Resources[ResourceId.Gold] - status.Stolen[ResourceId.Gold]));
            PveSteam.text = TimeUtils.ToStringWithSpaces(Math.Max(0, level.Resources[ResourceId.Steam] - status.Stolen[ResourceId.Steam]));
                                
			return false;
		}

		void StartBattle(Action battleStarter)
		{
            // While a previous battle is finishing, the start waits for it and the UI stays
            // frozen; if the layer is no longer active by then, the start is dropped.
            if (Share.Client.Battle.WaitingForFinish)
			{
                // Waiting for previous battle to finish
                Share.Client.Battle.OnFinishAction = ()=> {
                    Share.UiEngine.Freezer.Unfreeze((int)FreezeReason.WaitForBattleRelease);
                    if (Active)
                    {
                        battleStarter();
                    }
                };
                Share.UiEngine.Freezer.Freeze((int)FreezeReason.WaitForBattleRelease, true);
			}
			else
			{
				battleStarter();
			}
		}

		public void PveBattle(CampaignLevel level)
		{
			_battleLevel = level;
			// The level is stored here because the army-choice callbacks take no arguments.
			Share.PrimaryScenes.ShowPveWhatArmy(level, BaseArmyBattle, ShipArmyBattle);
		}

		void ShipArmyBattle()
		{
			Battle(true);
		}

		void BaseArmyBattle()
		{
			Battle(false);
		}

		void Battle(bool shipArmy)
		{
            if (Share.Client.Battle.HasRequest)
            {
                Debug.LogWarningFormat("already has request {0} secs ago", (DateTime.UtcNow - Share.Client.Battle.RequestTime).TotalSeconds);
                return;
            }
			// Check something
			AttackResult result = Share.Client.Battle.PveAttack(_battleLevel, shipArmy, false);
			if (result != AttackResult.Ok)
			{
				MessageBoxLayer.ShowCantAttack(result);
				return;
			}

			// PveAttack is called with true only here, after the battle scene is prepared; the
			// earlier call with false gives the result that decides whether to go on.
			StartBattle(()=> {
				Share.PrimaryScenes.ShowBattleScene().PrepareForPve(_battleLevel);
				Share.Client.Battle.PveAttack(_battleLevel, shipArmy, true);
			});
		}

		protected override void OnAddedToScene()
		{
			Active = false;
		}

		public override void OnSceneActivated()
		{
			Active = false;
		}

		protected override void OnExitSceneStack()
		{
			base.OnExitSceneStack();

			Content.DestroyAllChildren();
			_pveContent = null;
		}
	}
}
