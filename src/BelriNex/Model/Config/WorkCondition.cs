/*
 * Quest condition that holds when the low Works.Length bits of the quest's state are all set.
 */
namespace BelriNex.Model.Config {
    public class WorkCondition : IQuestCondition
    {
        public readonly string[] Works;

  public WorkCondition(string[] works)
  {
    Works = works;
  }

  public void Accept(IQuestConditionVisitor visitor)
  {
    visitor.Visit(this);
  }

  public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete)
  {
    // Three works give mask 7, so state 13 (binary 1101) fails and state 15 passes.
    var mask = (1 << Works.Length) - 1;
    return (quests.State(quest.Id) & mask) == mask;
  }
    }
}
