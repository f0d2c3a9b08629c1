/*
 * Abstract base for everything on the battlefield, holding the owning battle, position and id, and
 * requiring size, type, liveness, side and a per-tick update from subclasses. ToString prints the
 * short class name followed by fields that subclasses extend by overriding AppendFields.
 */
using System;
using System.Text;
using Common.Geometry;

namespace BelriNex.Model.Battle
{
  public abstract class BattleObject
  {
    /// <summary>
    /// Type lists that BattleObjectsPack walks to enumerate buildings, with and without obstacles.
    /// </summary>
    public static readonly BattleObjectType[] BuildingTypes = new[]
        {
          BattleObjectType.BldGeneric, BattleObjectType.BldResource, BattleObjectType.BldTower,
          BattleObjectType.BldWall, BattleObjectType.Obstacle
        };
    public static readonly BattleObjectType[] BuildingTypesWithoutObstacles = new[]
        {
          BattleObjectType.BldGeneric, BattleObjectType.BldResource, BattleObjectType.BldTower,
          BattleObjectType.BldWall
        };
    public Battle Battle;
    public FVector Position { get; set; }
    public int Id;
    public abstract FSize Size { get; }
    public abstract BattleObjectType Type{get;}
    public abstract bool Alive { get; }
    public abstract BattleSide Side { get; }
    public abstract void Tick(int tick);
    /// <summary>
    /// Does nothing by default; only subclasses that override it take damage.
    /// </summary>
    public virtual void Hit(int damage) {
    }

    public virtual bool IsKamikadzeee => false;

    protected virtual void AppendFields(StringBuilder builder) {
      builder.Append(",id=").Append(Id);
      builder.Append(",x=").Append(Position.X);
      builder.Append(",y=").Append(Position.Y);
    }

    /// <summary>
    /// Produces e.g. "[BattleObstacle,id=3,x=..,y=..]", using the text after the last dot of the
    /// full type name.
    /// </summary>
    public override string ToString() {
      var t= GetType().ToString();
      var i = t.LastIndexOf('.')+1;
      StringBuilder b = new StringBuilder();
      b.Append('[');
      b.Append(t,i, t.Length-i);
      AppendFields(b);
      b.Append(']');
      return b.ToString();
    }
  }
}
