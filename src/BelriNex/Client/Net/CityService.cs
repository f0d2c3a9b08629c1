/*
 * Runs city actions for the client. Each public action asks CityActions, BuildingActions or the
 * achievement list for a reply, passing doIt through, and only when doIt is true and the reply is
 * Ok sends a matching command through _city. With doIt false nothing is sent and only the reply
 * comes back. Each sent command gets a rising serial from PushCommand, which queues that serial
 * with its UTC send time. Processed events from the server must confirm those serials in the same
 * order, and any mismatch or negative value disconnects the session. Model events subscribed in
 * UserUpdated send Tick commands, and several admin-style methods change the model and call _city
 * without a serial.
 */
using System;
using System.Collections.Generic;
using Common.Geometry;
using Common.Nexus;
using Common.Objects;
using JetBrains.Annotations;
using BelriNex.Common.Net;
using BelriNex.Common.Net.RPC;
using BelriNex.Model;
using BelriNex.Model.Clan;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;

namespace BelriNex.Client.Net {
  /// <summary>
  /// Implements ICityEvents so that the handler registered in the constructor can deliver Processed
  /// and ServerCity events back to this instance.
  /// </summary>
  public class CityService : BaseService, ICityEvents {
    readonly ILogger _log;
    /// <summary>
    /// Last serial handed out. Starting at 10 makes the first PushCommand return 11. PrepareEnter
    /// reports it to the server as the last command.
    /// </summary>
    int _commandSerial;
    readonly ICity _city;
    /// <summary>
    /// Commands sent but not yet confirmed, as (serial, UTC send time), oldest at the front.
    /// Serials are added in increasing order, so the front is always the next one Processed
    /// expects.
    /// </summary>
    readonly Deque<KeyValuePair<int, DateTime>> _pendingCommands = new Deque<KeyValuePair<int, DateTime>>();
    /// <summary>
    /// Stored by the public ServerCity method and invoked when the server's ServerCity event
    /// arrives with its description string.
    /// </summary>
    Action<string> _serverCityCallback;

    internal CityService(Mediator mediator)
      : base(mediator) {
      _log = LogMaker.GetClassLogger(LogFactory, typeof (CityService));
      _commandSerial = 10;

      // Config changes are copied into the User model by ConfigUpdated.
      base.Config.Updated += ConfigUpdated;

      // Outgoing commands go to a CityTee built from a CityLogger over CommandsLog and a CityProxy
      // over Session with ObjectId.None.
      _city = new CityTee(new CityLogger(CommandsLog), new CityProxy(Session, ObjectId.None));
      // Handlers on the user's buildings, obstacles and quests are attached in UserUpdated each
      // time the mediator raises this event.
      mediator.UserUpdated += UserUpdated;

      // Incoming city events on handler id 16 go to a tee of a CityEventsLogger and this service.
      Session.ListenHandler(16, new CityEventsHandler(new CityEventsTee(new CityEventsLogger(CommandsLog), this), _log));
    }

    void ICityEvents.Processed(int command) {
      // When the queue is empty, an expected key of 0 is used for comparison and logging. Example:
      // pending [11, 12] and Processed(11) removes 11 and passes 11's send time to
      // Mediator.Ping.External; Processed(12) at that point would instead be an error.
      var c = _pendingCommands.Count > 0 ? _pendingCommands[0] : new KeyValuePair<int, DateTime>(0, DateTime.MinValue);
      if (command == c.Key) {
        _pendingCommands.RemoveFromFront();
        Mediator.Ping.External(c.Value);
      } else {
        // A negative value carries a failure reply: its negation is cast to ChangeCityReply for
        // the log.
        if (command < 0) {
          _log.Error("Command failed: {0}, {1}, {2}", (ChangeCityReply) (-command), c.Key, c.Value);
        } else {
          _log.Error("Invalid processed command: {0}, expected: {1}, {2}", command, c.Key, c.Value);
        }
        // Any mismatch ends the session, because local state no longer matches what the server
        // accepted.
        Session.Disconnect();
      }
    }

    void ICityEvents.ServerCity(string desc) {
      // Forwards the server's description to the callback from the last ServerCity(full,
      // obstacles, callback) call.
      _serverCityCallback(desc);
    }

    public DateTime Now { get { return User.City.Now; } }

    public Config Config { get { return User.City.Config; } }

    public Building Building(int index) { return User.City.Buildings[index]; }

    /// <summary>
    /// Offline events are cleared locally with no validation step, then the command is sent with a
    /// new serial.
    /// </summary>
    public void ClearRecentDefences() {
      User.ClearOfflineEvents();
      _city.ClearRecentDefences(PushCommand(), Now);
    }

