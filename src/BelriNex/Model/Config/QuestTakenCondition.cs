/*
 * Quest condition that holds once the quest context reports the stored Id as taken; it ignores the
 * quest being checked and allowIncomplete.
 */
namespace BelriNex.Model.Config {
    public class QuestTakenCondition : IQuestCondition
    {
        public int Id;

  public QuestTakenCondition(int id)
  {
    Id = id;
  }

  public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete)
  {
    return quests.IsTaken(Id);
  }

  public void Accept(IQuestConditionVisitor visitor)
  {
    visitor.Visit(this);
  }
    }
}
