/*
 * Quest condition whose Invoke returns false for any quest and context, so a quest gated on it can
 * never pass; Instance is a shared ready-made value.
 */
using Common.Geometry;
using Common.Nexus;

using BelriNex.Model.Types;
using BelriNex.Model;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config {
	public class NeverCondition : IQuestCondition {
		public static readonly NeverCondition Instance = new NeverCondition();

		public NeverCondition() {}

		public void Accept(IQuestConditionVisitor visitor) {
			visitor.Visit(this);
		}

		public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete) {
			return false;
		}
	}
}
