/*
 * Quest condition that holds once the removed-flyer count from PveContext, queried with
 * allowIncomplete, reaches Count.
 */
namespace BelriNex.Model.Config {
    public class RemoveFlyerCondition : IQuestCondition
    {
        public readonly int Count;

  public RemoveFlyerCondition(int count)
  {
    Count = count;
  }

  public void Accept(IQuestConditionVisitor visitor)
  {
    visitor.Visit(this);
  }

  public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete)
  {
    return quests.PveContext.FlyersRemoved(allowIncomplete) >= Count;
  }
    }
}
