/*
 * Quest condition that holds once PveContext reports HasName. It keeps no state, so one shared
 * Instance is enough.
 */
namespace BelriNex.Model.Config {
    public class SetNameCondition : IQuestCondition
    {
        #region Constructors

  public SetNameCondition()
  {
  }

  #endregion

  #region Public members

  public static readonly SetNameCondition Instance = new SetNameCondition();
  public void Accept(IQuestConditionVisitor visitor)
  {
    visitor.Visit(this);
  }

  public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete)
  {
    return quests.PveContext.HasName;
  }
#endregion
    }
}
