/*
 * Holds every object of a battle in per-type lists indexed by BattleObjectType, along with 64×64
 * grids for walls and starting placement. The constructor turns the defender's city into buildings
 * and obstacles, then builds the start map. Add and Remove only queue objects; Tick applies
 * pending additions, ticks each object, then applies removals and additions, notifying the battle
 * after each batch, so the lists do not change while they are being iterated. MakeDamage
 * summarises the result per building, mine and fallen unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelriNex.Model.Config;
using BelriNex.Model.Pve;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using Common.Geometry;
using Common.Nexus;

namespace BelriNex.Model.Battle
{
  

  public class BattleObjectsPack
  {
    /// <summary>
    /// One list per BattleObjectType value, indexed by the enum's integer value; an object goes
    /// into the list of its Type as read when it is added.
    /// </summary>
    public List<BattleObject>[] Objs;
    private int _objectId;
    public int InitialAverageWallsHp { get; private set; }
    private readonly List<BattleObject> _newObjects = new List<BattleObject>();
    private readonly List<BattleObject> _removedObjects = new List<BattleObject>();
    private readonly List<FVector> _removedWalls = new List<FVector>();
    private readonly Battle _battle;
    /// <summary>
    /// Grows by one for every building removed, so its value changes whenever the building set
    /// shrinks.
    /// </summary>
    public int Mod { get; private set; }

    /// <summary>
    /// Every unit ever added; it is never pruned, so MakeDamage can place graves for dead units.
    /// </summary>
    private readonly List<BattleUnit> _units = new List<BattleUnit>();

    /// <summary>
    /// All defender buildings by input index, disarmed ones included, unlike Objs and _id2building.
    /// </summary>
    BattleBuilding[] _buildings;
    bool[] _walls;
    byte[] _startMap;

    private readonly Dictionary<int, BattleBuilding> _id2building = new Dictionary<int, BattleBuilding>();

    internal BattleObjectsPack(Battle battle)
    {
      _battle = battle;
      Objs = new List<BattleObject>[EnumUtils.Length<BattleObjectType>()];
      for (int i = 0; i < Objs.Length; i++)
        Objs[i] = new List<BattleObject>();
      _objectId = 0;
      InitialAverageWallsHp = 0;
      // Both grids are 64 cells wide and indexed as x + 64*y.
      _walls = new bool[64 * 64];
      Mod = 0;
      AddDefenderBuildingsAndObstacles();
      // Must follow AddDefenderBuildingsAndObstacles, since the start map reads the obstacle list
      // that ProcessAddedObjs fills.
      MakeStartMap();
    }
    private void MakeStartMap() {
      _startMap = new byte[64*64];
      MakeStartMap(_buildings);
      MakeStartMap(Objs[(int)BattleObjectType.Obstacle].Cast<IBattleCityObject>());
    }

    /// <summary>
    /// Traps are skipped. True obstacles, including finished level-0 buildings, write 2. Every
    /// other footprint, under-construction buildings included, writes 1 over a rectangle grown by
    /// one cell and clipped to the city size. Obstacles are painted after buildings and overwrite
    /// them.
    /// </summary>
    private void MakeStartMap(IEnumerable<IBattleCityObject> bb) {
      var mapRect = Rect.FromOffsetAndSize(new Vector(0, 0), _battle.Config.Building.CitySize.ToSize());
      foreach (var b in bb) {
        if (b.Type == BattleObjectType.BldTrap) continue;
        Rect rect = b.Rect().ToRect;
        byte mode;
        if (b.Type == BattleObjectType.Obstacle && !(b is BattleBuilding && ((BattleBuilding) b).UnderConstruction))
          mode = 2;
        else {
          mode = 1;
          rect = rect.Expand(1).Intersection(mapRect);
        }
        foreach (var it in rect.IterateInner(64))
          _startMap[it] = mode;
      }
    }

    /// <summary>
    /// Returns 0 for an unpainted cell, otherwise the mode painted by MakeStartMap; pos must lie
    /// inside the 64×64 grid.
    /// </summary>
    public int CheckPos(Vector pos) {
      return _startMap[pos.X + 64* pos.Y];
    }

    /// <summary>
    /// Disarmed buildings keep their slot in _buildings but are never added to the battle or the id
    /// map. Walls are averaged over max hit points, disarmed walls included; e.g. walls of 900,
    /// 1000 and 1100 give 1000, and no walls gives 3000.
    /// </summary>
    private void AddDefenderBuildingsAndObstacles()
    {
      var buildings = _battle.Defender.Buildings;
      var obstacles = _battle.Defender.Obstacles;
      _buildings = new BattleBuilding[buildings.Length];
      int wallsHp = 0, wallCount = 0;
      for (int i = 0; i < buildings.Length; i++) {
        var b = buildings[i];
        BattleBuilding bb = new BattleBuilding(_battle, b, i);
        _buildings[i] = bb;
        if (!bb.Disarmed) {
          Add(bb);
          _id2building[bb.Id] = bb;
        }
        if (bb.Type == BattleObjectType.BldWall) {
          wallsHp += bb.MaxHitPoints;
          wallCount++;
        }
      }
      InitialAverageWallsHp = wallCount == 0 ? 3000 : wallsHp / wallCount;
      for (int i = 0; i < obstacles.Length; i++) {
        var o = obstacles[i];
        // Obstacles with description id 1 are skipped, and of the rest only those marked
        // FixedPosition are placed.
        if (o.DescriptionId == 1)
          continue;
        var od = _battle.Config.Obstacle[o.DescriptionId];
        if(od.FixedPosition)
          Add(new BattleObstacle(_battle, o));
      }
      ProcessAddedObjs();
    }
	  public int GetDefenderImportantBuildingsCount() {
		  return  Objs[ (int)BattleObjectType.BldSpell].Count +
			  Objs[(int)BattleObjectType.BldProducer].Count +
			  Objs[(int)BattleObjectType.BldResource].Count;
	  }

    public IEnumerable<BattleObject> IterateAll()
    {
      for (int i = 0; i < Objs.Length; ++i) {
        foreach (var o in Objs[i])
          yield return o;
      }
    }

    /// <summary>
    /// bits is a mask with bit i for type index i; e.g. 1 &lt;&lt; (int)BattleObjectType.BldWall
    /// asks about walls only.
    /// </summary>
    public bool HasAny(int bits)
    {
      for (int i = 0; i < Objs.Length; i++) {
        if ((bits&(1<<i))!=0 && Objs[i].Count > 0)
          return true;
      }
      return false;
    }

    public IEnumerable<BattleObject> IterateTypes(int bits)
    {
      for (int i = 0; i < Objs.Length; ++i) {
        if ((bits & (1 << i)) == 0) continue;
        foreach (var o in Objs[i])
          yield return o;
      }
    }
    /// <summary>
    /// The obstacle list can hold both BattleObstacle and obstacle-typed BattleBuilding; both
    /// implement IBattleCityObject, so the cast holds.
    /// </summary>
    public IEnumerable<IBattleCityObject> IterateBuildingsAndObstacles()
    {
      for (int i = 0; i < BattleObject.BuildingTypes.Length; ++i) {
        foreach (var o in Objs[(int)BattleObject.BuildingTypes[i]])
          yield return (IBattleCityObject)o;
      }
    }

    /// <summary>
    /// BldTrap is not in BuildingTypesWithoutObstacles, so trap buildings are not yielded here.
    /// </summary>
    public IEnumerable<BattleBuilding> IterateBuildings()
    {
      for (int i = 0; i < BattleObject.BuildingTypesWithoutObstacles.Length; ++i) {
        foreach (var o in Objs[(int)BattleObject.BuildingTypesWithoutObstacles[i]])
          yield return (BattleBuilding)o;
      }
    }


    /// <summary>
    /// Yields the four non-obstacle building types first, then defender units.
    /// </summary>
    public IEnumerable<LiveBattleObject> IterateDefenders()
    {
      for (int i = 0; i < BattleObject.BuildingTypesWithoutObstacles.Length; ++i)
      {
        foreach (var o in Objs[(int)BattleObject.BuildingTypesWithoutObstacles[i]])
          yield return (LiveBattleObject)o;
      }

      foreach (var o in Objs[(int)BattleObjectType.DefenderUnit])
        yield return (LiveBattleObject)o;
    }

    public IEnumerable<LiveBattleObject> IterateVisibleDefenders()
    {
      for (int i = 0; i < BattleObject.BuildingTypesWithoutObstacles.Length; ++i)
      {
        foreach (var o in Objs[(int)BattleObject.BuildingTypesWithoutObstacles[i]])
          if(o.Type != BattleObjectType.BldTrap)
            yield return (LiveBattleObject)o;
      }

      foreach (var o in Objs[(int)BattleObjectType.DefenderUnit])
        yield return (LiveBattleObject)o;
    }

    public IEnumerable<BattleUnit> IterateAttackerUnits()
    {
      return IterateObjs(BattleObjectType.AttackerUnit).Cast<BattleUnit>();
    }
    public IEnumerable<BattleUnit> IterateDefenderUnits()
    {
      return IterateObjs(BattleObjectType.DefenderUnit).Cast<BattleUnit>();
    }
    public IEnumerable<BattleObject> IterateObjs(BattleObjectType type)
    {
      return Objs[(int) type];
    }

    public bool HasWall(FVector v)
    {
      return _walls[v.XInt + v.YInt*64 ];
    }

    /// <summary>
    /// Walls mark their cell in the wall grid so HasWall answers with a single array read.
    /// </summary>
    void DoAdd(BattleObject b) {
      Objs[(int)b.Type].Add(b);
      if (b.Type == BattleObjectType.BldWall)
        _walls[b.Position.XInt + b.Position.YInt*64] = true;
    }
    /// <summary>
    /// Removing a building also bumps Mod and drops it from the id lookup; a removed wall clears
    /// its cell and is recorded for RemovedWallNear.
    /// </summary>
    void DoRemove(BattleObject b) {
      Objs[(int)b.Type].Remove(b);
      if (b is BattleBuilding) {
        Mod++;
        _id2building.Remove(b.Id);
      }
      if (b.Type == BattleObjectType.BldWall) {
        _walls[b.Position.XInt + b.Position.YInt*64] = false;
        _removedWalls.Add(b.Position);
      }
    }
    /// <summary>
    /// Pending additions are applied first so objects added between ticks take part; objects are
    /// then ticked in type-index order. Removals queued during the tick are applied before the
    /// additions queued during it.
    /// </summary>
    public void Tick()
    {
        ProcessAddedObjs();

        for (int i = 0; i < Objs.Length; i++)
      {
        var l = Objs[i];
        for (int j = 0; j < l.Count;j++)
        {
          l[j].Tick(_battle.CurrentTick);
        }
      }
        ProcessRemovedObjs();
        ProcessAddedObjs();
    }

    public BattleBuilding Building(int id) {
      // Ids start at 1 in Add, so 0 or less means no building; removed or disarmed buildings also
      // give null.
      return id <= 0 ? null : _id2building.GetOrDefault(id, null);
    }

    /// <summary>
    /// _removedWalls holds only the walls removed by the latest ProcessRemovedObjs, so this looks
    /// for a wall destroyed in the latest tick within the fixed squared-distance limit.
    /// </summary>
    public bool RemovedWallNear(FVector v) {
      for (int i = 0; i < _removedWalls.Count; ++i) {
        if (_removedWalls[i].SDistanceTo256(v) < 4194304)
          return true;
      }
      return false;
    }
    /// <summary>
    /// All lists are updated before any OnBattleObjectRemoved callback runs, so callbacks see the
    /// final state; navigation is then updated once with the whole batch.
    /// </summary>
    private void ProcessRemovedObjs()
    {
      _removedWalls.Clear();
      for (int i = 0; i < _removedObjects.Count; i++)
        DoRemove(_removedObjects[i]);
      for (int i = 0; i < _removedObjects.Count; i++) {
        _battle.OnBattleObjectRemoved(_removedObjects[i]);
      }
      _battle.Nav.Update(_removedObjects);
      _removedObjects.Clear();
    }

    private void ProcessAddedObjs()
    {
      for (int i = 0; i < _newObjects.Count; i++)
        DoAdd(_newObjects[i]);
      for (int i = 0; i < _newObjects.Count; i++) {
        _battle.OnBattleObjectAdded(_newObjects[i]);
      }
      _newObjects.Clear();
    }

    public void Add(BattleObject obj)
    {
      // Pre-increment gives ids 1, 2, 3 and so on, in the order objects are added.
      obj.Id = ++_objectId;
      obj.Battle = _battle;
     
      // Queued rather than inserted, so adding during a tick does not change the lists being
      // iterated.
      _newObjects.Add(obj);
      var unit = obj as BattleUnit;
      if (unit != null)
        _units.Add(unit);
    }
    public void Remove(BattleObject obj)
    {
      _removedObjects.Add(obj);
    }

    public bool HaveAttackers()
    {
      return Objs[(int)BattleObjectType.SelectionSpell].Count > 0
        || Objs[(int)BattleObjectType.AttackerUnit].Count > 0
        || Objs[(int)BattleObjectType.AttackerSelection].Count > 0;
    }



    public int CountAttackers()
    {
      return Objs[(int)BattleObjectType.AttackerUnit].Count;
    }

    /// <summary>
    /// Queued selection spells and attacker selections count as damaging at once; otherwise at
    /// least one non-healer attacker unit or a spell other than HealSpell is needed.
    /// </summary>
    public bool HaveDamagingAttackers()
    {
      if (Objs[(int)BattleObjectType.SelectionSpell].Count > 0 || Objs[(int)BattleObjectType.AttackerSelection].Count > 0)
        return true;
      foreach (BattleUnit u in Objs[(int)BattleObjectType.AttackerUnit]) {
        if (!u.Description.IsHealer())
          return true;
      }
      foreach (BattleSpell b in Objs[(int)BattleObjectType.Spell]) {
        if (!(b is HealSpell))
          return true;
      }
      return false;
    }

    /// <summary>
    /// One entry per building by input index, disarmed ones included; an activated trap reports 100
    /// percent, other buildings their Damage. Mines also record how much of their product was lost.
    /// </summary>
    public BattleDamage MakeDamage()
    {
      BattleDamage res = new BattleDamage {
        BuildingId = new int[_buildings.Length], BuildingDamage = new int[_buildings.Length]
      };
      var mines = new List<MineDamage>();
      for(int i=0;i!=res.BuildingDamage.Length;++i){
        var bld = _buildings[i];
        res.BuildingId[i] = bld.Description.Id;
        res.BuildingDamage[i] = bld.ActivatedTrap ? 100 : bld.Damage;
        var ml = bld.LevelDescription as MineLevel;
        if(ml!=null){
          mines.Add(new MineDamage(i, bld.ResourceLost(ml.ProductionResource)));
        }
      }
      res.Mines = mines.ToArray();
      var list = new List<FVector>();
      // Each dead unit leaves a grave at the centre of its cell.
      foreach (BattleUnit u in _units) {
        if (u.Alive)
          continue;
        // E.g. XInt 5 gives 11/2 = 5.5.
        var x = new FInt(u.Position.XInt * 2 + 1) / 2; //make FVector converted value to round number
        var y = new FInt(u.Position.YInt * 2 + 1) / 2; //make FVector converted value to round number
        FVector v = new FVector(x,y);
        // If the cell already has a grave, the eight neighbouring offsets are tried in order; when
        // all are taken, the grave stays on the original cell.
        if (list.Contains(v)) {
          for (int i = 0; i < 8; ++i) {
            FVector t = v + new FVector(Vector.OffsetX[i], Vector.OffsetY[i], false);
            if (!list.Contains(t)) {
              v = t;
              break;
            }   
          }
        }
        list.Add(v );
      }
      res.Graves = list.ToArray();
      return res;
    }

    public override string ToString() {
      return string.Join(",", IterateBuildingsAndObstacles().Select(building => building.ToString()).ToArray());
    }

  }
}
