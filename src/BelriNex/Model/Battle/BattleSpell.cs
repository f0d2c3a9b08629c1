/*
 * Abstract base for attacker spells: it looks up the spell description in the battle config and
 * records the level, the target position and the tick at which the spell was created.
 */
using BelriNex.Model.Config;
using Common.Geometry;

namespace BelriNex.Model.Battle
{
  public abstract class BattleSpell : BattleObject
  {
    protected BattleSpell(Battle battle, int description, int level, FVector pos) {
      Description = battle.Config.Spell[description];
      Level = level;
      StartTick = battle.CurrentTick;
      Battle = battle;
      Position = pos;
    }
    public SpellDescription Description { get; private set; }
    public int Level { get; private set; }
    public int StartTick { get; private set; }


    public override FSize Size => new FSize(0,0, true);

    public override BattleObjectType Type => BattleObjectType.Spell;
    public override bool Alive => true;
    public override BattleSide Side => BattleSide.Attacker;

   
  }
}
