/*
 * Quest condition that holds once none of the quest's points still holds a PveTreasure belonging
 * to this quest. Treasure tagged with another quest does not block it, and a quest without points
 * passes at once.
 */
using Common.Geometry;

namespace BelriNex.Model.Config {
    public class TakeTreasureCondition : IQuestCondition
    {
        #region Constructors

  public TakeTreasureCondition()
  {
  }

  #endregion

  #region Public members

  public static readonly TakeTreasureCondition Instance = new TakeTreasureCondition();
  public void Accept(IQuestConditionVisitor visitor)
  {
    visitor.Visit(this);
  }

  public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete)
  {
    IPveMap map = quests.Map;
    foreach (Vector point in quest.Points)
    {
      var t = map[point].Content as PveTreasure;
      if (t != null && t.Quest == quest.Id)
        return false;
    }

    return true;
  }
    #endregion
}
}
