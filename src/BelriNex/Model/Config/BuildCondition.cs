/*
 * Quest condition met when the PvE context counts at least Count buildings among the given
 * descriptions at the required level.
 */
using BelriNex.Model.Types;

namespace BelriNex.Model.Config
{
    public class BuildCondition : IQuestCondition
    {
        public readonly int[] Descriptions;
        public readonly int Level;
        public readonly int Count;

        public BuildCondition(int[] descriptions, int level, int count)
        {
            Descriptions = descriptions;
            Level = level;
            Count = count;
        }

        public void Accept(IQuestConditionVisitor visitor)
        {
            visitor.Visit(this);
        }

        public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete)
        {
            // When incomplete quests are allowed, the level requirement drops to 0, so any
            // matching building counts.
            return quests.PveContext.CountBuilding(Descriptions, allowIncomplete ? 0 : Level) >= Count;
        }
    }
}
