/*
 * Shows one quest entry: localized text, the reward's first non-zero resource, and a progress bar
 * driven by a ProgressConditionVisitor. It offers a collect button when the quest is collectable
 * and an action button for quest 200110. OnReward collects through the PVE service and hands the
 * panel to OnTakeReward once. IsOk decides which quests qualify: a quest must be in the config,
 * must not be 200110 or 200120, and must have a Delayed reward.
 */
using System;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using TMPro;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui
{
    public class BaseQuestPanel : PanelWithRewardAnimationBase
    {
        public TextMeshProUGUI Text;
        public ResourceAmount Reward;
        public GameObject ProgressObj;
        public UnityEngine.UI.Image Progress;
        public TextMeshProUGUI ProgressText;
        public GameObject DoActionButton;
        public TextMeshProUGUI ActionButtonText;

        public int Quest { get; private set; }
        public void Set(int quest, ProgressConditionVisitor progress, Action<PanelWithRewardAnimationBase> onTakeReward, Action<PanelWithRewardAnimationBase> onRewardAnimationEnd)
        {
            OnTakeReward = onTakeReward;
            OnRewardAnimationEnd = onRewardAnimationEnd;

            this.Quest = quest;
            var q = Share.ConfigCity.Quest[quest];
            var name = q.Name;

            Text.text = global::Unity.Localization.Lang.Instance.TryGetText("Quest.Info", name);


            // Only the first non-zero resource type of the reward is shown, with its amount.
            Reward.Set(q.Reward.FirstNonZero(), q.Reward[q.Reward.FirstNonZero()]);

            bool can = CanCollect();
            bool isAchivGroup = quest == 200110;

            GetRewardButton.SetActive(can);
            // The action button shows only for quest 200110 while it is not collectable. Its label
            // comes from GetActionTextForQuest.
            DoActionButton.SetActive(isAchivGroup && !can);
            if (DoActionButton.activeSelf)
            {
                ActionButtonText.text = GetActionTextForQuest();
            }

            progress.Set(q);
            var max = progress.Max;
            // Progress is hidden when collectable or for the action quest. A Max of 0 shows a
            // "0/1" placeholder with an empty bar.
            if (can || isAchivGroup)
            {
                ProgressObj.SetActive(false);
            }
            else if (max > 0)
            {
                ProgressObj.SetActive(true);
                var current = progress.Current;
                if (quest == 200020)
                {
                    // Both values are shifted down by 2 for this quest. For example, current 3 of
                    // max 5 shows as 1/3.
                    max -= 2;
                    current -= 2;
                }
                Progress.fillAmount = (float)current / max;
                ProgressText.text = string.Format("{0}/{1}", current, max);
            }
            else
            {
                ProgressObj.SetActive(true);
                Progress.fillAmount = 0;
                ProgressText.text = "0/1";
            }


            if (RewardAnimator != null)
            {
                RewardAnimator.enabled = false;
            }
        }

        private string GetActionTextForQuest()
        {
            switch (Quest)
            {
                case 200110:
                    return global::Unity.Localization.LangUtils.Lang("Achievements.Text.JoinGroupButton");
            }

            return string.Empty;
        }

        public void OnReward()
        {
            // Without a callback nothing is collected. Since the callback is cleared below on
            // success, a second tap returns here.
            if(OnTakeReward == null)
            {
                return;
            }

            var q = Share.ConfigCity.Quest[Quest];
            // The reply of this first call decides. Only Success leads to the second call with
            // true.
            var reply = Share.Client.Pve.CollectReward(q, false);
            if (reply == PveReply.Success) 
            {
                Share.Client.Pve.CollectReward(q, true);
                if (OnTakeReward != null)
                {
                    var onEnd = OnTakeReward;
                    OnTakeReward = null;
                    onEnd(this);
                }

                FlurryUtils.QuestRewardCollected(Quest);
            }
        }

        public void OnAction()
        {
            if(Quest == 200110)
            {
                Common.SocnetUtils.NavigateToGroup();
            }
        }

        public bool CanCollect()
        {
            return Share.Quests.Collectable.Contains(Quest);
        }

        public static bool IsOk(int q)
        {
            if (!Share.ConfigCity.Quest.HasQuest(q))
            {
                return false;
            }

            if(q == 200110 ||
               q == 200120)
            {
                return false;
            }

            if(q == 200120)
            {
                return false;
            }

            return Share.ConfigCity.Quest[q].RewardType == RewardType.Delayed;
        }

        protected override void DoEndRewardAnimation()
        {
            // Hides the panel before the base class finishes the animation.
            gameObject.SetActive(false);
            base.DoEndRewardAnimation();
        }

        protected override void ResetAnimationParameters()
        {
            base.ResetAnimationParameters();
            CanvasGroup cg = GetComponent<CanvasGroup>();
            if(cg != null)
            {
                cg.alpha = 1;
            }
        }
    }
}
