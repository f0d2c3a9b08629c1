/*
 * Quest condition that passes once the PvE context's PvP attack count reaches Count;
 * ProgressConditionVisitor reports the same two numbers as progress.
 */
using Common.Geometry;
using Common.Nexus;

using BelriNex.Model.Types;
using BelriNex.Model;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config {
	public class PvpAttackCondition : IQuestCondition {
		public readonly int Count;

		public PvpAttackCondition(int count) {
			Count = count;
		}

		public void Accept(IQuestConditionVisitor visitor) {
			visitor.Visit(this);
		}

		public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete) {
			return quests.PveContext.PvpAttacks >= Count;
		}
	}
}
