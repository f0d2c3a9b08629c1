/*
 * Home screen block with two jobs. Each frame it sets a tip for the lowest-id taken quest that is
 * not yet complete. UpdateUnseen sets a counter of unclaimed achievement levels plus collectable
 * quests. The tip panel is only updated when its text changes.
 */
using BelriNex.Model.Config;
using BelriNex.Model.User;
using Common.Nexus;
using Unity.Localization;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class HomeAchievementsBlock : MonoBehaviour
    {
        #pragma warning disable 169

        public GameObject UnseenObj;
        public GameObject TipObj;

        #pragma warning restore 169

        UnseenNotifierIndicator _unseenIndicator;
        TipPanelController _tipPanel;
        string _prevText = string.Empty;

        public void Start()
        {
            _tipPanel = TipObj.GetComponentInChildren<TipPanelController>();
        }

        public void Update()
        {
            // Nothing is shown until Start has found the tip panel.
            if (_tipPanel == null)
            {
                return;
            }

            var tipText = PrepareTipText();

            if (tipText != _prevText)
            {
                _prevText = tipText;
                _tipPanel.UpdateText(_prevText);
            }
        }


        private string PrepareTipText()
        {
            if(QuestsUtils.InTutorial())
            {
                return string.Empty;
            }

            Quest minTargetQuest = null;

            // Among taken quests that pass BaseQuestPanel.IsOk and are not yet complete, the one
            // with the smallest id wins, so ids 7 and 3 give quest 3.
            for(int i=0;i<Share.Quests.Taken.Count;i++)
            {
                int qid = Share.Quests.Taken[i];
                if(BaseQuestPanel.IsOk(qid))
                {
                    Quest q = Share.ConfigCity.Quest[qid];
                    if((minTargetQuest == null || qid < minTargetQuest.Id) && !q.CompleteCondition.Invoke(q, Share.Quests, true))
                    {
                        minTargetQuest = q;
                    }
                }
            }

            // Localized text built from the quest's name, or an empty string when no quest
            // qualifies.
            string text = minTargetQuest != null ? Lang.Instance.GetOrDefault("Quest.Info", minTargetQuest.Name, minTargetQuest.Name) : string.Empty;

            return text;
        }

        public void UpdateUnseen()
        {
            var total = 0;
            foreach (var id in EnumUtils.Values<AchievementId>())
            {
                var achievement = Share.User.Achievements[id];
                // Each achievement adds the levels reached but not yet collected; for example,
                // level 3 with 1 collected adds 2.
                total += achievement.Level - achievement.Collected;
            }
            total += Share.Quests.Collectable.Count;

            if (_unseenIndicator == null)
            {
                // The indicator is found on first use, inactive children included.
                _unseenIndicator = UnseenObj.GetComponentInChildren<UnseenNotifierIndicator>(true);
            }
            _unseenIndicator.SetCount(total);
        }

        internal void OnAchievementComplete(AchievementId id, int level)
        {
            // The id and level are not used; any completion shows the same warning and recounts.
            MessageBoxLayer.Warning(LangUtils.Lang("Achievements.AchievementComplete"), false);
            UpdateUnseen();
        }
    }
}
