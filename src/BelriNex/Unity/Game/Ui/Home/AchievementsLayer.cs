/*
 * Fills a scroll view with active quest panels and one panel per achievement, reusing existing
 * child objects and creating more from prefabs as needed. UpdateList rebuilds both lists and the
 * completed counter. It runs when the layer becomes active, when quest or achievement events fire
 * while the layer is on the scene stack, and after quest reward animations finish. A counter of
 * running reward animations holds that rebuild back until the last one ends.
 * ScrollToFirstUncollected centers the first panel with a collectable reward, checking quests
 * before achievements.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Unity.Game.Common;
using TMPro;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class AchievementsLayer : UiLayerWithFrame
    {
        public ScrollRect ScrollRect;
        public TextMeshProUGUI TotalCompleted;
        public GameObject AchievementPrefab;
        public GameObject BaseQuestPrefab;
        public Transform QuestsContent;
        public Transform AchievementsContent;
        public Toggle WallPostChecker;

        /// <summary>
        /// Number of reward animations started but not yet finished; it is reset to zero instead of
        /// going negative.
        /// </summary>
        private int _inAnimationProcess = 0;
        
        public void Init(Action onClose)
        {
            Header.SetClose(onClose);
            // The wall-post toggle is shown only when posting is possible, and OnRewardTaken reads
            // it only while it is shown.
            WallPostChecker.gameObject.SetActive(SocnetUtils.CanWallPost);
        }

        public void UpdateList()
        {
            var n = 0;
            // Taken and collectable quests are merged and sorted by their default ordering, and
            // those that BaseQuestPanel.IsOk rejects are skipped.
            var available = Share.Quests.Taken.ToList();
            available.AddRange(Share.Quests.Collectable);
            available.Sort();

            ProgressConditionVisitor visitor = null;
            
            foreach (var quest in available)
            {
                if (!BaseQuestPanel.IsOk(quest)) continue;

                BaseQuestPanel panel;
                // Child n is reused and reactivated when it exists; otherwise a new panel is
                // created under the content without keeping its world position.
                if (n < QuestsContent.childCount)
                {
                    panel = QuestsContent.GetChild(n).GetComponent<BaseQuestPanel>();
                    panel.gameObject.SetActive(true);
                }
                else
                {
                    panel = Instantiate(BaseQuestPrefab).GetComponent<BaseQuestPanel>();
                    panel.gameObject.transform.SetParent(QuestsContent, false);
                }

                // One visitor is created lazily and shared by every panel in this pass, so none is
                // built when no quest is shown.
                if (visitor == null) visitor = new ProgressConditionVisitor(Share.Quests);
                panel.Set(quest, visitor, OnRewardTaken, OnQuestRewardAnimationEnd);

                n++;
            }

            // Leftover panels from a longer earlier list are hidden rather than destroyed, so
            // later passes can reuse them.
            for (; n < QuestsContent.childCount; n++)
            {
                QuestsContent.GetChild(n).gameObject.SetActive(false);
            }

            var currentCount = 0;
            var total = 0;
            
            n = 0;
            // Achievement panels follow the enum order, and each id gets a panel on every pass.
            foreach (var id in EnumUtils.Values<AchievementId>())
            {
                var state = Share.User.Achievements[id];
                AchievementPanel c;
                if (n < AchievementsContent.childCount)
                {
                    c = AchievementsContent.GetChild(n).GetComponent<AchievementPanel>();
                }
                else
                {
                    c = Instantiate(AchievementPrefab).GetComponent<AchievementPanel>();
                    c.gameObject.transform.SetParent(AchievementsContent, false);
                }

                c.SetAchievement(id, state, false, OnRewardTaken, OnAchievementRewardAnimationEnd);
                currentCount += state.Level;
                // Each achievement adds 3 to the total and its level to the count, so four
                // achievements at levels 1, 0, 3 and 2 show 6/12.
                total += 3;
                
                n++;
            }

            TotalCompleted.text = string.Format("{0}/{1}", currentCount, total);
        }

        private void OnRewardTaken(PanelWithRewardAnimationBase panel)
        {
            if (WallPostChecker.gameObject.activeSelf && WallPostChecker.isOn)
            {
                SocnetUtils.DoPostAchievement();
            }
            
            // Counting the start lets the end handlers tell when every parallel animation has
            // finished.
            _inAnimationProcess++;
            panel.StartRewardAnimation();
        }

        private void OnQuestRewardAnimationEnd(PanelWithRewardAnimationBase panel)
        {
            _inAnimationProcess--;
            
            // Only the last animation to finish rebuilds the list; the reset to zero covers more
            // ends than starts.
            if (_inAnimationProcess <= 0)
            {
                _inAnimationProcess = 0;
                UpdateList();
            }

        }

        private void OnAchievementRewardAnimationEnd(PanelWithRewardAnimationBase panel)
        {
            _inAnimationProcess--;
            
            if (_inAnimationProcess <= 0)
            {
                _inAnimationProcess = 0;
                // Achievement rewards only scroll to the next collectable item; they do not
                // rebuild the list.
                ScrollToFirstUncollected();
            }
        }

        protected override void OnEnterSceneStack()
        {
            // These subscriptions pair with the removals in OnExitSceneStack, so the handlers stop
            // once the layer leaves the stack.
            Share.User.Achievements.Complete += OnAchievementComplete;
            Share.User.Pve.Quests.QuestTaken += OnQuestTaken;
            Share.User.Pve.Quests.QuestComplete += OnQuestComplete;
        }

        protected override void OnExitSceneStack()
        {
            Share.User.Achievements.Complete -= OnAchievementComplete;
            Share.User.Pve.Quests.QuestTaken -= OnQuestTaken;
            Share.User.Pve.Quests.QuestComplete -= OnQuestComplete;
        }

        private void OnQuestComplete(int q)
        {
            UpdateList();
        }

        private void OnQuestTaken(int q)
        {
            UpdateList();
        }

        private void OnAchievementComplete(AchievementId id, int level)
        {
            UpdateList();
        }

        protected override void ActiveChanged(bool value)
        {
            base.ActiveChanged(value);

            if (value)
            {
                UpdateList();
                ScrollToFirstUncollected();
            }
        }

        public void ScrollToFirstUncollected()
        {
            foreach(Transform c in QuestsContent)
            {
                var panel = c.GetComponent<BaseQuestPanel>();
                if (panel != null && panel.CanCollect())
                {
                    ScrollRect.CenterToItem(c.RectTransform());
                    // Centering is repeated one frame later, once layout for newly activated or
                    // created panels has had a frame to settle.
                    StartCoroutine(Scroller(c.RectTransform()));

                    return;
                }

            }
            foreach(Transform c in AchievementsContent)
            {
                var panel = c.GetComponent<AchievementPanel>();
                if (panel != null && panel.CanCollect())
                {
                    ScrollRect.CenterToItem(c.RectTransform());
                    StartCoroutine(Scroller(c.RectTransform()));
                    return;
                }
            }
        }
        
        IEnumerator Scroller(RectTransform rect)
        {
            yield return null;
            ScrollRect.CenterToItem(rect);
        }
    }
}
