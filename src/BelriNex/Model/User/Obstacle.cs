/*
 * Represents one placed obstacle and its binary form. Size and Rect follow the description's size
 * for the current Rotation, with Position as the center. Index mirrors the obstacle's place in its
 * parent list. ObstacleIo writes a version marker before the fields and reads the reward only from
 * version 2 on.
 */
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Model.User
{
  public class Obstacle : ICityObject
  {
    public const int Grave = 1;
    public int Index;

    public Obstacle(ObstacleDescription description)
    {
      Description = description;
    }

    public Obstacles Parent { get; internal set; }
    public ObstacleDescription Description { get; internal set; }
    public FVector Position { get; internal set; }
    public Rotation Rotation { get; internal set; }

    public FSize Size
    {
      get { return Description.Size(Rotation); }
    }

    public int Reward { get; internal set; }

    public override string ToString()
    {
      // Doubled braces print literal braces around the field list.
      return string.Format("{{Type: {0}, Name: {1}, Index: {2}, Position: {3}, Rotation: {4}, Reward: {5}}}",
                           Description.Id, Description.Name, Index, Position, Rotation, Reward);
    }
    
    public void Locate(FVector pos, Rotation rotation)
    {
      // The old footprint is cleared before the move, so the city mask is set again for the new
      // position and rotation.
      Parent.City.ClearMask(CityObjectUtils.ObjectRect(this), true);
      Position = pos;
      Rotation = rotation;
      Parent.City.SetMask(this, false);
    }

    public FRect Rect
    {
      get { return FRect.FromCenterAndSize(Position, Description.Size(Rotation)); }
    }

    public int DescriptionId
    {
      get { return Description.Id; }
    }
  }

  public static class ObstacleIo
  {
    public static void WriteObstacle(this ByteWriter writer, Obstacle obstacle)
    {
      // Field order here must match ReadObstacle exactly.
      writer.Write7BitEncodedInt(2); // version
      writer.Write7BitEncodedInt(obstacle.DescriptionId);
      writer.Write7BitEncodedInt((int)obstacle.Rotation);
      writer.WritePosition(obstacle.Position);
      writer.Write7BitEncodedInt(obstacle.Reward);
    }

    public static Obstacle ReadObstacle(this ByteReader reader, ObstacleConfig config)
    {
      int version = reader.Read7BitEncodedInt();
      int type = reader.Read7BitEncodedInt();
      // Data written at version 1 carries no reward, so the reward is read as 0.
      Obstacle obstacle = new Obstacle(config[type]) 
        { 
          Rotation = (Rotation)reader.Read7BitEncodedInt(),
          Position = reader.ReadPosition(),
          Reward = version >= 2 ? reader.Read7BitEncodedInt() : 0,
        };
      return obstacle;
    }
  }
}
