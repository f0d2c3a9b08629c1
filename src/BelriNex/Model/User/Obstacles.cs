/*
 * Keeps a city's obstacles in a list where each obstacle's Index equals its list position, and
 * tracks per group the time its next obstacle is due in NextObstacle. Group generation configs
 * drive spawning through the IGenerationContext callbacks, which pick a weighted random
 * description and place it; removal calls back into the group's generation to reschedule.
 * Fixed-position obstacles also occupy the city mask, set on add and cleared on removal. Through
 * IList only Add and Clear change the list, while Insert, RemoveAt, the indexer setter and public
 * Remove throw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using Random = Common.Nexus.Random;

namespace BelriNex.Model.User
{
  public class Obstacles : CityItem, IGenerationContext<int>, IEnumerable, ICollection<Obstacle>, IList<Obstacle>
  {
    /// <summary>
    /// Static, so each new instance replaces the logger for all instances.
    /// </summary>
    private static ILogger _log;

    public event Action<Obstacle> Added;
    public event Action<Obstacle> Changed;
    public event Action<Obstacle, DateTime, Cost> Removed;
    private readonly List<Obstacle> _obstacles = new List<Obstacle>();
    /// <summary>
    /// Seeded from the shared Random.Seed; Reseed replaces it.
    /// </summary>
    private MersenneTwister _random = new MersenneTwister((uint) Random.Seed);
    public bool IsReadOnly { get { return true; } }
    public DateTime[] NextObstacle { get; private set; }
    public bool TutorialGravesAdded { get; internal set; }


    public Obstacles(LogMaker.Factory logFactory, City city) : base(city)
    {
      _log = LogMaker.GetClassLogger(logFactory, typeof(Obstacles));
    }

    public void Reseed(int seed)
    {
      _random = new MersenneTwister((uint) seed);
    }

    public override void CreateDefault1()
    {
      ObstacleGroupConfig[] groups = Config.Obstacle.Groups;
      int count = groups.Length;
      NextObstacle = new DateTime[count];
      DateTime now = DateTime.UtcNow;
      for (int i = 0; i != Config.Obstacle.InitialObstacles.Length; i++)
      {
        InitialObstacle generation = Config.Obstacle.InitialObstacles[i];
        // Initial obstacles go in before scheduling, so each group's first delay sees its current
        // count.
        PutObstacle(Config.Obstacle[generation.Description], generation.Position);
      }
      for (int i = 0; i != count; i++)
      {
        SetNextObstacle(i, now);
      }
    }

    public override void SkipTime(TimeSpan duration)
    {
      for (int i = 0; i != NextObstacle.Length; i++)
      {
        // Each due time moves back by the skipped duration, as if that time had passed.
        NextObstacle[i] -= duration;
      }
      Modified();
    }

    public override void ConfigUpdated(ConfigItemId id)
    {
      if (id == ConfigItemId.Obstacle)
      {
        foreach (Obstacle s in _obstacles) 
        {
          // Descriptions are bound again by id, so obstacles pick up the reloaded config.
          s.Description = Config.Obstacle[s.DescriptionId];
        }
      }
    }

    public override void Complete()
    {
      if (City.Buildings.HqLevel() >= 2)
      {
        // Only group 3 is processed here, with HQ level 2 or higher and the instance generator; a
        // true result means the list changed.
        if (Config.Obstacle.Groups[3].Generation.Process(Now, ref NextObstacle[3], 3, this, _random))
        {
          Modified();
        }
      }
    }

    public IEnumerator<Obstacle> GetEnumerator()
    {
      return _obstacles.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return _obstacles.GetEnumerator();
    }

    void ICollection<Obstacle>.Clear()
    {
      _obstacles.Clear();
      Modified();
    }

    public Obstacle At(FVector p)
    {
      // A linear scan returns the first obstacle whose rect contains the point, or null.
      for (int i = 0; i < _obstacles.Count; i++)
      {
        Obstacle obstacle = _obstacles[i];
        if (obstacle.Rect.Contains(p))
        {
          return obstacle;
        }
      }
      return null;
    }

    public void Add(Obstacle item)
    {
      DoAdd(item);
    }
    
    public void SpawnGraves(int count)
    {
      for (int i = 0; i != count; i++)
      {
        // Group 0 is drawn with a null generator, and failed placements are not retried.
        PutRandomObstacle(0, null); 
      }
      Modified();
    }

    public void AddGraves(FVector[] graves, bool tutorial)
    {
      if (tutorial)
      {
        // The tutorial flag is set even if no grave fits.
        TutorialGravesAdded = true;
      }
      bool added = false;
      ObstacleDescription grave = Config.Obstacle[Obstacle.Grave];
      foreach (FVector pos in graves)
      {
        Obstacle obstacle = new Obstacle(grave) { Position = pos, Rotation = Rotation.R0};
        // Graves that fail the location check are skipped silently.
        if (City.CheckLocation(obstacle.Rect, null, false) == ChangeCityReply.Ok)
        {
          DoAdd(obstacle);
          added = true;
        }
      }
      if (added)
      {
        Modified();
      }
    }

    public void RemoveGraves()
    {
      int count = 0;
      // Compacts in place: kept obstacles slide down with Index rewritten, and each grave's mask
      // is cleared. For [A, grave, B], B moves to slot 1 and slot 2 is cut off.
      for (int i = 0; i != _obstacles.Count; i++)
      {
        if (_obstacles[i].DescriptionId != Obstacle.Grave)
        {
          if (count != i)
          {
            _obstacles[count] = _obstacles[i];
            _obstacles[count].Index = count;
          }
          count++;
        }
        else
        {
          City.ClearMask(CityObjectUtils.ObjectRect(_obstacles[i]), true);
        }
      }
      // When no grave was found nothing changed, so no blocks are marked.
      if (count != _obstacles.Count)
      {
        _obstacles.RemoveRange(count, _obstacles.Count - count);
        City.CheckMask();
        Modified();
        SetModified(UserBlock.Header);
      }
    }

    public bool Contains(Obstacle item)
    {
      return _obstacles.Contains(item);
    }

    public void CopyTo(Obstacle[] array, int arrayIndex)
    {
      _obstacles.CopyTo(array, arrayIndex);
    }

    public bool Remove(Obstacle item)
    {
      throw new NotSupportedException();
    }

    public int Count
    {
      get { return _obstacles.Count; }
    }

    public void Enter(DateTime now)
    {
      ObstacleConfig config = Config.Obstacle;
      bool has_hq2 = City.Buildings.HqLevel() >= 2;
      // Group 0 is skipped and group 3 needs HQ level 2; these calls pass a null generator, unlike
      // Complete.
      for (int i = 1; i != config.Groups.Length; i++)
      {
        if (i == 3 && !has_hq2)
        {
          continue;
        }
        if (config.Groups[i].Generation.Process(now, ref NextObstacle[i], i, this, null))
        {
          Modified();
        }
      }
    }

    public int IndexOf(Obstacle item)
    {
      return _obstacles.IndexOf(item);
    }

    public void Insert(int index, Obstacle item)
    {
      throw new NotSupportedException();
    }

    public void RemoveAt(int index)
    {
      throw new NotSupportedException();
    }

    public Obstacle this[int index]
    {
      get { return _obstacles[index]; }
      set { throw new NotSupportedException(); }
    }

    internal void NotifyChanged(Obstacle obstacle)
    {
      if (Changed != null)
      {
        Changed(obstacle);
      }
    }

    private void Modified()
    {
      SetModified(UserBlock.Obstacles);
    }

    internal void Remove(Obstacle item, DateTime when, Cost reward)
    {
      int groupId = item.Description.Group;
      int index = item.Index;
      int last = _obstacles.Count - 1;
      // Swap-remove: the last obstacle fills the gap and takes its Index, so order is not kept but
      // nothing has to shift.
      if (index != last)
      {
        _obstacles[index] = _obstacles[last];
        _obstacles[index].Index = index;
      }
      _obstacles.RemoveAt(last);
      // Rescheduling runs after the removal, so the group count already excludes this obstacle.
      Config.Obstacle.Groups[groupId].Generation.Update(Now, ref NextObstacle[groupId], groupId, CountOfGroup, _random);
      SetModified(UserBlock.Header);
      Modified();
      // Only fixed-position obstacles hold mask cells.
      if (item.Description.FixedPosition)
      {
        City.ClearMask(CityObjectUtils.ObjectRect(item), false);
      }
      if (Removed != null)
      {
        Removed(item, when, reward);
      }
    }

    private int CountOfGroup(int group)
    {
      int count = 0;
      for (int i = 0; i < _obstacles.Count; i++)
      {
        Obstacle obstacle = _obstacles[i];
        if (obstacle.Description.Group == group)
        {
          count++;
        }
      }
      return count;
    }

    internal void SetNextObstacle(DateTime[] values)
    {
      ObstacleGroupConfig[] groups = Config.Obstacle.Groups;
      int count = groups.Length;
      // A missing or wrongly sized array is rebuilt: saved entries are kept by index and the rest
      // are scheduled from a single UtcNow reading. With 3 saved times and 5 groups, groups 3 and
      // 4 get new delays.
      if (values == null || values.Length != count)
      {
        NextObstacle = new DateTime[count];
        DateTime? now = null;
        for (int i = 0; i != count; i++)
        {
          if (values != null && i < values.Length)
          {
            NextObstacle[i] = values[i];
          }
          else
          {
            if (now == null)
            {
              now = DateTime.UtcNow;
            }
            SetNextObstacle(i, now.Value);
          }
        }
        Modified();
      }
      else
      {
        // A matching array is adopted as the same reference.
        NextObstacle = values;
      }
    }

    internal void DoAdd(Obstacle value, bool canOverlap = false)
    {
      value.Parent = this;
      // Index is the count before adding, which keeps Index equal to the list position.
      value.Index = _obstacles.Count;
      _obstacles.Add(value);
      if (value.Description.FixedPosition)
      {
        City.SetMask(value, canOverlap);
      }
      if (Added != null)
      {
        Added(value);
      }
    }

    private bool PutRandomObstacle(int group, MersenneTwister random)
    {
      ObstacleConfig config = Config.Obstacle;
      int totalWeight = 0;
      for (int i = 0; i != config.Descriptions.Length; i++)
      {
        ObstacleDescription description = config.Descriptions[i];
        if (description.Group == group)
        {
          totalWeight += description.Weight;
        }
      }
      // Weighted pick: with weights 3 and 1 the total is 4, so a draw of 2 drops below zero at the
      // first description and a draw of 3 at the second. With no description in the group, nothing
      // is placed and it returns false.
      int value = totalWeight > 0 ? Random.Next(random, totalWeight) : -1;
      for (int i = 0; i != config.Descriptions.Length; i++)
      {
        ObstacleDescription description = config.Descriptions[i];
        if (description.Group == group)
        {
          value -= description.Weight;
          if (value < 0)
          {
            return PutObstacle(description, null, random);
          }
        }
      }
      return false;
    }

    bool IGenerationContext<int>.Generate(int key, MersenneTwister random)
    {
      return PutRandomObstacle(key, random);
    }

    int IGenerationContext<int>.Count(int key)
    {
      return CountOfGroup(key);
    }

    private bool PutObstacle(ObstacleDescription description, FVector? temp = null, MersenneTwister random = null)
    {
      // Rotation is one of four values drawn from the given generator.
      Rotation rotation = (Rotation) Random.Next(random, 4);
      FVector pos = FVector.Zero;
      if (description.FixedPosition)
      {
        if (temp != null)
        {
          FSize size = description.Size(rotation);
          ChangeCityReply canGo = City.CheckLocation(size, temp.Value, rotation, null);
          if (canGo != ChangeCityReply.Ok)
          {
            // The logged point is the top-left corner, because positions are centers.
            _log.Error("Bad obstacle position {0}: {1}", temp.Value - size/2, canGo);
            return false;
          }
        }
        else
        {
          // Without a requested spot, a random free place is searched, and finding none means no
          // obstacle. Non-fixed obstacles keep FVector.Zero.
          temp = City.FindRandomFreePlace(description, rotation);
          if (temp == null)
          {
            return false;
          }
        }

        pos = temp.Value;
      }

      int reward = Random.Next(random, 100);
      Obstacle created = new Obstacle(description) { Position = pos, Rotation = rotation, Reward = reward };
      DoAdd(created);
      Modified();
      return true;
    }

    private void SetNextObstacle(int i, DateTime now)
    {
      // The delay depends on how many obstacles the group holds at this moment.
      NextObstacle[i] = now + Config.Obstacle.Groups[i].Generation.RandomDelay(CountOfGroup(i), _random);
    }

    public void GenerateFlyers(KeyValuePair<int, int>[] flyers)
    {
      for (int i = 0; i != flyers.Length; i++)
      {
        int presentCount = 0;
        for (int j = 0; j != _obstacles.Count; j++)
        {
          if (_obstacles[j].DescriptionId == flyers[i].Key)
          {
            presentCount++;
          }
        }

        ObstacleDescription type = Config.Obstacle[flyers[i].Key];
        // Tops each id up to its target count. Surplus obstacles are never removed, and a failed
        // placement still uses up one attempt.
        for (; presentCount < flyers[i].Value; presentCount++)
        {
          PutObstacle(type, null, _random);
        }
      }
    }
  }
}
