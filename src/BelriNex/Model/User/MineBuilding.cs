/*
 * Models a resource mine whose stock is never stored but derived from the time since
 * ProductionStart at the level's hourly Production rate, capped at Capacity. Collecting all,
 * taking part and finishing construction move ProductionStart instead of keeping a count. A boost
 * window adds extra virtual time for its overlap with the production period. SkipTime shifts the
 * stored times back so the same formulas see more elapsed time.
 */
using BelriNex.Model.Types;
using System;
using System.Text;
using Common.Nexus;
using BelriNex.Model.Config;

namespace BelriNex.Model.User
{
  public class MineBuilding : Building, IBoostable, ISkipable
  {
    public const int MinCountToCollect = 5;
    private const int MillisecondsPerHour = 3600000;

    public MineBuilding()
    {
    }

    BelriNex.Model.Config.BoostConfig IBoostable.Config
    {
      get { return MineLevel.Boost; }
    }

    public DateTime ProductionStart { get; internal set; }
    public DateTime BoostStart { get; internal set; }
    public DateTime BoostStop { get; internal set; }

    public TimeSpan BoostLeft
    {
      get { return TimeSpan.Zero; }
    }

    public bool CanBeCollected
    {
      // Collection needs MinCountToCollect units per level, so level 3 needs 15, and is never
      // allowed while under construction.
      get { return ResourceAvailable() >= MinCountToCollect*Level && !UnderConstruction; }
    }

    public MineLevel MineLevel
    {
      get { return (MineLevel) LevelDescription; }
    }

    public override void DoneConstruction(DateTime start, DateTime finish)
    {
      if (Level > 0)
      {
        int available = 0;
        MineLevel level = (MineLevel) NextLevelDescription;
        // Converts a stock into the milliseconds needed to produce it at the next level's hourly
        // rate, so ProductionStart can be set that far before finish.
        long timeInMs = (long) available*MillisecondsPerHour/level.Production;
        ProductionStart = finish - TimeSpan.FromMilliseconds(timeInMs);
      }
      else
      {
        ProductionStart = finish;
      }
      base.DoneConstruction(start, finish);
      Modified();
    }

    public int ResourceAvailable(DateTime? preWhen = null)
    {
      DateTime when = preWhen != null ? preWhen.Value : Parent.Now;
      if (when < ProductionStart || Level <= 0)
      {
        return 0;
      }
      TimeSpan time = when - ProductionStart;
      DateTime boostSince = MathUtils.Max(ProductionStart, BoostStart);
      DateTime boostTill = MathUtils.Min(when, BoostStop);
      if (boostTill > boostSince)
      {
        BoostConfig config = this.BoostConfig();
        if (config.Power != 0)
        {
          // Boosted time counts Power times, because the overlap with the boost window is added
          // again times Power - 1. With Production 120 per hour, 30 minutes elapsed and a 10
          // minute overlap at Power 2, time becomes 40 minutes and the mine holds 80 units.
          time += MathUtils.Mul(boostTill - boostSince, config.Power - 1);
        }
      }
      MineLevel level = MineLevel;
      return (int) Math.Min(level.Capacity, level.Production*time.TotalMilliseconds/MillisecondsPerHour);
    }

    public bool CanCollectNow()
    {
      return ResourceAvailable() > 0;
    }

    public override int ExtraBlock
    {
      get { return 2; }
    }

    public override void Accept(IBuildingVisitor visitor)
    {
      visitor.Visit(this);
    }

    public int TakeResources()
    {
      int taken = ResourceAvailable();
      if (taken > 0)
      {
        // Restarting the clock empties the mine; when nothing is taken, ProductionStart is left as
        // it was.
        ProductionStart = Parent.Now;
        Modified();
      }
      return taken;
    }

    public void TakeResources(int amount)
    {
      if (amount > 0)
      {
        int available = ResourceAvailable() - amount;
        if (available < 0)
        {
          available = 0;
        }
        // The remainder is kept by moving ProductionStart back by the time it takes at the
        // unboosted rate: 30 units left at Production 60 puts it 30 minutes before now.
        long timeInMs = (long) available*MillisecondsPerHour/MineLevel.Production;
        ProductionStart = Parent.Now - TimeSpan.FromMilliseconds(timeInMs);
        Modified();
      }
    }

    protected override void AppendFields(StringBuilder builder)
    {
      base.AppendFields(builder);
      builder.Append(",productionStart=").Append(ProductionStart);
      builder.Append(",available=").Append(ResourceAvailable());
    }

    public override BuildingFill Fill
    {
      get
      {
        return BuildingUtils.PercentToFill((float)ResourceAvailable()/MineLevel.Capacity);
      } 
      set
      {
        throw new NotSupportedException();
      }
    }

    public void SkipTime(TimeSpan duration)
    {
      // ProductionStart moves back only when that stays above DateTime.MinValue, and the boost
      // window moves only when a boost was ever set.
      if (DateTime.MinValue + duration < ProductionStart)
      {
        ProductionStart -= duration;
      }
      if (BoostStart > DateTime.MinValue)
      {
        BoostStart = BoostStart - duration;
        BoostStop = BoostStop - duration;
      }
      Modified();
    }

    public void Boost()
    {
      BoostStart = Parent.Now;
      BoostStop = BoostStart + this.BoostConfig().Duration;
      Modified();
      Parent.NotifyChanged(this, BuildingChangeReason.Boosted);
    }

    public DateTime FullTime()
    {
      if (UnderConstruction)
      {
        return DateTime.MinValue;
      }
      MineLevel level = MineLevel;
      // Time to fill from empty at the unboosted rate: Capacity 600 at Production 120 gives 5
      // hours after ProductionStart; under construction the result is DateTime.MinValue.
      long timeInMs = (long) level.Capacity*MillisecondsPerHour/level.Production;
      return ProductionStart + TimeSpan.FromMilliseconds(timeInMs);
    }
  }
}
