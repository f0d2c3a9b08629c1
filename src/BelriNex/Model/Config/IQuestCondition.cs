/*
 * A quest step that takes visitors and is evaluated by Invoke against a quest and its context.
 */
using BelriNex.Model.User;

namespace BelriNex.Model.Config
{
	public interface IQuestCondition
	{
		void Accept(IQuestConditionVisitor visitor);
		bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete);
	}
}
