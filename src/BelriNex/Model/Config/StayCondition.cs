/*
 * Quest condition that holds while the map is Idle or Explore and its current Position equals one
 * of the quest's points.
 */
using Common.Geometry;

namespace BelriNex.Model.Config {
    public class StayCondition : IQuestCondition
    {
        public StayCondition() {
        }

        public static readonly StayCondition Instance = new StayCondition();
        public void Accept(IQuestConditionVisitor visitor)
        {
            visitor.Visit(this);
        }

        public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete)
        {
            var status = quests.Map.Status;
            // Any other status, such as Sail, fails even when the position matches.
            if (status != PveStatus.Idle && status != PveStatus.Explore)
              return false;
            var point = quests.Map.Position;
            foreach (var p in quest.Points)
            {
              if (p == point)
                return true;
            }
            return false;
        }
    }
}
