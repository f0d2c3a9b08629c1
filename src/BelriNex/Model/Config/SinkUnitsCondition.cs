/*
 * Quest condition that calls the map's SinkUnits on every evaluation and then returns false, so it
 * never completes a quest by itself.
 */
namespace BelriNex.Model.Config {
    public class SinkUnitsCondition : IQuestCondition
    {
        #region Constructors

  public SinkUnitsCondition()
  {
  }

  #endregion

  #region Public members

  public static readonly SinkUnitsCondition Instance = new SinkUnitsCondition();
  public void Accept(IQuestConditionVisitor visitor)
  {
    visitor.Visit(this);
  }

  public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete)
  {
    quests.Map.SinkUnits();

    return false;
  }
    #endregion
}
}
