/*
 * Wraps one defender building from the saved city as a live battle object. The constructor copies
 * level, placement and flags, picks a battle type through BattleBuildingTypeUpdater, then sets hit
 * points, an optional tower, trap or clan-bunker behaviour, and collision rectangles. Stored
 * resources are tied to remaining hit points, so each hit hands a proportional share to the battle
 * and the fill level falls with health. The colliders built in Complete back the point tests at
 * the end of the file.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using Common.Geometry;
using Common.Nexus;

namespace BelriNex.Model.Battle
{

  public class BattleBuilding : LiveBattleObject, IBattleCityObject, IBuilding
  {
    public readonly bool Disarmed;
    public Resources Resources;
    /// <summary>
    /// Starts far in the past so RecentlyTargeted is false until a real targeting tick is recorded.
    /// </summary>
    public int LastTickAsTarget = -100000;
    public BattleBuilding(Battle battle, DefenderBuilding input, int index)
    {
      Battle = battle;
      Description = Battle.Config.Building[input.DescriptionId];
      Index = index;
      Level = input.Level;
      Position = input.Position;
      Rotation = input.Rotation;
      UnderConstruction = (input.Flags & DefenderBuildingFlags.UnderConstruction) != 0;
      Disarmed = (input.Flags & DefenderBuildingFlags.Disarmed) != 0;
      Resources = input.Resources;
      // UpdateType must run before Complete, which reads Type to choose a behaviour; both rely on
      // Level and UnderConstruction being set above.
      UpdateType();
      Complete(battle.Pve);
    }
    FVector ICityObject.Position => Position;

    public BuildingDescription Description { get; private set; }
    public int Level { get; set; }
    public Rotation Rotation { get; set; }
    public override BattleSide Side => BattleSide.Defender;
    public bool UnderConstruction { get; private set; }
    public BuildingLevel LevelDescription => Description.Level(Level);
    public override FSize Size => BelriNex.Model.User.BuildingExtensions.Size(this);
    public override int MaxHitPoints => LevelDescription.HitPoints;
    public override BattleObjectType Type => _type;
    private BattleObjectType _type;
    /// <summary>
    /// Percent of hit points lost, rounded down by integer division; e.g. 1000 max and 250 left
    /// gives 750*100/1000 = 75. Zero max hit points reports 0.
    /// </summary>
    public int Damage => MaxHitPoints != 0 ? (((MaxHitPoints - HitPoints) * 100) / MaxHitPoints) : 0;

    public bool VisibleTrap => (Behaviour is TrapBehaviour) && ((TrapBehaviour) Behaviour).Visible;
    public bool ActivatedTrap => Behaviour is TrapBehaviour && ((TrapBehaviour) Behaviour).Activated;
    public int Index { get; private set; }
    public int TargetedByWallBombers;
    

    protected override void Death()
    {
      Battle.Objs.Remove(this);
    }


    /// <summary>
    /// Writes ",Name[Level]" ahead of the base id and position, then ",UC" when under construction
    /// and ",resource=amount" for each non-zero resource.
    /// </summary>
    protected override void AppendFields(StringBuilder builder)
    {
      builder.Append(",").Append(Description.Name).Append('[').Append(Level).Append(']');
      base.AppendFields(builder);
      if (UnderConstruction) builder.Append(",UC");
      foreach(ResourceId r in Resources.All) {
        if (Resources[r] != 0)
          builder.Append(",").Append(r).Append("=").Append(Resources[r]);
      }
    }


  

    /// <summary>
    /// Resources are released as hit points drop: for each resource the amount held before and
    /// after base.Hit is compared and the difference goes to the battle. E.g. 1000 gold at 500 max
    /// hit points, hit from 500 to 400: 1000 becomes 800, so 200 gold is given.
    /// </summary>
    public override void Hit(int value)
    {
      var prevHp = HitPoints;
      base.Hit(value);
      foreach(ResourceId r in Resources.All) {
        var prevRes = ResourceWhenHp(r, prevHp);
        var curRes = ResourceWhenHp(r, HitPoints);
        if(prevRes != curRes)
          Battle.GiveResource(prevRes - curRes, r, this);
      }
    }

    /// <summary>
    /// Total amount lost so far, using the same scaling as Hit, from full hit points down to
    /// current ones.
    /// </summary>
    public int ResourceLost(ResourceId res)
    {
      return ResourceWhenHp(res, MaxHitPoints) - ResourceWhenHp(res, HitPoints);
    }

    /// <summary>
    /// Returns 1 when gold remains at current hit points, else 2 when steam remains, else 0; gold
    /// wins when both remain, and zero max hit points gives 0.
    /// </summary>
    public int HaveGoldOrSteam()
    {
      if (MaxHitPoints > 0) {
        if (ResourceWhenHp(ResourceId.Gold, HitPoints) > 0)
          return 1;
        if (ResourceWhenHp(ResourceId.Steam, HitPoints) > 0)
          return 2;
      }
      return 0;
    }

    public BuildingFill Fill {
      get{
        // Storage and mine levels report a fill from what they still hold; below one twelfth of
        // max hit points both read as Empty, and any other level is Empty.
        var storage = LevelDescription as StorageLevel;
        if (storage != null) {
          if(HitPoints < MaxHitPoints / 12)
            return BuildingFill.Empty;
          float percent = 0;
          // The fullest resource decides: the largest ratio of remaining amount to capacity over
          // all capacities is passed to PercentToFill.
          for (int i = 0; i < storage.Capacities.Length; ++i) {
            var r = storage.Capacities[i].Resource;
            var availible = ResourceWhenHp(r, HitPoints);
            var ai = storage.Capacities[i].Capacity;
            float p = (float)availible/(float)ai;
            if (p > percent) percent = p;
          }
          return BuildingUtils.PercentToFill(percent);
        }
        var mine = LevelDescription as MineLevel;
        if (mine != null) {
          if(HitPoints < MaxHitPoints / 12)
            return BuildingFill.Empty;
          var availible = ResourceWhenHp(mine.ProductionResource, HitPoints);
          float percent = (float)availible/(float)mine.Capacity;
          return BuildingUtils.PercentToFill(percent);
        }
        return BuildingFill.Empty;
      }
    }

    

    /// <summary>
    /// Scales the stored amount linearly by hp/MaxHitPoints, truncating. The product is taken in
    /// long so a large amount times hit points cannot overflow int. With zero max hit points a
    /// warning is logged and the full amount is returned.
    /// </summary>
    private int ResourceWhenHp(ResourceId res, int hp)
    {
      var rr = Resources[res];
      if (rr == 0) return 0;
      if (MaxHitPoints == 0) {
        Battle.Log.Warn("0 max hit points {0}", Description.Name);
        return rr;
      }
      return (int) (((long)rr * (long)hp)/MaxHitPoints);
    }


    private void UpdateType()
    {
      // && binds tighter than ||: level 0 always makes an obstacle, and being under construction
      // does too unless the building is the HQ, steam storage or gold storage.
      if (Level == 0 || UnderConstruction && Description.SpecialType != SpecialBuilding.Hq &&
          Description.SpecialType != SpecialBuilding.SteamStorage && Description.SpecialType != SpecialBuilding.GoldStorage) {
        _type = BattleObjectType.Obstacle;
        return;
      }
      // The visitor sets Result from the concrete level class it is handed.
      BattleBuildingTypeUpdater ut = new BattleBuildingTypeUpdater();
      LevelDescription.Accept(ut);
      _type = ut.Result;
    }

    internal FRect[] Colliders;

    private void Complete(bool pve)
    {
      // Hit points are raised to at least 1; the warning is logged only for non-trap levels.
      HitPoints = LevelDescription.HitPoints;
      if (HitPoints < 1) {
        HitPoints = 1;
        if (!(LevelDescription is TrapLevel))
          DebugLog.Log.Warn("{0} have 0 hp", Description.Name);
      }
      // Only finished buildings get a behaviour and their configured colliders; tower and trap
      // types are checked first, so they never get the clan-bunker behaviour.
      if(!UnderConstruction) {
        if (Type == BattleObjectType.BldTower)
          Behaviour = new TowerBehaviour(this);
        else if (Type == BattleObjectType.BldTrap)
          Behaviour = new TrapBehaviour(this);
        else if (Description.SpecialType == SpecialBuilding.ClanBunker)
          Behaviour = new ClanBunkerBehaviour(this);

        // In PvE the PvE collider set is used when present and non-empty; each rectangle is
        // rotated by the building's rotation, then moved to its position.
        var cs = pve && LevelDescription.CollidersPve != null && LevelDescription.CollidersPve.Length != 0 ? LevelDescription.CollidersPve : LevelDescription.Colliders;
        if (cs != null && cs.Length > 0) {
          Colliders = cs.Select(c => c.Rotate(Rotation).Add(Position)).ToArray();
        }
      }else{
        // An unfinished building collides with its footprint expanded by -0.3, which makes it
        // slightly smaller than the footprint.
        Colliders = new[] {FRect.FromCenterAndSize(Position, Size).Expand((FInt)(-0.3f))};
      }
      // Fallback when no colliders were configured: the full footprint, so Colliders is never null
      // after construction.
      if(Colliders == null)
        Colliders = new[] {FRect.FromCenterAndSize(Position, Size)};
    }

    

    public bool RecentlyTargeted()
    {
      // True for 20 ticks after LastTickAsTarget; e.g. set at tick 100, true through tick 119.
      return Battle.CurrentTick - LastTickAsTarget < 20;
    }

    public bool CollidersContain(FVector p) {
      for (int i = 0; i < Colliders.Length; ++i) {
        if (Colliders[i].Contains(p))
          return true;
      }
      return false;
    }

    /// <summary>
    /// On success res holds the expanded rectangle of the first collider that contains p; otherwise
    /// res is the default rectangle.
    /// </summary>
    public bool CollidersContain(FVector p, FInt range, out FRect res) {
      for (int i = 0; i < Colliders.Length; ++i) {
        res = Colliders[i].Expand(range);
        if (res.Contains(p))
          return true;
      }
      res = default(FRect);
      return false;
    }
  }
}
