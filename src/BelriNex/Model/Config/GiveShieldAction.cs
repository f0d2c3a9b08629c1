/*
 * Quest action that grants a shield for the stored Duration through the PvE context, then always
 * reports success.
 */
using System;

namespace BelriNex.Model.Config
{
	public class GiveShieldAction : IQuestCondition
	{
		public readonly TimeSpan Duration;

		public GiveShieldAction(TimeSpan duration)
		{
			Duration = duration;
		}

		public void Accept(IQuestConditionVisitor visitor)
		{
			visitor.Visit(this);
		}
		
		public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete)
		{
			quests.PveContext.GiveShield(Duration);
			return true;
		}
	}
}
