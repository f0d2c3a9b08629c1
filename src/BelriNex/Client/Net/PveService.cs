/*
 * Client front end for PvE map, ship and quest actions: each call is applied to the local User.Pve
 * model first and then mirrored to the server through a proxy wrapped in a tee that logs to
 * CommandsLog. Methods with a doIt flag share one pattern. With doIt false, only the model sees
 * the call and returns a PveReply, and the server is not contacted. With doIt true, an Ok reply is
 * sent to the server with the current city time, and any other reply is logged and not sent.
 * Methods without doIt apply locally and send to the server unconditionally.
 */
namespace BelriNex.Client.Net
{
    using global::Common.Geometry;
    using Common.Net;
    using Common.Net.RPC;
    using global::Common.Nexus;
    using global::Common.Objects;
    using Model;
    using Model.Battle;
    using Model.Config;
    using Model.Pve;
    using Model.Types;
    using Model.User;
    using System;
    using System.Collections.Generic;

    public class PveService : BaseService
    {
        private readonly ILogger _log;
        private readonly IPve _server;

        internal PveService(Mediator mediator)
            : base(mediator)
        {
            _log = LogMaker.GetClassLogger(LogFactory, typeof (PveService));
            // Each server call is written to CommandsLog before it reaches the proxy.
            _server = new PveTee(new PveLogger(CommandsLog), new PveProxy(Session, ObjectId.None));
        }

        public Pve Pve { get { return User.Pve; } }
        /// <summary>
        /// City time; it stamps every timed server call below.
        /// </summary>
        public DateTime Now { get { return City.Now; } }

        public PveReply ResetPath(bool doIt)
        {
            // The model decides both the verdict and whether anything changes, based on doIt.
            var result = Pve.Map.Path.ResetPath(doIt);
            if (doIt)
            {
                if (result == PveReply.Ok)
                    _server.ResetPath(Now);
                else
                    _log.Error("Reset path failed: {0}", result);
            }
            return result;
        }

        public PveReply SetPath(IList<Vector> path, bool doIt)
        {
            // Now is passed to the model as well as the server, so both use the same time for the
            // path.
            var result = Pve.Map.Path.SetPath(path, Now, doIt);
            if (doIt)
            {
                if (result == PveReply.Ok)
                    _server.SetPath(path, Now);
                else
                    _log.Error("Set path failed: {0} => {1}", Output.Enumerable(path), result);
            }
            return result;
        }

        public void SetSeenPath(SeenPath value)
        {
            Pve.Map.Path.SetSeen(value);
            // No verdict is checked; the model and the server are both updated.
            _server.SetSeenPath(value);
        }

        public PveReply Reveal(Vector point, bool doIt)
        {
            var result = Pve.Map.Reveal(point, doIt);
            if (doIt)
            {
                if (result == PveReply.Ok)
                    _server.Reveal(point, Now);
                else
                    _log.Error("Reveal failed: {0} => {1}", point, result);
            }
            return result;
        }

        public PveReply ClearEvents(bool doIt)
        {
            var result = Pve.Map.Path.ClearEvents(doIt);
            if (doIt)
            {
                if (result == PveReply.Ok)
                    _server.ClearEvents(Now);
                else
                    _log.Error("Clear events failed: {0}", result);
            }
            return result;
        }

        public PveReply Collect(Vector point, bool doIt)
        {
            var result = Pve.Map.Collect(point, doIt);
            if (doIt)
            {
                if (result == PveReply.Ok)
                    _server.Collect(point, Now);
                else
                    _log.Error("Collect failed: {0} => {1}", point, result);
            }
            return result;
        }

        public PveReply Work(Vector point, bool doIt)
        {
            var result = Pve.Map.Work(point, doIt);
            if (doIt)
            {
                if (result == PveReply.Ok)
                    _server.Work(point, Now);
                else
                    _log.Error("Work failed: {0} => {1}", point, result);
            }
            return result;
        }

        public PveReply LoadUnits(Weapon[] units, Weapon[] clanUnits, bool doIt)
        {
            var result = Pve.Map.Ship.LoadUnits(units, clanUnits, doIt);
            if (doIt)
            {
                // The user is completed up to its own time whenever doIt is true, before the
                // result is checked.
                User.Complete(User.Now);

                if (result == PveReply.Ok)
                    _server.LoadUnits(units, clanUnits, Now);
                else
                    _log.Error("Load units failed: {0}, {1} => {2}", Output.Enumerable(User.City.Weapons.ClanUnits), Output.Enumerable(clanUnits), result);
            }
            return result;
        }

