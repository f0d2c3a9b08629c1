/*
 * Shows the in-battle HUD for raids. On top of the base HUD it adds the next-victim button with
 * its search cost, the rating gain and loss previews, the red alert text, and running gold and
 * steam totals. User actions are raised as the NextVictimClicked and UnitActivated events. When
 * the app loses focus or is paused, unit spawning on the BattleScene stops, and it resumes when
 * the app comes back.
 */
using BelriNex.Model;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Unity.Localization;
using Common.Geometry;

namespace BelriNex.Unity.Game.Ui.Battle
{
    public class BattleLayer : BattleLayerBase
    {
        public GameObject NextVictimButton;
        public ResourceAmount SearchVictimCost;
        public TextMeshProUGUI WinRatingDelta;
        public TextMeshProUGUI DefeatRatingDelta;
        public AlertText RedAlert;
        public ResourceLayoutController Gold;
        public ResourceLayoutController Steam;

        public event UnityAction NextVictimClicked;
        public event UnityAction<int> UnitActivated;

        public override void Init(BelriNex.Model.Battle.Battle battle, CampaignLevel pveLevel = null)
        {
            base.Init(battle, pveLevel);
            // The loss is negated for display: a DefeatRatingLoss of 15 shows as "-15".
            WinRatingDelta.text = battle.VictoryRatingGain.ToString();
            DefeatRatingDelta.text = (-battle.DefeatRatingLoss).ToString();
        }
        
        /// <summary>
        /// The button is always hidden in the tutorial and in the editor. The cost is refreshed
        /// only when showing it, from the raid attack cost for the current HQ level.
        /// </summary>
        public void ShowNextVictimButton(bool enable)
        {
            if (QuestsUtils.InTutorial())
            {
                NextVictimButton.SetActive(false) ;
                return;
            }
            NextVictimButton.SetActive(enable && !Share.IsEditor) ;
            if (enable)
            {
                SearchVictimCost.SetAmount(Share.ConfigCity.Raid.AttackCost(BuildingsUtils.HqLevel(Share.City.Buildings)).Value);
            }
        }

        public void ShowAlert(string text, float timeout)
        {
            RedAlert.ShowText(text, timeout);
        }

        public void HideAlert()
        {
            RedAlert.Hide();
        }

        public void OnNextVictim()
        {
            if (NextVictimClicked != null)
            {
                NextVictimClicked();
            }
            // Hidden right after raising the event, so it cannot be pressed again until
            // ShowNextVictimButton shows it.
            NextVictimButton.gameObject.SetActive(false);
        }

        protected override bool HaveCloseAnimation
        {
            get
            {
                return false;
            }
        }

        protected override void OnUnitButton(int index)
        {
            if (UnitActivated != null)
            {
                UnitActivated(index);
            }
        }

        private void OnApplicationFocus(bool focusStatus)
        {
            ((BattleScene)Scene).StopSpawn(!focusStatus);
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            ((BattleScene)Scene).StopSpawn(pauseStatus);
        }

        /// <summary>
        /// Victim-selection state. The next-victim button is optional here, and fast-forward is
        /// hidden.
        /// </summary>
        public void SelectVictimMode(bool needNext = true)
        {
            ShowNextVictimButton(needNext);
            FastButton.SetActive(false);
        }

        public override void FightMode()
        {
			base.FightMode();

            ShowNextVictimButton(false);
            // Fast-forward is available during the fight only in debug mode.
            FastButton.SetActive(Share.IsDebug);
        }

        protected override void DrawResources()
        {
            base.DrawResources();

            // Shows the city's stock plus the loot gathered so far: 5000 gold held and 1200 looted
            // shows 6200.
            Gold.SetAmount((int)(Share.City.Resources.Value.Gold + Battle.Summary.Resources.Gold));
            Steam.SetAmount((int)(Share.City.Resources.Value.Steam + Battle.Summary.Resources.Steam));
        }
    }
}
