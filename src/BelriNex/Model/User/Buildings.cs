/*
 * Holds a city's buildings in a list where every building's Index equals its slot and its Parent
 * points back to this collection, and Contains and IndexOf rely on that. Buildings enter only
 * through the internal Add, which also marks their footprint in the City. They leave through
 * Remove, which fills the gap with the last building and flags the affected save blocks as
 * modified. The class also seeds a new city's default buildings, prices builders, tracks
 * per-weapon capacity and raises change events for listeners.
 */
using System;
using System.Collections.Generic;

using Common.Geometry;
using Common.Nexus;

using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;

namespace BelriNex.Model.User {
  public class Buildings : CityItem, IList<Building> {
    public Buildings(City city) : base(city) {
    }

    public event Action<Building, BuildingChangeReason> Changed;
    public event Action<Building> Added;
    public event Action<Building, int> Removed;
    public event Action<Building> Unpaused;

    /// <summary>
    /// Callers use AddBuilding or the internal Add, which set Parent, Index and the city mask.
    /// </summary>
    void ICollection<Building>.Add(Building item) {
      throw new NotSupportedException();
    }

    void ICollection<Building>.Clear() {
      _buildings.Clear();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
      return GetEnumerator();
    }

    void IList<Building>.Insert(int index, Building item) {
      throw new NotSupportedException();
    }

