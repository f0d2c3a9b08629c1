/*
 * Holds the content for one quest row: its size, the quest id and a progress visitor. CanCollect
 * reports whether Share.Quests.Collectable holds this id. OnRewardAnimationEnd is a static
 * callback shared by every instance, and it is null until some code assigns it.
 */
using System;
using BelriNex.Model.Config;

namespace BelriNex.Unity.Game.Ui.Scroll
{
    public class QuestItemContent : AchievementContentBase
    {
        public static Action OnRewardAnimationEnd;

        public QuestItemContent(UnityEngine.Vector2 size, int id, ProgressConditionVisitor progress)
            : base(size)
        {
            Id = id;
            Progress = progress;
        }

        public int Id { get; private set; }
        public ProgressConditionVisitor Progress { get; private set; }

        public override bool CanCollect()
        {
            return Share.Quests.Collectable.Contains(Id);
        }

        public override string ToString()
        {
            return string.Format("Quest id {0}", Id);
        }
    }
}
