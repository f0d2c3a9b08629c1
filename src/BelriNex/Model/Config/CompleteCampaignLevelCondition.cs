/*
 * Quest condition that holds when the quest context reports the stored campaign and level pair
 * complete; Accept hands it to condition visitors.
 */
namespace BelriNex.Model.Config
{
    public class CompleteCampaignLevelCondition : IQuestCondition
    {
        public readonly int Campaign;
        public readonly int Level;

        public CompleteCampaignLevelCondition(int campaign, int level)
        {
            Campaign = campaign;
            Level = level;
        }

        public void Accept(IQuestConditionVisitor visitor)
        {
            visitor.Visit(this);
        }

        public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete)
        {
            return quests.IsCampaignLevelComplete(Campaign, Level);
        }
    }
}
