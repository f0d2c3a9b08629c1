/*
 * Quest action that creates a new PveTreasure, carrying the configured resources and tagged with
 * the quest id, at each of the quest's points. It adds them to the map as dynamic content and then
 * reports success.
 */
using Common.Geometry;
using Common.Nexus;

using BelriNex.Model.Types;
using BelriNex.Model;
using BelriNex.Model.Types;

namespace BelriNex.Model.Config {
	public class PutTreasureAction : IQuestCondition {
		public readonly Resources Resources;

		public PutTreasureAction(Resources resources) {
			Resources = resources;
		}

		public void Accept(IQuestConditionVisitor visitor) {
			visitor.Visit(this);
		}

		public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete) {
			foreach(Vector pos in quest.Points) {
				PveTreasure treasure = new PveTreasure {
					Resources = Resources,
					Quest = quest.Id,
				};
				quests.Map.AddDynamic(pos, treasure);
			}
			return true;
		}
	}
}
