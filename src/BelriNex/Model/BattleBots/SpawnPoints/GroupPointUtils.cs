/*
 * Turns raw spawn points into PointsGroupRounding segments and chooses which segment bots spawn
 * from. GroupPointUtils puts points into buckets by building and orders each bucket by angle
 * around a center. It cuts a bucket wherever the angle drops by more than 256, and each run
 * between cuts becomes one segment. SpawnPoints keeps the segment list and the index of the
 * current group: ResetGroup picks an index, SetGroup reseeds that group's cursor and step and
 * reports its position, and TryGetNextPos walks the group. Subclasses differ in how they build,
 * weight and filter the list; Init supplies the wave lookup that UsedSpawnPoints uses when it
 * builds groups later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;

namespace BelriNex.Model.BattleBots.SpawnPoints {
  internal static class GroupPointUtils {
    /// <summary>
    /// One point prepared for grouping: its position, its angle as seen from the grouping center,
    /// and the weight copied from the source point.
    /// </summary>
    private struct PointInfo {
      public FVector Pos;
      public int Ang;
      public int Weight;
    }

    /// <summary>
    /// A point whose building lookup returns null goes into the buildings.Empty bucket, so every
    /// input point lands in exactly one bucket.
    /// </summary>
    private static Dictionary<IBuildingInfo, List<PointInfo>> GroupPoints(PointsCollection pts, IBuildingSet buildings, FVector center) {
      var groups = new Dictionary<IBuildingInfo, List<PointInfo>>();
      foreach (var p in pts.Points) {
        List<PointInfo> list;
        var build = buildings.GetBuildingInfo(p.Bld) ?? buildings.Empty;
        if (!groups.TryGetValue(build, out list)) {
          list = new List<PointInfo>();
          groups[build] = list;
        }
        var pos = new FVector(p.Pos);
        list.Add(new PointInfo {Pos = pos, Ang = (pos-center).Ang, Weight = p.Weight});
      }
      return groups;
    }
    private static Dictionary<IBuildingInfo, List<PointInfo>> GroupPoints(List<SpawnPointInfo> pts, IBuildingSet buildings, FVector center) {
      var groups = new Dictionary<IBuildingInfo, List<PointInfo>>();
      foreach (var p in pts) {
        List<PointInfo> list;
        var build = buildings.GetBuildingInfo(p.Bld) ?? buildings.Empty;
        if (!groups.TryGetValue(build, out list)) {
          list = new List<PointInfo>();
          groups[build] = list;
        }
        var pos = new FVector(p.Pos);
        list.Add(new PointInfo { Pos = pos, Ang = (pos-center).Ang, Weight = p.Weight });
      }
      return groups;
    }

    /// <summary>
    /// Cuts the angle-sorted bucket into runs and adds one segment per run, from the run's first to
    /// its last position, around center, with a step of 20 and the run's integer average weight.
    /// </summary>
    private static void AddPointsGroup(List<PointsGroupRounding> res,
        List<PointInfo> pts, IBuildingInfo buildingInfo, FVector center, ExpandType expandGroups, IRandom random,
        Func<FVector, bool> canUsePoint, Func<FVector, int> getWave) {
      // Sorts in place by descending angle, so the bucket list passed in is reordered.
      pts.Sort((p1, p2) => p2.Ang - p1.Ang);
      var start = pts[0].Pos;
      var prev = pts[0].Ang;
      var weight = pts[0].Weight;
      var count = 1;
      for (var i = 1; i < pts.Count; i++) {
        var ang = pts[i].Ang;
        // Example: angles 1000, 900, 500 give a gap of 100, then 400; the second gap exceeds 256,
        // so points 0 and 1 form one segment and point 2 starts the next.
        if (prev - ang > 256) {
          res.Add(new PointsGroupRounding(expandGroups, start, pts[i - 1].Pos, center, 20, buildingInfo, weight / count, random, canUsePoint, getWave));
          start = pts[i].Pos;
          // Both counters restart at zero because the current point is added just below, so a new
          // run always has a count of at least 1 before the division.
          weight = 0;
          count = 0;
        }
        prev = ang;
        weight += pts[i].Weight;
        count++;
      }
      // Closes the last run; a run of one point yields a segment whose two ends start at the same
      // position.
      res.Add(new PointsGroupRounding(expandGroups, start, pts[pts.Count - 1].Pos, center, 20, buildingInfo, weight / count, random, canUsePoint, getWave));
    }

    private static List<PointsGroupRounding> CreateGroups(Dictionary<IBuildingInfo, List<PointInfo>> points, IRandom random,
        Func<FVector, bool> canUseForSpawn, FVector center, Func<FVector, int> getWave, ExpandType expandGroups) {
      var res = new List<PointsGroupRounding>();
      foreach (var kv in points) {
        // Skipped because AddPointsGroup reads pts[0] without checking.
        if (kv.Value.Count == 0)
          continue;
        AddPointsGroup(res, kv.Value, kv.Key, center, expandGroups, random, canUseForSpawn, getWave);
      }
      return res;
    }
    public static List<PointsGroupRounding> GroupPoints(PointsCollection pts, IBuildingSet buildings, FVector center,
        Func<FVector, int> getWave, Func<FVector, bool> canUseForSpawn, ExpandType expandGroups, IRandom random) {
      var points = GroupPoints(pts, buildings, center);
      return CreateGroups(points, random, canUseForSpawn, center, getWave, expandGroups);
    }
    public static List<PointsGroupRounding> GroupPoints(List<SpawnPointInfo> pts, IBuildingSet buildings, FVector center,
        Func<FVector, int> getWave, Func<FVector, bool> canUseForSpawn, ExpandType expandGroups, IRandom random) {
      var points = GroupPoints(pts, buildings, center);
      return CreateGroups(points, random, canUseForSpawn, center, getWave, expandGroups);
    }
  }

  internal abstract class SpawnPoints {
    protected List<PointsGroupRounding> Groups;
    /// <summary>
    /// -1 means no group has been chosen; CurrentPos then returns FVector.Zero and TryGetNextPos
    /// fails.
    /// </summary>
    protected int GroupId;
    /// <summary>
    /// The step, in hundredths of a distance unit, that SetGroup hands to each group it activates;
    /// it stays 10 until ResetStep changes it.
    /// </summary>
    protected int StepDist100 = 10;

    protected Action<FVector> OnResetPoint;

    protected readonly FightInfo FightInfo;
    protected SpawnPoints(FightInfo fightInfo) {
      GroupId = -1;
      FightInfo = fightInfo;
    }

    internal bool HasGroups { get { return Groups != null && Groups.Count > 0; } }
    protected Func<FVector, int> GetWave;
    
    public FVector CurrentPos {
      get {
        return GroupId < 0 ? FVector.Zero : Groups[GroupId].Position;
      }
    }
    internal void Init(Action<FVector> onResetPoint, Func<FVector, int> getWave) {
      OnResetPoint = onResetPoint;
      GetWave = getWave;
    }
    private FVector _preparedPoint;
    /// <summary>
    /// The position is reset before the step and before the callback, so OnResetPoint receives the
    /// freshly chosen start position of the group.
    /// </summary>
    protected void SetGroup(int groupId) {
      GroupId = groupId;
      var grp = Groups[GroupId];
      grp.ResetPos(FightInfo.CanUseForSpawn);
      grp.ResetStep(StepDist100);
      if (OnResetPoint != null) OnResetPoint(grp.Position);
    }
    internal virtual int ResetGroup() {
      if (HasGroups) {
        var id = RandomUtils.Next(FightInfo.Random, Groups.Count);
        SetGroup(id);
        return id;
      }
      return -1;
    }
    /// <summary>
    /// Draws uniformly among the groups that are not excluded, then skips past the excluded
    /// indices, which must be sorted ascending. Example: 5 groups, exclude [1,3]: cnt is 3; a draw
    /// of 2 becomes 3, then 4; a draw of 0 stays 0.
    /// </summary>
    internal virtual int ResetGroup(List<int> excludeGroups) {
      if (Groups == null || Groups.Count <= excludeGroups.Count) return -1;
      var cnt = Groups.Count - excludeGroups.Count;
      var id = RandomUtils.Next(FightInfo.Random, cnt);
      for (var i = 0; i < excludeGroups.Count; i++) {
        if (id >= excludeGroups[i]) {
          id++;
        } else {
          break;
        }
      }
      SetGroup(id);
      return id;
    }
    /// <summary>
    /// Applies to the active group at once and is remembered for groups chosen later.
    /// </summary>
    internal void ResetStep(int stepDist100) {
      if (GroupId >= 0 && Groups != null) Groups[GroupId].ResetStep(stepDist100);
      StepDist100 = stepDist100;
    }

    internal FVector Prepare() {
      // FVector.Zero marks "not prepared yet", so once a point is cached, later calls return it
      // without choosing a new group.
      if (_preparedPoint != FVector.Zero) return _preparedPoint;
      if (!HasGroups) {
        _preparedPoint = FVector.Zero;
      } else {
        // The virtual ResetGroup is called, so a subclass's choice rule applies, and GroupId stays
        // set to the chosen group.
        ResetGroup();
        var grp = Groups[GroupId];
        _preparedPoint = grp.Position;
      }
      return _preparedPoint;
    }

    internal abstract void FilterPoints(FVector v, int distSqr);

    public bool TryGetNextPos(out FVector v, out PointsGroupRounding group) {
      if (GroupId < 0 || Groups == null) {
        DebugLog.Log.Error("Cant find next spawn pos, Groups is null");
        group = null;
        v = FVector.Zero;
        return false;
      }
      group = Groups[GroupId];
      v = group.Next();
      // The first position and up to ten more are tested; on the eleventh extra call it gives up
      // and returns false with an untested v. Every Next call advances the group's cursor.
      var limit = 10;
      while (!FightInfo.CanUseForSpawn(v)) {
        v = group.Next();
        if (limit-- == 0) return false;
      }
      return true;
    }

    public override string ToString() {
      return string.Join("; ", Groups.Select(g => g.ToString()).ToArray());
    }
  }

  internal class SimpleSpawnPoints : SpawnPoints {
    /// <summary>
    /// Groups are built once around the given center from the fight's towers; FilterPoints does
    /// nothing for this type.
    /// </summary>
    public SimpleSpawnPoints(PointsCollection pts, FightInfo fightInfo,
        FVector center, Func<FVector, int> getWave, ExpandType expand) : base(fightInfo) {
      Groups = GroupPointUtils.GroupPoints(pts, fightInfo.Towers, center, getWave, fightInfo.CanUseForSpawn, expand, fightInfo.Random);
    }

    public SimpleSpawnPoints(List<PointsGroupRounding> groups, FightInfo fightInfo) : base(fightInfo) {
      Groups = groups;
    }

    internal override void FilterPoints(FVector v, int distSqr) { }
  }

  internal class UsedSpawnPoints : SpawnPoints {
    private bool _filtered;
    private FVector _filterCenter;
    private int _filterDistSqr;
    /// <summary>
    /// Groups already offered to AddPointsGroup, so the same group instance is taken only once.
    /// </summary>
    private readonly HashSet<PointsGroupRounding> _addedGroups = new HashSet<PointsGroupRounding>();

    public UsedSpawnPoints(FightInfo fightInfo) : base(fightInfo) {
      
    }

    /// <summary>
    /// The group list is built on the first reset from the resource attack points around HqPos with
    /// Wide expansion, unless AddPointsGroup or FilterPoints has already created it.
    /// </summary>
    internal override int ResetGroup() {
      if (Groups == null) {
        Groups = GroupPointUtils.GroupPoints(FightInfo.SpawnPointsGetter.ResourcesAttackPoints(false), FightInfo.Towers,
          FightInfo.HqPos, GetWave, FightInfo.CanUseForSpawn, ExpandType.Wide, FightInfo.Random);
      }

      return base.ResetGroup();
    }
    internal void AddPointsGroup(PointsGroupRounding group, FVector p) {
      // && binds tighter than ||, so a group rejected by the active filter radius is not recorded
      // in _addedGroups and can be offered again after the filter changes.
      if (group == null
        || (_filtered && (group.Position - _filterCenter).SMagnitude > _filterDistSqr || !_addedGroups.Add(group)))
        return;
      if (Groups == null) Groups = new List<PointsGroupRounding>();
      // In a one-side attack the group is replaced by a one-point Shifted segment at p, oriented
      // toward the average tower position, or toward HqPos when that average is FVector.Zero.
      if (FightInfo.OneSideAttack) {
        var pos = FightInfo.Towers.AveragePos();
        if (pos == FVector.Zero) pos = FightInfo.HqPos;
        group = new PointsGroupRounding(ExpandType.Shifted, p, p, pos, StepDist100, group.BuildingInfo, group.AverageWeight,
            FightInfo.Random, FightInfo.CanUseForSpawn, GetWave);
      }
      if (!Groups.Contains(group))
        Groups.Add(group);
    }
    internal override void FilterPoints(FVector v, int distSqr) {
      if (Groups != null) {
        for (var i = Groups.Count - 1; i >= 0; i--) {
          if ((Groups[i].Center - v).SMagnitude > distSqr) {
            Groups.RemoveAt(i);
            // Removing an index at or below the current one moves GroupId down so it keeps
            // pointing into the list; removing index 0 while it is current leaves -1.
            if (GroupId >= i) GroupId--;
          }
        }
        // When every group is out of range, a single Wide segment at v with weight 1 is added so a
        // reset still has something to pick.
        if (Groups.Count == 0) {
          Groups.Add(new PointsGroupRounding(ExpandType.Wide, v, v, FightInfo.HqPos, StepDist100, TowerInfo.Empty, 1,
              FightInfo.Random, FightInfo.CanUseForSpawn, GetWave));
        }
      }

      // The filter is stored even when Groups is null, so later AddPointsGroup calls respect it.
      _filtered = true;
      _filterCenter = v;
      _filterDistSqr = distSqr;
    }
  }

  internal abstract class WeightedSpawnPoints : SpawnPoints {
    /// <summary>
    /// Running totals of group weights, aligned with Groups; the last entry is the total.
    /// </summary>
    private int[] _weights;
    protected const int FirstTowerK = 4, SecondTowerK = 1;

    protected WeightedSpawnPoints(PointsCollection pts, FightInfo fightInfo, IBuildingSet buildings,
        Func<FVector, int> getWave, ExpandType expand)
      : base(fightInfo) {
      var points = GroupPointUtils.GroupPoints(pts, buildings, fightInfo.HqPos, getWave, fightInfo.CanUseForSpawn, expand, fightInfo.Random);

      // In a one-side attack only the heaviest group is kept; an empty group list leaves both
      // arrays empty.
      if (fightInfo.OneSideAttack) {
        PointsGroupRounding best = null;
        var maxWeight = int.MinValue;
        for (var i = 0; i < points.Count; i++) {
          var weight = this.PointWeight(points[i], pts.MaxWeight);
          if (weight > maxWeight) {
            best = points[i];
            maxWeight = weight;
          }
        }
        Groups = best != null ? new List<PointsGroupRounding> {best} : new List<PointsGroupRounding>();
        _weights = best != null ? new[] {maxWeight} : new int[0];
      } else {
        Groups = points;
        _weights = new int[Groups.Count];
        var sum = 0;
        for (var i = 0; i < _weights.Length; i++) {
          sum += this.PointWeight(points[i], pts.MaxWeight);
          _weights[i] = sum;
        }
      }
    }
    protected abstract int GetBuildingWeight(SpecialBuilding type);
    /// <summary>
    /// Lower average weight scores higher. Example: building weights 3 and 2, maxWeight 10,
    /// AverageWeight 4 gives (3*4 + 2*1) * 6 / 10 = 8 after integer division.
    /// </summary>
    protected int PointWeight(PointsGroupRounding group, int maxWeight) {
      return (this.GetBuildingWeight(group.BuildingInfo.Building) * FirstTowerK
          +  this.GetBuildingWeight(group.BuildingInfo.NextBuildingType) * SecondTowerK)
          * (maxWeight - group.AverageWeight) / maxWeight;
    }

    internal override int ResetGroup() {
      // Picks the first group whose running total exceeds the draw. Example totals [5, 8, 12]: a
      // draw of 6 picks 1; a draw of 12 exceeds none and falls back to the last group.
      var wx = RandomUtils.Next(FightInfo.Random, _weights[_weights.Length - 1] + 1);
      var id = _weights.Length - 1;
      for (var i = 0; i < _weights.Length; i++) {
        if (wx < _weights[i]) {
          id = i;
          break;
        }
      }
      SetGroup(id);
      return id;
    }

    internal override void FilterPoints(FVector v, int distSqr) {
      var stack = new Stack<int>();
      // Going backward means only higher indices have been removed, so _weights[i] still belongs
      // to Groups[i]. The test subtracts Range from the squared distance.
      for (var i = Groups.Count - 1; i >= 0; i--) {
        if ((Groups[i].Center - v).SMagnitude - Groups[i].Range > distSqr) {
          Groups.RemoveAt(i);
          if (GroupId >= i) GroupId--;
        } else {
          // Pushes the group's own weight, recovered from the difference of neighbouring running
          // totals.
          stack.Push(i != 0 ? _weights[i] - _weights[i - 1] : _weights[i]);
        }
      }
      if (Groups.Count == 0) {
        Groups.Add(new PointsGroupRounding(ExpandType.Wide, v, v, FightInfo.HqPos, StepDist100, TowerInfo.Empty, 1,
            FightInfo.Random, FightInfo.CanUseForSpawn, GetWave));
        _weights = new[] {1};
      } else {
        // The stack was filled from high to low index, so ToArray returns the weights in the new
        // list order, and they are summed into running totals again.
        var weights = stack.ToArray();
        for (var i = 1; i < weights.Length; i++) {
          weights[i] += weights[i - 1];
        }
        _weights = weights;
      }
    }
  }
}
