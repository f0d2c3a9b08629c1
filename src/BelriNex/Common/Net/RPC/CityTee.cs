/*
 * Duplicates every ICity call onto two implementations so that both receive the same command
 * stream. Each method calls _pipe1 and then _pipe2 with the same arguments, always in that order.
 * Methods return nothing, so there are no results to merge. No state is held beyond the two
 * references, and neither is checked for null; a null pipe throws NullReferenceException when a
 * call reaches it.
 */
namespace BelriNex.Common.Net.RPC {
  using global::Common.Nexus;
  using global::Common.Geometry;
  using System;
  using BelriNex.Model.User;
  using BelriNex.Model.Config;
  using BelriNex.Model.Types;

  // Wrapper for EventTee
  /// <summary>
  /// CityTee redirects calls to second interface.
  /// </summary>
  public sealed class CityTee : ICity {
    /// <summary>
    /// Receives each call first; an exception from it propagates out before _pipe2 is reached.
    /// </summary>
    private ICity _pipe1;
    /// <summary>
    /// Receives each call second, and only after _pipe1 has returned normally.
    /// </summary>
    private ICity _pipe2;

    public CityTee(ICity pipe1, ICity pipe2) {
      _pipe1 = pipe1;
      _pipe2 = pipe2;
    }
    public static CityTee Instantiate(ICity pipe1, ICity pipe2) {
      return new CityTee(pipe1, pipe2);
    }
    /// <summary>
    /// Most commands carry a command number and a timestamp; these are forwarded unchanged, so both
    /// pipes see the same numbering and time.
    /// </summary>
    public void Build(int command, DateTime when, int type, FVector position, Rotation rotation) {
      _pipe1.Build(command, when, type, position, rotation);
      _pipe2.Build(command, when, type, position, rotation);
    }
    public void Move(int command, DateTime when, int index, FVector p, Rotation rotation) {
      _pipe1.Move(command, when, index, p, rotation);
      _pipe2.Move(command, when, index, p, rotation);
    }
    public void Collect(int command, DateTime when, int index) {
      _pipe1.Collect(command, when, index);
      _pipe2.Collect(command, when, index);
    }
    public void Upgrade(int command, DateTime when, int index) {
      _pipe1.Upgrade(command, when, index);
      _pipe2.Upgrade(command, when, index);
    }
    /// <summary>
    /// No check on index, id or count is done here; both pipes get the values as received, so a
    /// count of 0 or -1 reaches each of them.
    /// </summary>
    public void Produce(int command, DateTime when, int index, int id, int count, ProducerState state) {
      _pipe1.Produce(command, when, index, id, count, state);
      _pipe2.Produce(command, when, index, id, count, state);
    }
    public void Research(int command, DateTime when, int index, WeaponType type, int id) {
      _pipe1.Research(command, when, index, type, id);
      _pipe2.Research(command, when, index, type, id);
    }
    public void ImmediateComplete(int command, DateTime when, int index, ProducerState state) {
      _pipe1.ImmediateComplete(command, when, index, state);
      _pipe2.ImmediateComplete(command, when, index, state);
    }
    public void ImmediateBuild(int command, DateTime when, int index) {
      _pipe1.ImmediateBuild(command, when, index);
      _pipe2.ImmediateBuild(command, when, index);
    }
    public void Cancel(int command, DateTime when, int workerIndex) {
      _pipe1.Cancel(command, when, workerIndex);
      _pipe2.Cancel(command, when, workerIndex);
    }
    public void Dequeue(int command, DateTime when, int index, int unitIndex, int count, ProducerState state) {
      _pipe1.Dequeue(command, when, index, unitIndex, count, state);
      _pipe2.Dequeue(command, when, index, unitIndex, count, state);
    }
    public void Rename(int command, DateTime when, string name) {
      _pipe1.Rename(command, when, name);
      _pipe2.Rename(command, when, name);
    }
    public void ChangeCountry(int command, DateTime when, int country) {
      _pipe1.ChangeCountry(command, when, country);
      _pipe2.ChangeCountry(command, when, country);
    }
    /// <summary>
    /// Resource and count pass straight through; the tee does not check that count is positive.
    /// </summary>
    public void BuyResource(int command, DateTime when, ResourceId resource, int count) {
      _pipe1.BuyResource(command, when, resource, count);
      _pipe2.BuyResource(command, when, resource, count);
    }
    /// <summary>
    /// The shield length is a TimeSpan and goes to both pipes unchanged.
    /// </summary>
    public void BuyShield(int command, DateTime when, TimeSpan length) {
      _pipe1.BuyShield(command, when, length);
      _pipe2.BuyShield(command, when, length);
    }
    public void BuyGems(int command, DateTime when, int count) {
      _pipe1.BuyGems(command, when, count);
      _pipe2.BuyGems(command, when, count);
    }
    public void ClearRecentDefences(int command, DateTime when) {
      _pipe1.ClearRecentDefences(command, when);
      _pipe2.ClearRecentDefences(command, when);
    }
    /// <summary>
    /// The weapon and the clan flag reach both pipes as received.
    /// </summary>
    public void DestroyWeapon(int command, DateTime when, Weapon weapon, bool clan) {
      _pipe1.DestroyWeapon(command, when, weapon, clan);
      _pipe2.DestroyWeapon(command, when, weapon, clan);
    }
    public void CollectGraves(int command, DateTime when, int count) {
      _pipe1.CollectGraves(command, when, count);
      _pipe2.CollectGraves(command, when, count);
    }
    public void RemoveObstacle(int command, DateTime when, int index) {
      _pipe1.RemoveObstacle(command, when, index);
      _pipe2.RemoveObstacle(command, when, index);
    }
    public void ReloadTrap(int command, DateTime when, int index) {
      _pipe1.ReloadTrap(command, when, index);
      _pipe2.ReloadTrap(command, when, index);
    }
    public void CollectAchievement(int command, DateTime when, AchievementId achievement) {
      _pipe1.CollectAchievement(command, when, achievement);
      _pipe2.CollectAchievement(command, when, achievement);
    }
    public void Boost(int command, DateTime when, int index, bool reuse) {
      _pipe1.Boost(command, when, index, reuse);
      _pipe2.Boost(command, when, index, reuse);
    }
    /// <summary>
    /// The parameter is named cammand here but is passed in the command position to both pipes.
    /// </summary>
    public void BoostAll(int cammand, DateTime when, int descriptionId) {
      _pipe1.BoostAll(cammand, when, descriptionId);
      _pipe2.BoostAll(cammand, when, descriptionId);
    }
    /// <summary>
    /// This call and the following ones up to DisarmTraps carry no command number or timestamp;
    /// they are forwarded the same way.
    /// </summary>
    public void SpawnGraves(int count) {
      _pipe1.SpawnGraves(count);
      _pipe2.SpawnGraves(count);
    }
    public void AddAchievement(AchievementId achievement, int value) {
      _pipe1.AddAchievement(achievement, value);
      _pipe2.AddAchievement(achievement, value);
    }
    public void ResetAchievement(AchievementId achievement) {
      _pipe1.ResetAchievement(achievement);
      _pipe2.ResetAchievement(achievement);
    }
    public void AddClanUnits(int description, int level, int count) {
      _pipe1.AddClanUnits(description, level, count);
      _pipe2.AddClanUnits(description, level, count);
    }
    public void ChangeLevel(int index, int level) {
      _pipe1.ChangeLevel(index, level);
      _pipe2.ChangeLevel(index, level);
    }
    public void DisarmTraps() {
      _pipe1.DisarmTraps();
      _pipe2.DisarmTraps();
    }
    /// <summary>
    /// The layout goes to both pipes as one argument; ApplyLayout below refers to a layout only by
    /// index.
    /// </summary>
    public void UpdateLayout(int command, DateTime when, int index, Layout layout) {
      _pipe1.UpdateLayout(command, when, index, layout);
      _pipe2.UpdateLayout(command, when, index, layout);
    }
    public void ApplyLayout(int command, DateTime when, int index) {
      _pipe1.ApplyLayout(command, when, index);
      _pipe2.ApplyLayout(command, when, index);
    }
    /// <summary>
    /// A tick passes only the command number and time, so both pipes receive the same time value.
    /// </summary>
    public void Tick(int command, DateTime when) {
      _pipe1.Tick(command, when);
      _pipe2.Tick(command, when);
    }
    /// <summary>
    /// Unlike most calls, this one has a time but no command number.
    /// </summary>
    public void ServerCity(DateTime when, bool full, bool obstacles) {
      _pipe1.ServerCity(when, full, obstacles);
      _pipe2.ServerCity(when, full, obstacles);
    }
    public void AddResource(ResourceId res, int count) {
      _pipe1.AddResource(res, count);
      _pipe2.AddResource(res, count);
    }
    /// <summary>
    /// Achieved carries a command and a time, whereas AddAchievement and ResetAchievement above do
    /// not.
    /// </summary>
    public void Achieved(int command, DateTime when, AchievementId achievement, int level) {
      _pipe1.Achieved(command, when, achievement, level);
      _pipe2.Achieved(command, when, achievement, level);
    }
  }
}
