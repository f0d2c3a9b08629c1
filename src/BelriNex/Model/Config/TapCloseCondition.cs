/*
 * Quest condition whose Invoke always returns false, so it never completes a quest; it keeps no
 * state and is shared through Instance.
 */
namespace BelriNex.Model.Config {
    public class TapCloseCondition : IQuestCondition
    {
        #region Constructors

  public TapCloseCondition()
  {
  }

  #endregion

  #region Public members

  public static readonly TapCloseCondition Instance = new TapCloseCondition();
  public void Accept(IQuestConditionVisitor visitor)
  {
    visitor.Visit(this);
  }

  public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete)
  {
    return false;
  }
    #endregion
}
}