        public PveReply SinkUnits(UnitDescription unit, int level, int count, bool clan, bool doIt)
        {
            var result = Pve.Map.Ship.SinkUnits(unit, level, count, clan, doIt);
            if (doIt)
            {
                if (result == PveReply.Ok)
                    _server.SinkUnits(unit.Id, level, count, clan, Now);
                else
                    _log.Error("Sink units failed: {0}, {1}, {2} => {3}", unit, level, count, result);
            }
            return result;
        }

        public PveReply UnloadHold(bool doIt)
        {
            var result = Pve.Map.Ship.UnloadHold(doIt);
            if (doIt)
            {
                if (result == PveReply.Ok)
                    _server.UnloadHold(Now);
                else
                    _log.Error("Unload hold failed: {0}", result);
            }
            return result;
        }

        public void ResetCampaigns()
        {
            Pve.ResetCampaigns();
            // Local and server state are both reset without any check.
            _server.ResetCampaigns();
        }

        public void ResetMap()
        {
            Pve.Map.Reset();
            _server.ResetMap();
        }

        public void RevealMap()
        {
            Pve.Map.RevealAll();
            _server.RevealMap();
        }

        public void Spawn(Vector point, PveMonster monster)
        {
            // The trailing argument is passed as 0.
            PveMapUtils.Spawn(Pve.Map, point, monster.Id, 0);
            _server.Spawn(point, monster.Id);
        }

        public void ResetQuests(bool keepTutorial)
        {
            Pve.Quests.Reset(keepTutorial);
            _server.ResetQuests(keepTutorial);
            // Conditions are rechecked only after the reset has been sent.
            Pve.Quests.CheckConditions();
        }

        
        public PveReply TapClose(int quest, bool doIt)
        {
            var result = Pve.Quests.TapClose(quest, doIt);
            if (doIt)
            {
                if (result == PveReply.Ok)
                    _server.TapClose(quest, Now);
                else
                    _log.Error("Tap close failed {0} => {1}", quest, result);
            }
            return result;
        }

        public PveReply CollectReward(Quest quest, bool doIt)
        {
            var result = Pve.Quests.CollectReward(quest, doIt);
            if (doIt)
            {
                if (result == PveReply.Ok)
                    _server.CollectReward(Now, quest.Id);
                else
                    _log.Error("Collect reward failed {0} => {1}", quest, result);
            }
            return result;
        }

        public void TakeQuest(int id)
        {
            Pve.Quests.Take(id);
            _server.TakeQuest(id);
        }

        public void CompleteQuest(int id)
        {
            Pve.Quests.Complete(id);
            _server.CompleteQuest(id);
        }

        public void LoadHold(ResourceId resource, int count)
        {
            Pve.Map.Ship.LoadHold(resource, count);
            _server.LoadHold(resource, count);
        }

        public PveReply ImmediateSail(bool withExploring, bool doIt)
        {
            // Immediate sail maps onto the path's ImmediateComplete.
            var result = Pve.Map.Path.ImmediateComplete(withExploring, doIt);
            if (doIt)
            {
                if (result == PveReply.Ok)
                    _server.ImmediateSail(withExploring, Now);
                else
                    _log.Error("Immediate sail failed {0} => {1}", withExploring, result);
            }
            return result;
        }

        public void ResetQuest(int id)
        {
            Pve.Quests.ResetQuest(id);
            _server.ResetQuest(id);
        }
    }

    /// <summary>
    /// Research-finished notification keyed by weapon type and description.
    /// </summary>
    public struct ResearchNotification : INotification
    {
        public WeaponType WeaponType;
        public int Description;

        public ResearchNotification(WeaponType type, int description, DateTime finish)
            : this()
        {
            WeaponType = type;
            Description = description;
            Time = finish;
        }

        public int Type { get { return (int)NotificationType.Research; } }

        /// <summary>
        /// Shift binds tighter than XOR, so the type occupies the upper bits. For example, type 2
        /// and description 5 give 131072 ^ 5 = 131077. Descriptions below 65536 leave the type bits
        /// unchanged.
        /// </summary>
        public int Id { get { return (int)WeaponType << 16 ^ Description; } }

        public DateTime Time { get; private set; }
    }

    public struct WeaponReadyNotification : INotification
    {
        public WeaponType WeaponType;

        public WeaponReadyNotification(WeaponType weaponType, DateTime time)
            : this()
        {
            WeaponType = weaponType;
            Time = time;
        }

        public int Type { get { return (int)NotificationType.WeaponReady; } }

        /// <summary>
        /// The id is the weapon type alone, so each weapon type has one identity.
        /// </summary>
        public int Id { get { return (int)WeaponType; } }

        public DateTime Time { get; private set; }

        public override string ToString()
        {
            return string.Format("{{WeaponType: {0}, Time: {1}}}", WeaponType, Time);
        }
    }
}
