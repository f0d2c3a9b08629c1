/*
 * Quest condition that holds once none of the quest's map points carries a PveFight tagged with
 * this quest, such as those PveMapUtils.Spawn places. One shared Instance serves every quest.
 */
using Common.Geometry;

namespace BelriNex.Model.Config
{
	public class KillMonsterCondition : IQuestCondition
	{
		public static readonly KillMonsterCondition Instance = new KillMonsterCondition();
		
		public void Accept(IQuestConditionVisitor visitor)
		{
			visitor.Visit(this);
		}
		
		public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete)
		{
			var map = quests.Map;
			foreach (var point in quest.Points)
			{
				var fight = map[point].Content as PveFight;
				if (fight != null && fight.Quest == quest.Id)
				{
					return false;
				}
			}
			return true;
		}
	}
}
