/*
 * Shows one achievement row: a description naming the next tier's target, stars for the reached
 * tiers, a progress bar, and either the reward, the collect button or a completed mark.
 * SetAchievement fills all of this from the config tier and the user's state. The simple view
 * counts by reached level instead of collected level and leaves the reward and button controls
 * untouched. OnGetRewardButton collects through CityService. When the reward animation ends,
 * DoEndRewardAnimation rebinds the panel to the current user state.
 */
using System;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using TMPro;
using Unity.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui
{
    public class AchievementPanel : PanelWithRewardAnimationBase
    {
        public Transform Stars;
        public TextMeshProUGUI Description;
        public Image CurrentStateBar; 
        public ResourceAmount Reward;
        public TextMeshProUGUI AchievementCompletedState;

        public GameObject CurrentStateArea;
        public TextMeshProUGUI CurrentStateBarValue;
        public GameObject AchievementCompleted;

        public AchievementId Id { get; private set; }

        public void SetAchievement(AchievementId id, AchievementState state, bool simpleView = false, Action<PanelWithRewardAnimationBase> onTakeReward = null, Action<PanelWithRewardAnimationBase> onRewardAnimationEnd = null)
        {
            Id = id;
            OnTakeReward = onTakeReward;
            OnRewardAnimationEnd = onRewardAnimationEnd;

            // The simple view counts by reached level, while the full view counts by collected
            // tiers. Either way, 3 means every tier is done.
            var collected = simpleView ? state.Level : state.Collected;

            // Chooses the tier to describe: collected 0 gives 1, 2 gives 3, and 3 stays at 3.
            var index = collected == 3 ? 3 : collected + 1;
            var level = Share.ConfigCity.Achievement.Achievements[(int)Id][index];
            // For Units, level.Value is a unit description id and is shown as the unit's name. The
            // counter below then shows "/1" instead of the value.
            var value = Id == AchievementId.Units ? Share.ConfigCity.GetWeaponDescription(WeaponType.Unit, level.Value).DisplayName() : global::Unity.Localization.TimeUtils.ToStringWithSpaces(level.Value);
            Description.text = global::Unity.Localization.LangUtils.Lang<string>(string.Format("Achievements.Text.{0}", Id.ToString("G")), value);
            var i = state.Level;
            // The first state.Level stars get sprite 1 and the rest sprite 0. For example, Level 2
            // with three stars gives 1, 1, 0.
            foreach (Transform s in Stars)
            {
                s.GetComponent<Image>().sprite = Share.PrefabLinks.BigStars[i-- > 0 ? 1 : 0];
            }

            if(collected != 3)
            {
                if(!simpleView)
                {
                    Reward.SetAmount(level.Gems);
                }
                // Fill is current value over the tier target. For example, 30 of 120 gives 0.25.
                CurrentStateBar.fillAmount = (float)state.Value / level.Value;
                CurrentStateBarValue.text = string.Format("{0}/{1}", global::Unity.Localization.TimeUtils.ToStringWithSpaces((int)state.Value), id == AchievementId.Units ? "1" : global::Unity.Localization.TimeUtils.ToStringWithSpaces(level.Value));
            }

            if (!simpleView)
            {
                AchievementCompleted.SetActive(state.Collected == 3);
                Reward.transform.parent.gameObject.SetActive(!AchievementCompleted.activeSelf);

                // The collect button shows while reached tiers exceed collected ones. The progress
                // area shows only when neither the button nor the completed mark is visible.
                GetRewardButton.SetActive(state.Level > state.Collected);
                CurrentStateArea.SetActive(!GetRewardButton.activeSelf && !AchievementCompleted.activeSelf);
            }
            else
            {
                CurrentStateArea.SetActive(!(collected == 3));
                AchievementCompletedState.text =  global::Unity.Localization.LangUtils.Lang("Achievements.Completed");
                AchievementCompletedState.gameObject.SetActive(!CurrentStateArea.activeSelf);
            }

            if (RewardAnimator != null) {
                RewardAnimator.enabled = false;
            }
        }

        /// <summary>
        /// Rebinds with the current user state and keeps the callbacks already set.
        /// </summary>
        public void SetAchievement(AchievementId id)
        {
            SetAchievement(id, Share.User.Achievements[id], false, OnTakeReward, OnRewardAnimationEnd);
        }

        public bool CanCollect()
        {
            var state = Share.User.Achievements[Id];
            return state.Level > state.Collected;
        }

        public void OnGetRewardButton()
        {
            // The reply of this first call decides the outcome. Only Success leads to the second
            // call with true, then the home scene notification, then OnTakeReward. Without a
            // callback, the animation end runs at once.
            var result = Share.CityService.CollectAchievement(this.Id, false);
            string warning = null;
            var showAsError = true;
            switch (result)
            {
                case ChangeCityReply.Success:
                    Share.CityService.CollectAchievement(this.Id, true);
                    Share.PrimaryScenes.HomeScene.OnAchievementCollected();
                    if (OnTakeReward != null)
                    {
                        OnTakeReward(this);
                    }
                    else
                    {
                        EndRewardAnimation();
                    }
                    break;
                case ChangeCityReply.NotAvailable:
                    warning = global::Unity.Localization.LangUtils.Lang("Achievements.Collect.NotAvailable");
                    break;
                default:
                    warning = global::Unity.Localization.LangUtils.Lang("Achievements.Collect.Failed");
                    Debug.LogWarning("Unhandled collect achievement reply: " + result);
                    break;
            }
            if (!string.IsNullOrEmpty(warning))
            {
                MessageBoxLayer.Warning(warning, showAsError);
            }
        }

        /// <summary>
        /// Rebinds to the latest state before the base class finishes the animation.
        /// </summary>
        protected override void DoEndRewardAnimation()
        {
            SetAchievement(Id);
            base.DoEndRewardAnimation();
        }

        protected override void ResetAnimationParameters()
        {
            base.ResetAnimationParameters();
            Stars.localScale = Vector3.one;
        }
    }
}
