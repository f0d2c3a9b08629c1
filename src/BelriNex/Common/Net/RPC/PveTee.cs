/*
 * Forwards every IPve call to two implementations, calling _pipe1 and then _pipe2 with the same
 * arguments. This lets one caller drive, for example, a PveProxy and a PveLogger together. Nothing
 * here catches exceptions, so an exception from _pipe1 propagates and _pipe2 is skipped for that
 * call. Lists and arrays are passed as the same references, so if _pipe1 changes their contents,
 * _pipe2 sees the changes.
 */
using System;
using System.Collections.Generic;
using Common.Geometry;
using Common.Nexus;
using Common.Net;
using BelriNex.Model.Pve;

namespace BelriNex.Common.Net.RPC
{
    public sealed class PveTee: IPve
    {
        private IPve _pipe1;

        /// <summary>
        /// Called second, and only after _pipe1 has returned normally.
        /// </summary>
        private IPve _pipe2;

        public PveTee(IPve pipe1, IPve pipe2)
        {
            _pipe1 = pipe1;
            _pipe2 = pipe2;
        }

        public static PveTee Instantiate(IPve pipe1, IPve pipe2)
        {
            return new PveTee(pipe1, pipe2);
        }

        public void SetPath(IList<Vector> path, DateTime when)
        {
            // Both pipes receive the one list object; neither gets a copy.
            _pipe1.SetPath(path, when);
            _pipe2.SetPath(path, when);
        }

        public void ResetPath(DateTime when)
        {
            _pipe1.ResetPath(when);
            _pipe2.ResetPath(when);
        }

        public void Reveal(Vector point, DateTime when)
        {
            _pipe1.Reveal(point, when);
            _pipe2.Reveal(point, when);
        }

        public void Collect(Vector point, DateTime when)
        {
            _pipe1.Collect(point, when);
            _pipe2.Collect(point, when);
        }

        public void LoadUnits(BelriNex.Model.Types.Weapon[] clanUnits, BelriNex.Model.Types.Weapon[] units, DateTime when)
        {
            // Both arrays go to each pipe as the same references, with no copy in between.
            _pipe1.LoadUnits(clanUnits, units, when);
            _pipe2.LoadUnits(clanUnits, units, when);
        }

        public void SinkUnits(int unit, int level, int count, bool clan, DateTime when)
        {
            _pipe1.SinkUnits(unit, level, count, clan, when);
            _pipe2.SinkUnits(unit, level, count, clan, when);
        }

        public void ClearEvents(DateTime when)
        {
            _pipe1.ClearEvents(when);
            _pipe2.ClearEvents(when);
        }

        /// <summary>
        /// Calls without arguments are still forwarded to both pipes in order.
        /// </summary>
        public void ResetMap()
        {
            _pipe1.ResetMap();
            _pipe2.ResetMap();
        }

        public void RevealMap()
        {
            _pipe1.RevealMap();
            _pipe2.RevealMap();
        }

        public void SetSeenPath(SeenPath value)
        {
            _pipe1.SetSeenPath(value);
            _pipe2.SetSeenPath(value);
        }

        public void ResetQuests(bool keepTutorial)
        {
            _pipe1.ResetQuests(keepTutorial);
            _pipe2.ResetQuests(keepTutorial);
        }

        public void TapClose(int quest, DateTime when)
        {
            // The tee adds no time of its own, so both pipes get the caller's when unchanged.
            _pipe1.TapClose(quest, when);
            _pipe2.TapClose(quest, when);
        }

        public void Spawn(Vector point, int monster)
        {
            _pipe1.Spawn(point, monster);
            _pipe2.Spawn(point, monster);
        }

        public void Work(Vector point, DateTime when)
        {
            _pipe1.Work(point, when);
            _pipe2.Work(point, when);
        }

        public void TakeQuest(int id)
        {
            _pipe1.TakeQuest(id);
            _pipe2.TakeQuest(id);
        }

        public void CompleteQuest(int id)
        {
            _pipe1.CompleteQuest(id);
            _pipe2.CompleteQuest(id);
        }

        public void UnloadHold(DateTime when)
        {
            _pipe1.UnloadHold(when);
            _pipe2.UnloadHold(when);
        }

        public void ImmediateSail(bool withExploring, DateTime when)
        {
            _pipe1.ImmediateSail(withExploring, when);
            _pipe2.ImmediateSail(withExploring, when);
        }

        public void LoadHold(BelriNex.Model.Types.ResourceId resource, int count)
        {
            // Resource and count are passed through untouched, so both pipes see identical values.
            _pipe1.LoadHold(resource, count);
            _pipe2.LoadHold(resource, count);
        }

        public void ResetCampaigns()
        {
            _pipe1.ResetCampaigns();
            _pipe2.ResetCampaigns();
        }

        public void CollectReward(DateTime when, int quest)
        {
            _pipe1.CollectReward(when, quest);
            _pipe2.CollectReward(when, quest);
        }

        public void ResetQuest(int id)
        {
            // Every method here follows the same two-call pattern, so each IPve method needs a
            // matching pair of forwarding calls in this class.
            _pipe1.ResetQuest(id);
            _pipe2.ResetQuest(id);
        }
    }
}
