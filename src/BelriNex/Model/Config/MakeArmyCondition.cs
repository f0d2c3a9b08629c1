/*
 * Quest condition that is met once CountArmy(allowIncomplete) on the PvE context reaches Weight.
 */
namespace BelriNex.Model.Config
{
	public class MakeArmyCondition : IQuestCondition
	{
		public readonly int Weight;

		public MakeArmyCondition(int weight)
		{
			Weight = weight;
		}

		public void Accept(IQuestConditionVisitor visitor)
		{
			visitor.Visit(this);
		}
		
		public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete)
		{
			return quests.PveContext.CountArmy(allowIncomplete) >= Weight;
		}
	}
}
