/*
 * Quest condition that is met once the quest's stored state value, looked up by quest id, reaches
 * Count.
 */
namespace BelriNex.Model.Config
{
	public class KillCountCondition : IQuestCondition
	{
		public readonly int Monster;
		public readonly int Count;
		
		public KillCountCondition(int monster, int count)
		{
			Monster = monster;
			Count = count;
		}

		public void Accept(IQuestConditionVisitor visitor)
		{
			visitor.Visit(this);
		}
		
		public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete)
		{
			return quests.State(quest.Id) >= Count;
		}
	}
}