    /// <summary>
    /// Same shape as every checked action below: the local action runs with doIt, and only an Ok
    /// reply under doIt sends a command, while a failing reply under doIt is logged and nothing is
    /// sent. The reply is returned either way.
    /// </summary>
    public ChangeCityReply Rename(string name, bool doIt) {
      var reply = CityActions.Rename(User, name, doIt);
      if (doIt) {
        if (reply == ChangeCityReply.Ok) {
          _city.Rename(PushCommand(), Now, name);
        } else {
          _log.Error("Invalid rename request: {0} => {1}", name, reply);
        }
      }
      return reply;
    }

    [UsedImplicitly]
    public ChangeCityReply ChangeCountry(int country, bool doIt) {
      var reply = CityActions.ChangeCountry(User, country, doIt);
      if (doIt) {
        if (reply == ChangeCityReply.Ok) {
          _city.ChangeCountry(PushCommand(), Now, country);
        } else {
          _log.Error("Invalid change country request: {0} => {1}", country, reply);
        }
      }
      return reply;
    }

    [UsedImplicitly]
    public ChangeCityReply Build(BuildingDescription description, FVector p, Rotation rotation, bool doIt) {
      WorkerBuilding wb;
      // wb is filled by Build. When it is non-null, the worker building gets a completion
      // notification after the command is sent.
      var reply = BuildingActions.Build(User, description, p, rotation, doIt, out wb);
      if (doIt) {
        if (reply == ChangeCityReply.Ok) {
          _city.Build(PushCommand(), Now, description.Id, p, rotation);
          if (wb != null) {
            Notification.Schedule(wb);
          }
        } else {
          _log.Error("Invalid build request: {0}, {1}, {2} => {3}", description, p, rotation, reply);
        }
      }
      return reply;
    }

    [UsedImplicitly]
    public ChangeCityReply ImmediateBuild(int workerIndex, bool doIt) {
      IWorker worker;
      var reply = BuildingActions.ImmediateBuild(User, workerIndex, doIt, out worker);
      if (doIt) {
        if (reply == ChangeCityReply.Ok) {
          _city.ImmediateBuild(PushCommand(), Now, workerIndex);
          // Only a worker that is also an INotification has a notification to cancel.
          var notification = worker as INotification;
          if (notification != null) {
            Notification.Cancel(notification);
          }
        } else {
          _log.Error("Invalid immediate complete: {0}, {1}", workerIndex, reply);
        }
      }
      return reply;
    }

    public ChangeCityReply Move(int index, FVector p, Rotation rotation, bool doIt) {
      var reply = BuildingActions.Move(User, index, p, rotation, doIt);
      if (doIt) {
        if (reply == ChangeCityReply.Ok) {
          _city.Move(PushCommand(), Now, index, p, rotation);
        } else {
          _log.Error("Invalid move request: {0}, {1}, {2} => {3}", index, p, rotation, reply);
        }
      }
      return reply;
    }

    public ChangeCityReply Collect(int index, bool doIt) {
      var reply = BuildingActions.Collect(User, index, doIt);
      if (doIt) {
        if (reply == ChangeCityReply.Ok) {
          _city.Collect(PushCommand(), Now, index);
        } else {
          _log.Error("Invalid collect request: {0} => {1}", index, reply);
        }
      }
      return reply;
    }

    public ChangeCityReply Upgrade(int index, bool doIt) {
      WorkerBuilding wb;
      var reply = BuildingActions.Upgrade(User, index, doIt, out wb);
      if (doIt) {
        if (reply == ChangeCityReply.Ok) {
          _city.Upgrade(PushCommand(), Now, index);
          if (wb != null) {
            Notification.Schedule(wb);
          }
        } else {
          _log.Error("Invalid upgrade request: {0} => {1}", index, reply);
        }
      }
      return reply;
    }

    public ChangeCityReply Produce(int index, IWeaponDescription description, int count, bool doIt) {
      // The producer state is read before BuildingActions.Produce runs, so the command carries the
      // state as it was before the local change. The cast assumes the building at index is a
      // ProducerBuilding.
      var state = ((ProducerBuilding) User.City.Buildings[index]).State;
      int slots;
      var reply = BuildingActions.Produce(User, index, description.Id, count, out slots, doIt);
      if (doIt) {
        if (reply == ChangeCityReply.Ok) {
          _city.Produce(PushCommand(), Now, index, description.Id, count, state);
          UpdateWeaponReadyNotification(description.Type);
        } else {
          _log.Error("Invalid produce request: {0}, {1}, {2} => {3}", index, description, count, reply);
        }
      }
      return reply;
    }

