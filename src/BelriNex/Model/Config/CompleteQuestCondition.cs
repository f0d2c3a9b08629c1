/*
 * Quest condition that holds when at least one listed quest id is complete; it returns at the
 * first match, and an empty Ids array yields false.
 */
namespace BelriNex.Model.Config
{
    public class CompleteQuestCondition : IQuestCondition
    {
        public int[] Ids;

        public CompleteQuestCondition(int[] ids)
        {
            Ids = ids;
        }

        public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete)
        {
            foreach (var id in Ids)
            {
                if (quests.IsComplete(id))
                    return true;
            }
            return false;
        }

        public void Accept(IQuestConditionVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
