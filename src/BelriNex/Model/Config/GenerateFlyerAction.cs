/*
 * Quest action that asks the PvE context to generate the given flyer pairs. It reports success at
 * once, so the quest step never waits on it.
 */
using System.Collections.Generic;

namespace BelriNex.Model.Config
{
	public class GenerateFlyerAction : IQuestCondition
	{
		public readonly KeyValuePair<int, int>[] Flyers;

		public GenerateFlyerAction(KeyValuePair<int, int>[] flyers)
		{
			Flyers = flyers;
		}

		public void Accept(IQuestConditionVisitor visitor)
		{
			visitor.Visit(this);
		}
		
		public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete)
		{
			quests.PveContext.GenerateFlyers(Flyers);
			return true;
		}
	}
}
