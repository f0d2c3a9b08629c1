/*
 * Quest action that gives the player Count units of the given description and level through the
 * PvE context. Invoke always returns true, so the action completes on its first run.
 */
namespace BelriNex.Model.Config
{
	public class GiveUnitsAction : IQuestCondition
	{
		public readonly int Description;
		public readonly int Level;
		public readonly int Count;

		public GiveUnitsAction(int description, int level, int count)
		{
			Description = description;
			Level = level;
			Count = count;
		}

		public void Accept(IQuestConditionVisitor visitor)
		{
			visitor.Visit(this);
		}
		
		public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete)
		{
			quests.PveContext.GiveUnits(Description, Level, Count);
			return true;
		}
	}
}