    public ChangeCityReply Dequeue(int index, int unitIndex, int count, bool doIt) {
      var pb = (ProducerBuilding) User.City.Buildings[index];
      // Captured before Dequeue for the same reason as in Produce. pb is kept so its ProduceType
      // can refresh the ready notification afterwards.
      var state = pb.State;
      int slots, freed;
      var reply = BuildingActions.Dequeue(User, index, unitIndex, count, out slots, out freed, doIt);
      if (doIt) { 
        if (reply == ChangeCityReply.Ok) {
          _city.Dequeue(PushCommand(), Now, index, unitIndex, count, state);
          UpdateWeaponReadyNotification(pb.ProduceType);
        } else {
          _log.Error("Invalid dequeue unit request: {0}, {1}, {2} => {3}", index, unitIndex, count, reply);
        }
      }
      return reply;
    }

    public ChangeCityReply DestroyWeapon(Weapon weapon, bool clan, bool doIt) {
      var reply = CityActions.DestroyWeapon(User, weapon, clan, doIt);
      if (doIt) {
        if (reply == ChangeCityReply.Ok) {
          _city.DestroyWeapon(PushCommand(), Now, weapon, clan);
          UpdateWeaponReadyNotification(weapon.Type);
        } else {
          _log.Error("Invalid destroy weapon request: {0} => {1}", weapon, reply);
        }
      }
      return reply;
    }

    [UsedImplicitly]
    public ChangeCityReply Research(int index, WeaponType type, int id, bool doIt) {
      DateTime endTime;
      var reply = BuildingActions.Research(User, index, type, id, doIt, out endTime);
      if (doIt) {
        if (reply == ChangeCityReply.Ok) {
          _city.Research(PushCommand(), Now, index, type, id);
          // endTime comes from BuildingActions.Research and sets when the research notification
          // fires.
          Notification.Schedule(new ResearchNotification(type, id, endTime));
        } else {
          _log.Error("Invalid research request: {0}, {1}, {2} => {3}", index, type, id, reply);
        }
      }
      return reply;
    }

    public ChangeCityReply ImmediateComplete(int index, bool doIt) {
      var pb = User.City.Buildings[index] as ProducerBuilding;
      // A building that is not a producer sends default(ProducerState) and skips the weapon
      // notification.
      var state = pb != null ? pb.State : default(ProducerState);
      var reply = BuildingActions.ImmediateComplete(User, index, doIt);
      if (doIt) {
        if (reply == ChangeCityReply.Ok) {
          _city.ImmediateComplete(PushCommand(), Now, index, state);
          if (pb != null) {
            UpdateWeaponReadyNotification(pb.ProduceType);
          }
        } else {
          _log.Error("Invalid immediate produce: {0} => {1}", index, reply);
        }
      }
      return reply;
    }

    public ChangeCityReply Boost(int index, bool reuse, bool doIt) {
      var reply = BuildingActions.Boost(User, index, reuse, doIt);
      if (doIt) {
        if (reply == ChangeCityReply.Ok) {
          _city.Boost(PushCommand(), Now, index, reuse);
        } else {
          _log.Error("Invalid boost: {0} => {1}", index, reply);
        }
      }
      return reply;
    }

    public ChangeCityReply BoostAll(BuildingDescription description, out Cost cost, bool doIt) {
      var reply = BuildingActions.BoostAll(User, description, out cost, doIt);
      if (doIt) {
        if (reply == ChangeCityReply.Ok) {
          _city.BoostAll(PushCommand(), Now, description.Id);
        } else {
          _log.Error("Invalid boost: {0} => {1}", description, reply);
        }
      }
      return reply;
    }

    [UsedImplicitly]
    public ChangeCityReply BuyResource(int count, ResourceId resource, bool doIt) {
      var reply = CityActions.BuyResource(User, count, resource, doIt);
      if (doIt) {
        if (reply == ChangeCityReply.Ok) {
          _city.BuyResource(PushCommand(), Now, resource, count);
        } else {
          _log.Error("Invalid buy resource: {0}, {1} => {2}", count, resource, reply);
        }
      }
      return reply;
    }

