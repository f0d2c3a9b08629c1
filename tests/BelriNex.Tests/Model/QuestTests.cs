/*
 * Checks quest and achievement rewards: a build quest is taken when conditions are checked and
 * completed by placing a barracks, and an achievement earned by removing an obstacle pays gems and
 * experience exactly once.
 */
using BelriNex.GameServer;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using Xunit;
using static BelriNex.Tests.Model.ModelFixture;

namespace BelriNex.Tests.Model
{
    public class QuestTests
    {
        [Fact]
        public void BuildQuestIsTakenAndCompletedByBuilding()
        {
            var user = NewUser();
            var quests = user.Pve.Quests;
            // Quests are only taken when CheckConditions runs, so it must come before the IsTaken
            // check.
            quests.CheckConditions();
            Assert.True(quests.IsTaken(StarterConfig.BuildQuest));
            user.BuildDone(StarterConfig.Barracks, FreeSpot);
            Assert.True(quests.IsComplete(StarterConfig.BuildQuest));
            // 1000 gold, 200 for the barracks, 100 quest reward.
            Assert.Equal(900, user.City.Resources.Value.Gold);
        }

        [Fact]
        public void AchievementIsCollectedOnce()
        {
            var user = NewUser();
            Assert.Equal(ChangeCityReply.NotAvailable, user.Achievements.Collect(AchievementId.Obstacles, false));
            user.RemoveObstacle(0, true);
            // Completing a minute later finishes the obstacle removal; before it the achievement
            // could not be collected.
            user.Complete(user.Now + System.TimeSpan.FromMinutes(1));
            var experience = user.Experience;
            var gems = user.City.Resources.Value.Gems;
            Assert.Equal(ChangeCityReply.Success, user.Achievements.Collect(AchievementId.Obstacles, true));
            Assert.Equal(gems + 5, user.City.Resources.Value.Gems);
            Assert.Equal(experience + 10, user.Experience);
            Assert.Equal(ChangeCityReply.NotAvailable, user.Achievements.Collect(AchievementId.Obstacles, false));
        }
    }
}
