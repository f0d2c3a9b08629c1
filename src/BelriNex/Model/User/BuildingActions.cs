/*
 * Public city commands run as extension methods on User, each returning a ChangeCityReply. Most
 * share one shape: validate, combine or return failure codes, and mutate only when doIt is true
 * and the reply is Success, so the same call serves as a dry-run check and as the action. Applied
 * changes take or give resources through city.Resources, notify the Buildings collection and mark
 * touched UserBlock parts with SetModified. Commands addressing a building by index resolve it
 * through GetBuilding, and BoostAll and ApplyLayout reuse per-thread scratch buffers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Model.User {
  public static class BuildingActions {
    /// <summary>
    /// Cost and construction checks use level 1, the level a new building targets; the per-type
    /// limit comes from AvailableCount at the current HQ level, so with a limit of 2 and 2 already
    /// built the reply gains OutOfLimit. Failures are ORed together so the caller sees all of them.
    /// </summary>
    public static ChangeCityReply Build(this User user, BuildingDescription description, FVector p, Rotation rotation, bool doIt, out WorkerBuilding worker) {
      var reply = ChangeCityReply.Success;
      var city = user.City;
      var cost = city.Buildings.Cost(description, 1, false);
      reply |= (city.CheckConstruction(description, 1) |
                city.CheckLocation(description, p, rotation, null, true));
      var maxCount = description.AvailableCount(city.Buildings.HqLevel());
      var count = city.Buildings.CountType(description);
      if (count >= maxCount) 
        reply |= ChangeCityReply.OutOfLimit;
      if (doIt && reply == ChangeCityReply.Success) {
        // InitConstruction sets Level 0 before the building is located and added, so it counts as
        // not constructed.
        var building = description.CreateBuilding();
        building.InitConstruction();
        building.Locate(p, rotation);
        city.Buildings.Add(building, false, false);
        // WorkerBuilding.Create may yield null; only a real worker is queued, and worker is
        // returned either way.
        worker = WorkerBuilding.Create(building, null);
        if (worker != null) 
          city.Workers.Add(worker);
        city.Buildings.NotifyAdded(building);
        city.Resources.Take(cost, ResourceChangeReason.Build);
        user.SetModified(UserBlock.Header);
        user.SetModified(UserBlock.Resources);
      }
      else 
        worker = null;
      return reply;
    }

    /// <summary>
    /// A failed availability check does not stop evaluation: NotAvailable and the CheckConstruction
    /// flags for the next level are combined. Level itself is not raised here; only the next
    /// level's cost is taken and ConstructionStarted is reported.
    /// </summary>
    public static ChangeCityReply Upgrade(this User user, int index, bool doIt, out WorkerBuilding worker) {
      var city = user.City;
      var buildings = city.Buildings;
      ChangeCityReply reply;
      var building = city.GetBuilding<Building>(index, out reply);
      worker = null;
      if (building == null) 
        return reply;
      if (!building.UpgradeAvailable)
        reply = reply | ChangeCityReply.NotAvailable;
      var level = building.Level + 1;
      reply = reply | city.CheckConstruction(building.Description, level);
      if (doIt && reply == ChangeCityReply.Success) {
        worker = WorkerBuilding.Create(building, null);
        if (worker != null) 
          city.Workers.Add(worker);
        city.Resources.Take(city.Buildings.Cost(building.Description, level, false), ResourceChangeReason.Upgrade);
        user.SetModified(UserBlock.Header);
        user.SetModified(UserBlock.Resources);
        buildings.NotifyChanged(building, BuildingChangeReason.ConstructionStarted);
      }
      return reply;
    }

    /// <summary>
    /// Uses CheckIndex directly instead of GetBuilding, so any building kind can be moved and no
    /// worker check is made.
    /// </summary>
    public static ChangeCityReply Move(this User user, int index, FVector p, Rotation rotation, bool doIt) {
      var reply = ChangeCityReply.Success;
      var city = user.City;
      var buildings = city.Buildings;
      reply = reply | buildings.CheckIndex(index);
      if (reply != ChangeCityReply.Success)
        return reply;
      var building = buildings[index];
      // The building itself is passed as the one object for CheckLocation to set aside, so its
      // current footprint does not block the new spot; an unchanged position and rotation yields
      // Unmodified.
      reply = reply | city.CheckLocation(building.Description, p, rotation, Enumerable.Repeat<ICityObject>(building, 1), true);
      if (building.Position == p && building.Rotation == rotation)
        reply = reply | ChangeCityReply.Unmodified;
      if (doIt && reply == ChangeCityReply.Success) {
        building.Locate(p, rotation);
        user.SetModified(UserBlock.Header);
      }
      return reply;
    }

    /// <summary>
    /// Returns single codes rather than combined flags. The amount moved is the smaller of the
    /// mine's ready resource and free storage: 500 ready with 300 free takes 300.
    /// </summary>
    public static ChangeCityReply Collect(this User user, int index, bool doIt) {
      var city = user.City;
      ChangeCityReply reply;
      var building = city.GetBuilding<MineBuilding>(index, out reply);
      if (building == null) 
        return reply;
      var resource = building.ResourceAvailable();
      if (resource <= 0)
        return ChangeCityReply.NothingToCollect;
      var level = building.MineLevel;
      var id = level.ProductionResource;
      var available = city.Buildings.ResourceCapacityAvailable(id);
      if (available <= 0)
        return ChangeCityReply.StorageFilled;
      if (doIt) {
        var doTaken = resource > available ? available : resource;
        building.TakeResources(doTaken);
        city.Resources.Add(id, doTaken, ResourceChangeReason.Collect);
        user.SetModified(UserBlock.Resources);
      }
      return ChangeCityReply.Success;
    }

    /// <summary>
    /// The unit description must belong to this producer kind and need no higher producer level
    /// than the building has; count must lie in 1..MaxProduce. level reports the researched level,
    /// which sets the unit cost: a cost of 20 at that level times count 5 charges 100.
    /// </summary>
    public static ChangeCityReply Produce(this User user, int index, int id, int count, out int level, bool doIt) {
      var city = user.City;
      level = 0;
      ChangeCityReply reply;
      var building = city.GetBuilding<ProducerBuilding>(index, out reply);
      if (building == null)
        return reply;
      var description = building.DescriptionById(id);
      if (description == null || description.Producer != building.Description.Id || description.ProducerLevel > building.Level)
        return ChangeCityReply.NotAvailable;
      if (count <= 0 || count > building.MaxProduce(description.Id))
        return ChangeCityReply.InvalidCount;
      level = city.Research.LearnedLevel(description.Type, description.Id);
      var cost = description.WeaponLevel(level).Cost * count;
      if (!city.Resources.CanPay(cost))
        return ChangeCityReply.NoResources;
      if (doIt) {
        city.Resources.Take(cost, ResourceChangeReason.Produce);
        building.Produce(description.Id, count);
        user.SetModified(UserBlock.Resources);
      }
      return ChangeCityReply.Success;
    }

    /// <summary>
    /// unitIndex must address a queue entry and count must not exceed that entry's Count. The
    /// refund is the unit cost at the currently learned level times count, and is computed only
    /// when doIt is set.
    /// </summary>
    public static ChangeCityReply Dequeue(this User user, int index, int unitIndex, int count, out int descriptionId, out int level, bool doIt) {
      var city = user.City;
      descriptionId = 0;
      level = 0;
      ChangeCityReply reply;
      var building = city.GetBuilding<ProducerBuilding>(index, out reply);
      if (building == null)
        return reply;
      var queue = building.Queue;
      if (unitIndex < 0 || unitIndex >= queue.Count || count <= 0 || queue[unitIndex].Count < count)
        return ChangeCityReply.InvalidCount;
      descriptionId = queue[unitIndex].Description;
      var unitDescription = building.DescriptionById(descriptionId);
      level = city.Research.LearnedLevel(unitDescription.Type, unitDescription.Id);
      if (doIt) {
        var cost = unitDescription.WeaponLevel(level).Cost * count;
        city.Resources.Give(cost, ResourceChangeReason.Dequeue);
        building.Dequeue(unitIndex, count);
        user.SetModified(UserBlock.Resources);
      }
      return ChangeCityReply.Success;
    }

    /// <summary>
    /// A negative cost value from ImmediateCompleteCost signals nothing in progress, reported as
    /// NotBusy before availability and payment are checked.
    /// </summary>
    public static ChangeCityReply ImmediateComplete(this User user, int index, bool doIt) {
      var city = user.City;
      ChangeCityReply reply;
      var building = city.GetBuilding<ICompletable>(index, out reply);
      if (building == null)
        return reply;
      var cost = building.ImmediateCompleteCost();
      if (cost.Value < 0)
        return ChangeCityReply.NotBusy;
      if (!building.ImmediateCompleteAvailable)
        return ChangeCityReply.NotAvailable;
      if (!city.Resources.CanPay(cost))
        return ChangeCityReply.NoResources;
      if (doIt) {
        city.Resources.Take(cost, ResourceChangeReason.ImmediateComplete);
        building.Complete(true);
        user.SetModified(UserBlock.Header);
        user.SetModified(UserBlock.Resources);
      }
      return ChangeCityReply.Success;
    }

    public static ChangeCityReply Boost(this User user, int index, bool reuse, bool doIt) {
      ChangeCityReply reply;
      var city = user.City;
      var building = city.GetBuilding<IBoostable>(index, out reply);
      // GetBuilding returns null exactly when reply is not Success, so this test also guards the
      // null case.
      if (reply != ChangeCityReply.Success)
        return reply;
      // The caller's reuse flag must match the building's own Reuse(); a reused boost skips the
      // payment check and charge.
      if (reuse != building.Reuse())
        return ChangeCityReply.NotBusy;
      // The cast holds because GetBuilding only yields objects taken from city.Buildings.
      var castle = (Building)building;
      BoostConfig config;
      reply = castle.BoostAvailable(out config);
      if (reply != ChangeCityReply.Success)
        return reply;
      if (!reuse && !city.Resources.CanPay(config.Cost))
        return ChangeCityReply.NoResources;
      // A boost still running (Now before BoostStop) is left alone and reported as Unmodified.
      if (city.Now < building.BoostStop)
        return ChangeCityReply.Unmodified;
      if (doIt) {
        if (!reuse)
          city.Resources.Take(config.Cost, ResourceChangeReason.Boost);
        building.Boost();
      }
      return ChangeCityReply.Success;
    }

    /// <summary>
    /// Collects constructed, idle buildings of the given description that implement IBoostable and
    /// whose boost has ended, summing the cost of those not reusing a boost. The total is charged
    /// once, skipped when zero, and each collected building is then boosted; cost returns the
    /// summed total whether or not it is charged.
    /// </summary>
    public static ChangeCityReply BoostAll(this User user, BuildingDescription description, out Cost cost, bool doIt) {
      var city = user.City;
      cost = new Cost();
      var boostables = _boostables ?? (_boostables = new List<IBoostable>());
      try {
        boostables.Clear();
        foreach (var building in city.Buildings.ConstructedBuildings<Building>()) {
          if (building.Description == description &&
              !building.UnderConstruction &&
              building is IBoostable) {
            var boostable = building as IBoostable;
            if (city.Now >= boostable.BoostStop) {
              boostables.Add(boostable);
              if (!boostable.Reuse())
                cost += boostable.Config.Cost;
            }
          }
        }
        if (boostables.Count == 0)
          return ChangeCityReply.Unmodified;
        if (!city.Resources.CanPay(cost))
          return ChangeCityReply.NoResources;
        if (doIt) {
          if (cost.Value != 0)
            city.Resources.Take(cost, ResourceChangeReason.Boost);
          for (var i = 0; i != boostables.Count; ++i)
            boostables[i].Boost();
        }
        return ChangeCityReply.Success;
      }
      finally {
        // Clearing in finally keeps the per-thread list from holding building references after any
        // return path.
        boostables.Clear();
      }
    }

    /// <summary>
    /// Research targets learned level + 1; the config entry must be valid and require no higher
    /// laboratory level than this one. finish is filled even on a dry run, e.g. a two-hour
    /// ResearchTime gives Now plus two hours.
    /// </summary>
    public static ChangeCityReply Research(this User user, int index, WeaponType type, int id, bool doIt, out DateTime finish) {
      var city = user.City;
      ChangeCityReply reply;
      var laboratory = city.GetBuilding<LaboratoryBuilding>(index, out reply);
      finish = DateTime.MinValue;
      if (laboratory == null)
        return reply;  
      if (laboratory.Busy) 
        return ChangeCityReply.Busy;
      var level = user.City.Research.LearnedLevel(type, id);
      var info = user.City.Config.Research.Get(type, id, level + 1);
      if (!info.Valid || info.RequiredLaboratoryLevel > laboratory.Level)
        return ChangeCityReply.NotAvailable;
      if (!city.Resources.CanPay(info.ResearchCost))
        return ChangeCityReply.NoResources;
      finish = city.Now + info.ResearchTime;
      if (doIt) {
        city.Resources.Take(info.ResearchCost, ResourceChangeReason.Research);
        laboratory.Start(type, id, level + 1);
        user.SetModified(UserBlock.Resources);
        user.SetModified(UserBlock.Research);
      }
      return ChangeCityReply.Success;
    }

    /// <summary>
    /// workerIndex addresses city.Workers, not buildings; worker is returned once the cost and
    /// payment checks pass, even when doIt is false.
    /// </summary>
    public static ChangeCityReply ImmediateBuild(this User user, int workerIndex, bool doIt, out IWorker worker) {
      var city = user.City;
      worker = null;
      if (workerIndex < 0 || workerIndex >= city.Workers.Count) 
        return ChangeCityReply.InvalidBuilding;
      var cost = city.Workers[workerIndex].ImmediateCompleteCost();
      if (cost.Value < 0)
        return ChangeCityReply.NotBusy;
      if (!city.Resources.CanPay(cost))
        return ChangeCityReply.NoResources;
      worker = city.Workers[workerIndex];
      if (doIt) {
        city.Resources.Take(cost, ResourceChangeReason.ImmediateBuild);
        city.Workers[workerIndex].Complete(true);
        user.SetModified(UserBlock.Header);
        user.SetModified(UserBlock.Resources);
      }
      return ChangeCityReply.Success;
    }

    /// <summary>
    /// Only the index range is checked before the worker is cancelled.
    /// </summary>
    public static ChangeCityReply Cancel(this User user, int workerIndex, bool doIt) {
      var city = user.City;
      if (workerIndex < 0 || workerIndex >= city.Workers.Count) 
        return ChangeCityReply.InvalidBuilding;
      if (doIt) {
        city.Workers[workerIndex].Cancel();
        user.SetModified(UserBlock.Header);
      }
      return ChangeCityReply.Success;
    }

    /// <summary>
    /// Negative levels remove the building; level 0 removes it too unless it is the ClanBunker,
    /// which stays at level 0; any positive level is written as given.
    /// </summary>
    public static ChangeCityReply ChangeLevel(this User user, int index, int level, bool doIt) {
      var city = user.City;
      ChangeCityReply reply;
      var building = user.City.GetBuilding<Building>(index, out reply);
      if (building == null)
        return reply;
      if (doIt) {
        if (level < 0 || (level == 0 && building.Description != user.Config.Building[SpecialBuilding.ClanBunker]))
          city.Buildings.Remove(building);
        else
          building.Level = level;
        user.SetModified(UserBlock.Header);
      }
      return ChangeCityReply.Success;
    }

    /// <summary>
    /// Passes the level straight to Research with no checks of its own.
    /// </summary>
    public static ChangeCityReply ChangeUnitLevel(this User user, WeaponType type, int id, int level, bool doIt) {
      if (doIt) {
        user.City.Research.ChangeLearnedLevel(type, id, level, false);
      }
      return ChangeCityReply.Success;
    }

    public static ChangeCityReply AddObstacle(this User user, ObstacleDescription description, FVector p, Rotation rotation, bool doIt) {
      var reply = ChangeCityReply.Success;
      var city = user.City;
      // Obstacles use the size-based CheckLocation overload with the final flag false, where
      // buildings pass true.
      reply = reply | city.CheckLocation(description.Size(rotation), p, rotation, null, false);
      if (doIt && reply == ChangeCityReply.Success) {
        var obstacle = new Obstacle(description) {Position = p, Rotation = rotation};
        city.Obstacles.Add(obstacle);
        user.SetModified(UserBlock.Header);
        user.SetModified(UserBlock.Obstacles);
      }
      return reply;
    }

    public static ChangeCityReply MoveObstacle(this User user, int index, FVector p, Rotation rotation, bool doIt) {
      var reply = ChangeCityReply.Success;
      var city = user.City;
      var obstacle = user.City.Obstacles[index];
      // The obstacle itself is handed to CheckLocation the same way Move hands over a building.
      reply = reply | city.CheckLocation(obstacle.Description.Size(rotation), p, rotation, Enumerable.Repeat<ICityObject>(obstacle, 1), false);
      if (doIt && reply == ChangeCityReply.Success) {
        obstacle.Locate(p, rotation);
        user.SetModified(UserBlock.Obstacles);
      }
      return reply;
    }

    /// <summary>
    /// A non-negative index reloads one trap; a negative index reloads every disarmed, idle
    /// constructed trap for one joined cost. cost starts as zero Gold, so an index that resolves to
    /// no trap reports that.
    /// </summary>
    public static ChangeCityReply ReloadTrap(this User user, int index, out Cost cost, bool doIt) {
      cost = new Cost();
      cost.Resource = ResourceId.Gold;
      var city = user.City;
      if (index >= 0) {
        ChangeCityReply reply;
        var building = city.GetBuilding<TrapBuilding>(index, out reply);
        if (building != null) {
          cost = building.TrapLevelDescription.ReloadCost;
          // Only a disarmed trap can be reloaded; an armed one yields Unmodified.
          if (building.Disarmed) {
            if (!city.Resources.CanPay(cost))
              reply |= ChangeCityReply.NoResources;
          }
          else
            reply |= ChangeCityReply.Unmodified;
          if (doIt && reply == ChangeCityReply.Success) {
            city.Resources.Take(cost, ResourceChangeReason.ReloadTrap);
            building.Disarmed = false;
            city.Buildings.NotifyChanged(building, BuildingChangeReason.Reloaded);
            // The trap's ExtraBlock is used as the UserBlock to mark modified.
            user.SetModified((UserBlock)building.ExtraBlock);
          }
        }
        return reply;
      }
      else {
        var reply = ChangeCityReply.Success;
        UserBlock? modifies = null;
        // joined cost
        foreach (var building in city.Buildings.ConstructedBuildings<TrapBuilding>()) {
          if (building.Disarmed && !building.UnderConstruction) {
            modifies = (UserBlock)building.ExtraBlock;
            var buildingCost = building.TrapLevelDescription.ReloadCost;
            // The first matching trap sets the cost resource, and values are summed, so traps
            // costing 100 and 150 give 250. modifies keeps the last matching trap's block and
            // doubles as a found flag.
            if (cost.Value == 0)
              cost.Resource = buildingCost.Resource;
            cost.Value = cost.Value + buildingCost.Value;
          }
        }
        if (!modifies.HasValue)
          reply |= ChangeCityReply.Unmodified;
        else if (!city.Resources.CanPay(cost))
          reply |= ChangeCityReply.NoResources;
        if (doIt && reply == ChangeCityReply.Success) {
          city.Resources.Take(cost, ResourceChangeReason.ReloadTrap);
          // Re-applies the summing loop's filter so the same traps that were charged for are
          // rearmed.
          foreach (var building in city.Buildings.ConstructedBuildings<TrapBuilding>()) {
            if (building.Disarmed && !building.UnderConstruction) {
              building.Disarmed = false;
              city.Buildings.NotifyChanged(building, BuildingChangeReason.Reloaded);
            }
          }
          user.SetModified(modifies.Value);
        }
        return reply;
      }
    }

    /// <summary>
    /// Every building's layout position is checked before any is moved: the layout needs at least
    /// one position per building, X &lt; 0 marks an unplaced building, each rectangle must pass
    /// CorrectLocation, and AddToMask fails when it overlaps obstacles or an earlier building.
    /// </summary>
    public static ChangeCityReply ApplyLayout(this User user, int index, bool doIt) {
      var city = user.City;
      var layout = city.Layouts[index];
      if (layout.Position.Count < city.Buildings.Count)
        return ChangeCityReply.InvalidCount;
      var mask = _mask;
      // Allocated once per thread, sized by the configured city height.
      if (mask == null)
        _mask = mask = new ulong[user.Config.Building.CitySize.HeightInt];
      // The scratch mask is zeroed on each call because an earlier early return can leave it
      // partly filled.
      mask.Fill(0ul);
      city.FillObstaclesMask(mask);
      for (var i = 0; i != city.Buildings.Count; ++i) {
        var p = layout.Position[i];
        if (p.X < 0)
          return ChangeCityReply.NotAvailable;
        var size = city.Buildings[i].Size;
        var middle = FRect.FromCenterAndSize(p, size);
        var reply = CityUtils.CorrectLocation(user.Config.Building, middle);
        if (reply != ChangeCityReply.Success)
          return reply;
        if (!p.ObjectRect(size).AddToMask(mask))
          return ChangeCityReply.Overlap;
      }
      if (doIt) {
        city.ActiveLayout = index;
        // Positions are written directly rather than through Locate, so the city mask is rebuilt
        // once afterwards by RefreshMask.
        for (var i = 0; i != city.Buildings.Count; ++i)
          city.Buildings[i].Position = layout.Position[i];
        city.RefreshMask();
        user.SetModified(UserBlock.Header);
        user.SetModified(UserBlock.Layouts);
      }
      return ChangeCityReply.Success;
    }

    #region private

    /// <summary>
    /// ThreadStatic fields get their initializer only on the first thread, so both buffers are
    /// created lazily on first use; each thread keeps its own.
    /// </summary>
    [System.ThreadStatic]
    private static List<IBoostable> _boostables;
    [System.ThreadStatic]
    private static ulong[] _mask;

    /// <summary>
    /// Resolves an index in three steps: range check, the workers' CanBeTouched test, then a cast
    /// to TBuilding that yields WrongKind on mismatch; null is returned exactly when reply is not
    /// Success.
    /// </summary>
    private static TBuilding GetBuilding<TBuilding>(this City city, int index, out ChangeCityReply reply) where TBuilding : class {
      var buildings = city.Buildings;
      reply = buildings.CheckIndex(index);
      if (reply != ChangeCityReply.Success)
        return null;
      var building = city.Buildings[index];
      reply = city.Workers.CanBeTouched(building);
      if (reply != ChangeCityReply.Success)
        return null;
      var result = building as TBuilding;
      if (result == null)
        reply = ChangeCityReply.WrongKind;
      return result;
    }

    #endregion
  }
}