    [UsedImplicitly]
    public ChangeCityReply BuyShield(TimeSpan length, bool doIt) {
      var reply = CityActions.BuyShield(User, length, doIt);
      if (doIt) {
        if (reply == ChangeCityReply.Ok) {
          _city.BuyShield(PushCommand(), Now, length);
          // Reads User.Shield after the purchase has been applied, so the notification uses the
          // extended shield.
          Notification.Schedule(new SimpleNotification(NotificationType.Shield, User.Shield));
        } else {
          _log.Error("Invalid buy shield: {0} => {1}", length, reply);
        }
      }
      return reply;
    }

    public ChangeCityReply Cancel(int workerIndex, bool doIt) {
      // Taken before Cancel runs so its notification can still be cancelled after the local
      // action.
      var wb = User.City.Workers[workerIndex] as WorkerBuilding;
      var reply = BuildingActions.Cancel(User, workerIndex, doIt);
      if (doIt) {
        if (reply == ChangeCityReply.Ok) {
          _city.Cancel(PushCommand(), Now, workerIndex);
          if (wb != null) {
            Notification.Cancel(wb);
          }
        } else {
          _log.Error("Invalid cancel: {0} => {1}", workerIndex, reply);
        }
      }
      return reply;
    }

    public ChangeCityReply ReloadTrap(int index, out Cost cost, bool doIt) {
      var reply = BuildingActions.ReloadTrap(User, index, out cost, doIt);
      if (doIt) {
        if (reply == ChangeCityReply.Ok) {
          _city.ReloadTrap(PushCommand(), Now, index);
        } else {
          _log.Error("Invalid reload trap: {0}, {1}", index, reply);
        }
      }
      return reply;
    }

    public ChangeCityReply CollectGraves(bool doIt) {
      // CityActions.CollectGraves fills count by ref, and that value is sent in the command. The
      // initial -1 is only what gets logged if the call leaves it unchanged.
      var count = -1;
      var reply = CityActions.CollectGraves(User, ref count, doIt);
      if (doIt) {
        if (reply == ChangeCityReply.Ok) {
          _city.CollectGraves(PushCommand(), Now, count);
        } else {
          _log.Error("Invalid collect graves: {0}, {1}", reply, count);
        }
      }
      return reply;
    }

    [UsedImplicitly]
    public ChangeCityReply RemoveObstacle(int index, bool doIt) {
      var reply = CityActions.RemoveObstacle(User, index, doIt);
      if (doIt) {
        if (reply == ChangeCityReply.Ok) {
          _city.RemoveObstacle(PushCommand(), Now, index);
        } else {
          _log.Error("Failed to remove obstacle {0}: {1}", index, reply);
        }
      }
      return reply;
    }

    public ChangeCityReply CollectAchievement(AchievementId achievement, bool doIt) {
      // Achievements use the achievement list's own Collect instead of CityActions, but follow the
      // same doIt and Ok rule.
      var reply = User.Achievements.Collect(achievement, doIt);
      if (doIt) {
        if (reply == ChangeCityReply.Ok) {
          _city.CollectAchievement(PushCommand(), Now, achievement);
        } else {
          _log.Error("Failed to collect achievement {0}: {1}", achievement, reply);
        }
      }
      return reply;
    }

    public ChangeCityReply ApplyLayout(int index, bool doIt) {
      var reply = BuildingActions.ApplyLayout(User, index, doIt);
      if (doIt) {
        if (reply == ChangeCityReply.Ok) {
          _city.ApplyLayout(PushCommand(), Now, index);
        } else {
          _log.Error("Failed to apply layout {0}: {1}", index, reply);
        }
      }
      return reply;
    }

    /// <summary>
    /// AddAchievement, ResetAchievement, SpawnGraves, DisarmTraps, AddClanUnits, ChangeLevel and
    /// AddResource call _city without PushCommand. They take no serial and add no pending entry, so
    /// Processed never expects them.
    /// </summary>
    public void AddAchievement(AchievementId achievement, int value) {
      User.Achievements.Add(achievement, value);
      _city.AddAchievement(achievement, value);
    }

    public void ResetAchievement(AchievementId achievement) {
      User.Achievements.Reset(achievement);
      _city.ResetAchievement(achievement);
    }

    public void SpawnGraves(int count) { _city.SpawnGraves(count); }

    public void DisarmTraps() {
      User.City.Buildings.DisarmTraps();
      _city.DisarmTraps();
    }

    public void BuyGems(int count) {
      // Unlike the checked actions, the command is sent first and the gems are added locally
      // afterwards.
      _city.BuyGems(PushCommand(), Now, count);
      User.City.Resources.Add(ResourceId.Gems, count, ResourceChangeReason.BuyGems);
    }

