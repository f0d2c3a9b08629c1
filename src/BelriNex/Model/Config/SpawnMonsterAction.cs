/*
 * Quest action that spawns one monster at each quest point, tags each with the quest's Id, and
 * always returns true.
 */
using Common.Geometry;

namespace BelriNex.Model.Config {
    public class SpawnMonsterAction : IQuestCondition
    {
        public readonly int[] Monsters;

  public SpawnMonsterAction(int[] monsters)
  {
    Monsters = monsters;
  }

  public void Accept(IQuestConditionVisitor visitor)
  {
    visitor.Visit(this);
  }

  public bool Invoke(Quest quest, IQuestContext quests, bool allowIncomplete)
  {
    for (var i = 0; i < quest.Points.Length; ++i)
    {
      Vector point = quest.Points[i];
      // Monsters are reused cyclically, so Monsters must be non-empty when the quest has points.
      // Three points with Monsters [7, 9] spawn 7, 9 and 7.
      PveMapUtils.Spawn(quests.Map, point, Monsters[i % Monsters.Length], quest.Id);
    }

    return true;
  }
    }
}
