/*
 * Quest condition that holds only while the map status is Sail and the map's Destination equals
 * one of the quest's points; allowIncomplete is not used.
 */
using System.Linq;
using Common.Geometry;

namespace BelriNex.Model.Config {
    public class SailingCondition : IQuestCondition
    {
        #region Constructors

  public SailingCondition()
  {
  }

  #endregion

  #region Public members

  public static readonly SailingCondition Instance = new SailingCondition();
  public void Accept(IQuestConditionVisitor visitor)
  {
    visitor.Visit(this);
  }

  public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete)
  {
      if (quests.Map.Status != PveStatus.Sail)
          return false;
      // Checks Destination, not the current Position that StayCondition checks.
      var point = quests.Map.Destination;
      return quest.Points.Any(p => p == point);
  }
    }
    #endregion
}