    public void AddClanUnits(UnitDescription description, int level, int count) {
      User.City.Weapons.ChangeClanUnit(WeaponType.Unit, description.Id, level, count);
      _city.AddClanUnits(description.Id, level, count);
    }

    public void ChangeLevel(int index, int level) {
      // Always applied (doIt is true). A failure is only logged as a warning, and nothing is sent.
      var reply = BuildingActions.ChangeLevel(User, index, level, true);
      if (reply == ChangeCityReply.Ok) {
        _city.ChangeLevel(index, level);
      } else {
        _log.Warn("Change level failed: {0}, {1} => {2}", index, level, reply);
      }
    }

    public void AddResource(ResourceId res, int count) {
      User.City.Resources.Add(res, count, ResourceChangeReason.Admin);
      _city.AddResource(res, count);
    }

    public void UpdateLayout(int index, Layout layout) {
      // Pads Layouts with empty layouts until index exists. Example: with 2 layouts and index 4,
      // three are added (indices 2, 3 and 4), then index 4 is overwritten.
      while (index >= User.City.Layouts.Count) {
        User.City.Layouts.Add(new Layout());
      }
      User.City.Layouts[index] = layout;
      // Marks the layouts block of the user as modified before the layout command is sent with a
      // serial.
      User.SetModified(UserBlock.Layouts);
      _city.UpdateLayout(PushCommand(), Now, index, layout);
    }

    public void Achieved(AchievementId achievement, int level) {
      // The client-reported level is checked by ClientSetLevel, and only an Ok reply sends the
      // command.
      var reply = User.Achievements.ClientSetLevel(achievement, level);
      if (reply == ChangeCityReply.Ok) {
        _city.Achieved(PushCommand(), Now, achievement, level);
      } else {
        _log.Warn("Achieved failed: {0}, {1} => {2}", achievement, level, reply);
      }
    }

    internal void ChangeClan(ObjectId clan, ClanRank rank) {
      User.ChangeClan(clan, rank);
    }

    internal void PrepareEnter(ref EnterData data) {
      // Tells the server the last serial used. Clearing the queue means Processed only matches
      // commands sent after entering.
      data.LastCommand = _commandSerial;
      _pendingCommands.Clear();
    }

    void ConfigUpdated(ConfigItemId configItemId) {
      // Looks up the changed item in the current config and passes it to the User model.
      User.UpdateConfigItem(base.Config.Config[configItemId]);
    }

    int PushCommand() {
      // The user model is completed up to Now before the serial is taken, so every command is
      // applied on an up-to-date local state.
      User.Complete(Now);
      var serial = ++_commandSerial;
      // UtcNow is the send time later handed to Mediator.Ping.External when the server confirms
      // this serial.
      _pendingCommands.AddToBack(new KeyValuePair<int, DateTime>(serial, DateTime.UtcNow));
      return serial;
    }

    void UpdateWeaponReadyNotification(WeaponType type) {
      var time = User.City.Weapons.ReadyTime(type);
      var notification = new WeaponReadyNotification(type, time);
      // DateTime.MaxValue from ReadyTime means nothing of this type is pending, so any existing
      // notification is cancelled instead of rescheduled.
      if (time == DateTime.MaxValue) {
        Notification.Cancel(notification);
      } else {
        Notification.Schedule(notification);
      }
    }

    void UserUpdated() {
      // Attached on each UserUpdated, to the model current at that moment. Each handler sends a
      // Tick command so the server advances the city at the same Now.
      User.City.Buildings.Changed += BuildingChanged;
      User.City.Buildings.Unpaused += BuildingUnpaused;
      User.City.Obstacles.Removed += ObstacleRemoved;
      User.Pve.Quests.QuestTaken += QuestTaken;
    }

    void BuildingUnpaused(Building obj) {
      _city.Tick(PushCommand(), Now);
    }

    void QuestTaken(int id) {
      _city.Tick(PushCommand(), Now);
    }

    void ObstacleRemoved(Obstacle arg1, DateTime arg2, Cost arg3) {
      _city.Tick(PushCommand(), Now);
    }

    void BuildingChanged(Building building, BuildingChangeReason reason) {
      // Only a triggered trap needs a Tick, and other building change reasons send nothing.
      if (reason == BuildingChangeReason.TriggeredTrap) {
        _city.Tick(PushCommand(), Now);
      }
    }

    public void ServerCity(bool full, bool obstacles, Action<string> callback) {
      // The callback is stored before the request is sent, so the reply event finds it in
      // _serverCityCallback.
      _serverCityCallback = callback;
      _city.ServerCity(Now, full, obstacles);
    }
  }
}