    void IList<Building>.RemoveAt(int index) {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Only buildings that are already constructed and implement ICompletable are completed.
    /// </summary>
    public override void Complete() {
      for (int i = 0; i < this.Count; ++i) {
        Building building = this[i];

        if (building.Constructed) {
          ICompletable completable = building as ICompletable;

          if (completable != null) {
            completable.Complete(false);
          }
        }
      }
    }

    /// <summary>
    /// The array is indexed by the enum's integer value and sized from the enum by
    /// EnumUtils.MapSize.
    /// </summary>
    public int WeaponCapacity(WeaponType type) {
      return _weaponCapacity[(int)type];
    }

    /// <summary>
    /// If the config has no Hq description, the list stays empty. Otherwise the Hq goes to the city
    /// centre with one of four rotations, since Random.Next(4) yields 0 to 3. Ship and Camp are
    /// placed at fixed offsets from it, and the clan bunker is placed at level 0, so it stays
    /// unconstructed for now.
    /// </summary>
    public override void CreateDefault1() {
      _buildings.Clear();

      BuildingDescription hqDescription = Config.Building[SpecialBuilding.Hq];

      if (hqDescription != null) {
        Building hq = hqDescription.CreateBuilding();

        hq.Level = 1;
        hq.Locate(FVector.FromSize(Config.Building.CitySize) / 2, (Rotation)global::Common.Nexus.Random.Next(4));

        Add(hq, false, false);

        FVector shipPosition = hq.Position;

        shipPosition.Y -= 4;

        AddBuilding(Config.Building[SpecialBuilding.Ship], shipPosition, 1);

        FVector campPosition = hq.Position;

        campPosition.X += FInt.FromRaw(1152);
        campPosition.Y -= FInt.FromRaw(128);

        AddBuilding(Config.Building[SpecialBuilding.Camp], campPosition, 1);

        AddBuilding(Config.Building[SpecialBuilding.ClanBunker], Config.Building.ClanBunkerPosition, 0);
      }
    }

    public override void CreateDefault2() {
      AddBuilding(Config.Building[SpecialBuilding.Builder]);
      AddBuilding(Config.Building[SpecialBuilding.GoldMine]);
    }

    public ClanBunkerBuilding ClanBunker() {
      return (ClanBunkerBuilding)FindByDescripition(Config.Building[SpecialBuilding.ClanBunker]);
    }

    public Building AddBuilding(BuildingDescription description, int level = 1) {
      return AddBuilding(description, null, level);
    }

    /// <summary>
    /// Level is stored one below the request and floored at 0; DoneConstruction then runs only for
    /// a positive request. Example: level 1 stores 0 and completes construction, while level 0
    /// stores 0 and leaves the building unbuilt. Rotation is always R0, and without a position a
    /// random free spot of the R0 footprint is searched.
    /// </summary>
    public Building AddBuilding(BuildingDescription description, FVector? position, int level = 1) {
      Building building = description.CreateBuilding();

      building.Level = Math.Max(level - 1, 0);

      Rotation rotation = Rotation.R0;

      if (!position.HasValue) {
        position = this.City.FindRandomFreePlace(building.Description.Size(rotation), rotation, true);
      }

      building.Locate(position.Value, rotation);

      Add(building, false, false);

      if (level > 0) {
        building.DoneConstruction(Now, Now);
      }

      return building;
    }

    /// <summary>
    /// The last building is moved into the vacated slot so that Index keeps matching the slot.
    /// Example: with five buildings, removing index 1 moves the building from slot 4 to slot 1,
    /// flags the extra blocks of slots 1 to 3, shrinks the list to four, and passes 4 to Removed as
    /// the slot that was emptied. Block 1 and the removed building's own block are flagged as well.
    /// The method always returns true.
    /// </summary>
    public bool Remove(Building building) {
      int index = building.Index;
      int lastIndex = _buildings.Count - 1;

      if (index != lastIndex) {
        _buildings[index] = _buildings[lastIndex];
        _buildings[index].Index = index;

        for (int i = index; i != lastIndex; ++i) {
          int block = _buildings[i].ExtraBlock;

          if (block != -1) {
            this.Modified.Set(block);
          }
        }
      }

      _buildings.RemoveAt(lastIndex);

      this.City.ClearMask(building.ObjectRect(), false);

      this.Modified.Set(1);

      if (building.ExtraBlock != -1) {
        this.Modified.Set(building.ExtraBlock);
      }

      if (Removed != null) {
        Removed(building, lastIndex);
      }

      return true;
    }

    public int Count {
      get {
        return _buildings.Count;
      }
    }

    public bool IsReadOnly {
      get {
        return false;
      }
    }

    public int CountOfDescription(BuildingDescription description) {
      int count = 0;

      for (int i = 0; i != _buildings.Count; ++i) {
        if (_buildings[i].DescriptionId == description.Id) {
          ++count;
        }
      }

      return count;
    }

    public int MaxLevel(BuildingDescription description) {
      int level = 0;

      for (int i = 0; i != _buildings.Count; ++i) {
        if (_buildings[i].DescriptionId == description.Id) {
          level = Math.Max(level, _buildings[i].Level);
        }
      }

      return level;
    }

    /// <summary>
    /// For builders, the price comes from BuilderCosts, indexed by the number of existing builders
    /// plus one, or by the plain count when post is set. That index is clamped to the range 1 to
    /// Length-1. Example: with two builders and post false, the index is 3; if the table has only
    /// three entries, the index becomes 2. The resource type still comes from the level
    /// description.
    /// </summary>
    public Cost Cost(BuildingDescription description, int level, bool post = false) {
      BuildingLevel desc = description.Level(level);

      if (description.Id == Config.Building[SpecialBuilding.Builder].Id) {
        int count = this.CountOfDescription(description) + 1;

        if (post) {
          --count;
        }

        count = Math.Max(1, Math.Min(Config.Building.BuilderCosts.Length - 1, count));

        return new Cost {
          Value = Config.Building.BuilderCosts[count],
          Resource = desc.Cost.Resource,
        };
      }

      return desc.Cost;
    }

    /// <summary>
    /// Only constructed buildings that implement ISkipable advance.
    /// </summary>
    public override void SkipTime(TimeSpan duration) {
      foreach (ISkipable skipable in this.ConstructedBuildings<ISkipable>()) {
        skipable.SkipTime(duration);
      }
    }

    public bool Contains(Building item) {
      // A building from another collection fails the Parent check first, so its Index never
      // reaches this list.
      return item.Parent == this && _buildings[item.Index] == item;
    }

    public void CopyTo(Building[] array, int arrayIndex) {
      _buildings.CopyTo(array, arrayIndex);
    }

    /// <summary>
    /// Returns the first building in list order whose rectangle holds p.
    /// </summary>
    public Building At(FVector p) {
      for (int i = 0; i != _buildings.Count; ++i) {
        Building building = _buildings[i];

        if (building.Rect().Contains(p)) {
          return building;
        }
      }

      return null;
    }

    /// <summary>
    /// Returns the smallest per-axis tile distance, or int.MaxValue when no building qualifies,
    /// such as with an empty city or only walls while walls are ignored.
    /// </summary>
    public int DistanceToBuilding(Vector p, bool ignoreWalls) {
      int nearest = int.MaxValue;

      for (int i = 0; i != _buildings.Count; ++i) {
        Building building = _buildings[i];

        if (ignoreWalls && building.Description.SpecialType == SpecialBuilding.Wall) {
          continue;
        }

        int distance = building.RectTiles().DistanceMaxAxis(p);

        if (distance < nearest) {
          nearest = distance;
        }
      }

      return nearest;
    }

    /// <summary>
    /// Every rectangle is grown by expand, except that walls keep their exact size when expandwalls
    /// is false.
    /// </summary>
    public Building At(FVector p, int expand, bool expandwalls = true) {
      for (int i = 0; i != _buildings.Count; ++i) {
        Building building = _buildings[i];

        FRect rect = building.Rect();

        if (expandwalls || !(building is WallBuilding)) {
          rect = rect.Expand(expand);
        }

        if (rect.Contains(p)) {
          return building;
        }
      }

      return null;
    }

    /// <summary>
    /// An exact hit wins; otherwise any building within two units of expansion, walls included, is
    /// returned.
    /// </summary>
    public Building NearbyAt(FVector position) {
      return At(position) ?? At(position, 2, true);
    }

    /// <summary>
    /// Rebinds each building to the new config object by its stored DescriptionId, so no building
    /// keeps pointing at a replaced description.
    /// </summary>
    public override void ConfigUpdated(ConfigItemId id) {
      if (id == ConfigItemId.Building) {
        foreach (Building b in _buildings) {
          b.Description = Config.Building[b.DescriptionId];
        }
      }
    }

    public IEnumerator<Building> GetEnumerator() {
      return _buildings.GetEnumerator();
    }

    public int IndexOf(Building item) {
      return item.Parent == this && _buildings[item.Index] == item ? item.Index : -1;
    }

    public Building this[int index] {
      get {
        return _buildings[index];
      }
      set {
        throw new NotSupportedException();
      }
    }

    /// <summary>
    /// Weapons.Complete runs after every change, so weapon state is re-evaluated against the new
    /// capacity.
    /// </summary>
    public void ChangeWeaponCapacity(WeaponType type, int delta) {
      _weaponCapacity[(int)type] += delta;
      this.Weapons.Complete();
    }

    /// <summary>
    /// Problems are combined as flags, so further checks can OR in more reasons; Success stays only
    /// if none apply.
    /// </summary>
    public override ChangeCityReply CheckConstruction(BuildingDescription description, int level) {
      ChangeCityReply reply = ChangeCityReply.Success;
      int hqLevel = this.HqLevel();

      if (description.Level(level).RequiresHq > hqLevel) {
        reply |= ChangeCityReply.LowHq;
      }

      return reply;
    }

    /// <summary>
    /// Compares description references and returns the first match, or null.
    /// </summary>
    public Building FindByDescripition(BuildingDescription description) {
      for (int i = 0; i != _buildings.Count; ++i) {
        if (_buildings[i].Description == description) {
          return _buildings[i];
        }
      }

      return null;
    }

    public Building FindByDescripitionId(int id) {
      for (int i = 0; i != _buildings.Count; ++i) {
        if (_buildings[i].Description.Id == id) {
          return _buildings[i];
        }
      }

      return null;
    }

    /// <summary>
    /// Index is taken before the append, so it equals the new slot. With fixPosition set, the
    /// building is registered as fixed instead of being written to the city mask. Added runs only
    /// for buildings that already have a level, which AddBuilding's one-below levels avoid until
    /// construction is done.
    /// </summary>
    internal void Add(Building building, bool canOverlap, bool fixPosition) {
      building.Parent = this;
      building.Index = _buildings.Count;

      _buildings.Add(building);

      if (!fixPosition) {
        this.City.SetMask(building, canOverlap, false);
      }
      else {
        this.City.AddFixPosition(building);
      }

      if (building.Level > 0) {
        building.Added();
      }
    }

    /// <summary>
    /// When the Hq finishes construction, every building whose level is not upgradable is completed
    /// and reported as HqLevelUp. That nested call uses a different reason, so it does not repeat
    /// this loop.
    /// </summary>
    internal void NotifyChanged(Building building, BuildingChangeReason reason) {
      if (reason == BuildingChangeReason.Constructed) {
        if (building.Description == Config.Building[SpecialBuilding.Hq]) {
          foreach (Building building2 in _buildings) {
            if (!building2.LevelDescription.Upgradable) {
              // Bunker, Ship, Camp already constructed
              building2.DoneConstruction(this.Now, this.Now);

              this.NotifyChanged(building2, BuildingChangeReason.HqLevelUp);
            }
          }
        }
      }

      if (Changed != null) {
        Changed(building, reason);
      }
    }

    internal void NotifyAdded(Building building) {
      if (Added != null) {
        Added(building);
      }
    }

    internal ChangeCityReply CheckIndex(int index) {
      if (index < 0 || index >= _buildings.Count) {
        return ChangeCityReply.InvalidBuilding;
      }

      return ChangeCityReply.Success;
    }

    /// <summary>
    /// downtimes must be sorted ascending for BinarySearch. A negative result is complemented to
    /// give the first downtime after BoostStart. If that downtime falls before BoostStop, the boost
    /// pauses there. Example: with downtimes 10:00 and 12:00 and a boost from 11:00 to 13:00, d
    /// becomes 1, and since 12:00 is before 13:00 the boost pauses at 12:00. Only that first
    /// downtime is considered.
    /// </summary>
    public void Enter(DateTime[] downtimes) {
      for (int i = 0; i != _buildings.Count; ++i) {
        ProducerBuilding building = _buildings[i] as ProducerBuilding;

        if (building != null) {
          int d = Array.BinarySearch(downtimes, building.BoostStart);

          if (d < 0) {
            d = ~d;
          }

          if (d < downtimes.Length && downtimes[d] < building.BoostStop) {
            building.BoostPause(downtimes[d]);
          }
        }
      }
    }

    /// <summary>
    /// Every trap is set to disarmed, and the Resources block is then flagged as modified.
    /// </summary>
    public void DisarmTraps() {
      foreach (Building building in _buildings) {
        TrapBuilding trap = building as TrapBuilding;

        if (trap != null) {
          trap.Disarmed = true;
        }
      }

      this.SetModified(UserBlock.Resources);
    }

    internal void NotifyUnpaused(ProducerBuilding building) {
      if (Unpaused != null) {
        Unpaused(building);
      }
    }

    /// <summary>
    /// Slot order is the Index order that Remove and Add maintain.
    /// </summary>
    private readonly List<Building> _buildings = new List<Building>();
    private readonly int[] _weaponCapacity = new int[EnumUtils.MapSize<WeaponType>()];
  }
}
