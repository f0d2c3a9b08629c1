/*
 * Static city obstacle copied from the defender's layout: description, size, position and rotation
 * are read once from the obstacle config. It is always alive, does nothing on a tick and belongs
 * to neither side.
 */
using BelriNex.Model.Config;
using Common.Geometry;
using BelriNex.Model.User;

namespace BelriNex.Model.Battle
{
  public class BattleObstacle : BattleObject, IBattleCityObject
  {
    readonly FSize _size;

    public BattleObstacle(Battle battle, DefenderObstacle obstacle)
    {
      Battle = battle;
      var d = Battle.Config.Obstacle;
      Description = d[obstacle.DescriptionId];
      // The size comes from the obstacle config through the obstacle's Size helper.
      _size = obstacle.Size(d);
      Position = obstacle.Position;
      Rotation = obstacle.Rotation;
    }

    public ObstacleDescription Description { get; private set; }

    public Rotation Rotation { get; private set; }

    public override FSize Size => _size;

    public ICityObjectDescription CityObjectDescription => Description;

    public override BattleObjectType Type => BattleObjectType.Obstacle;
    public override bool Alive => true;

    public override BattleSide Side => BattleSide.None;

    public override void Tick(int tick){}

    FVector ICityObject.Position => Position;
  }
}
