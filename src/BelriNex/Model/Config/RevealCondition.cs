/*
 * Quest condition that holds when the map reports every point of the quest as revealed; a quest
 * without points satisfies it. It keeps no state, so the shared Instance can serve every quest.
 */
using Common.Geometry;

namespace BelriNex.Model.Config {
    public class RevealCondition : IQuestCondition {
  #region Constructors

  public RevealCondition()
  {
  }

  #endregion

  #region Public members

  public static readonly RevealCondition Instance = new RevealCondition();
  public void Accept(IQuestConditionVisitor visitor)
  {
    visitor.Visit(this);
  }

  public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete)
  {
    foreach (var point in quest.Points)
    {
      if (!quests.Map.Revealed(point))
        return false;
    }

    return true;
  }
  #endregion
    }
}
