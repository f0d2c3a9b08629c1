/*
 * Text-log implementation of IPve. Each method builds one line of the form IPve.Name[id](args) and
 * adds it to the caller-supplied collection; the bracketed id appears only when _id is not Empty.
 * Arguments follow parameter order, separated by comma and space. DateTime values go through
 * Output.AppendDateTime, lists and arrays through Output.AppendEnumerable, and everything else
 * through StringBuilder.Append. Methods without arguments still print empty parentheses, so every
 * line ends with a closing parenthesis.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Common.Geometry;
using Common.Nexus;
using Common.Net;
using BelriNex.Model.Pve;

namespace BelriNex.Common.Net.RPC
{
    public sealed class PveLogger: IPve
    {
        /// <summary>
        /// Gets exactly one Add per call; this class never reads, removes or clears entries.
        /// </summary>
        private ICollection<string> _feed;

        /// <summary>
        /// Only printed, never sent anywhere; its Empty flag decides whether the bracket part
        /// appears.
        /// </summary>
        private ObjectId _id;

        public PveLogger(ICollection<string> feed, ObjectId id)
        {
            _feed = feed;
            _id = id;
        }

        /// <summary>
        /// Leaves _id at the ObjectId default, which every method tests with Empty.
        /// </summary>
        public PveLogger(ICollection<string> feed)
        {
            _feed = feed;
        }

        public static PveLogger Instantiate(ICollection<string> feed, ObjectId id)
        {
            return new PveLogger(feed, id);
        }

        public static PveLogger Instantiate(ICollection<string> feed)
        {
            return new PveLogger(feed);
        }

        /// <summary>
        /// The look of the path, including an empty list, comes entirely from
        /// Output.AppendEnumerable.
        /// </summary>
        public void SetPath(IList<Vector> path, DateTime when)
        {
            StringBuilder msg = new StringBuilder();
            msg.Append("IPve.SetPath");
            if (!_id.Empty)
            {
                msg.Append("[");
                msg.Append(_id);
                msg.Append("]");
            }
            msg.Append("(");
            Output.AppendEnumerable<Vector>(msg, path);
            msg.Append(", ");
            Output.AppendDateTime(msg, when);
            msg.Append(")");
            _feed.Add(msg.ToString());
        }

        /// <summary>
        /// Only the time is logged, e.g. IPve.ResetPath( then the AppendDateTime text of when, then
        /// a closing parenthesis.
        /// </summary>
        public void ResetPath(DateTime when)
        {
            StringBuilder msg = new StringBuilder();
            msg.Append("IPve.ResetPath");
            if (!_id.Empty)
            {
                msg.Append("[");
                msg.Append(_id);
                msg.Append("]");
            }
            msg.Append("(");
            Output.AppendDateTime(msg, when);
            msg.Append(")");
            _feed.Add(msg.ToString());
        }

        /// <summary>
        /// Point is printed through its own ToString, while when uses Output.AppendDateTime.
        /// </summary>
        public void Reveal(Vector point, DateTime when)
        {
            StringBuilder msg = new StringBuilder();
            msg.Append("IPve.Reveal");
            if (!_id.Empty)
            {
                msg.Append("[");
                msg.Append(_id);
                msg.Append("]");
            }
            msg.Append("(");
            msg.Append(point);
            msg.Append(", ");
            Output.AppendDateTime(msg, when);
            msg.Append(")");
            _feed.Add(msg.ToString());
        }

        /// <summary>
        /// Same line shape as Reveal; the two differ in the feed only by the IPve.Collect prefix.
        /// </summary>
        public void Collect(Vector point, DateTime when)
        {
            StringBuilder msg = new StringBuilder();
            msg.Append("IPve.Collect");
            if (!_id.Empty)
            {
                msg.Append("[");
                msg.Append(_id);
                msg.Append("]");
            }
            msg.Append("(");
            msg.Append(point);
            msg.Append(", ");
            Output.AppendDateTime(msg, when);
            msg.Append(")");
            _feed.Add(msg.ToString());
        }

        /// <summary>
        /// Both arrays are printed in parameter order, clan units first, so the two lists are told
        /// apart only by position.
        /// </summary>
        public void LoadUnits(BelriNex.Model.Types.Weapon[] clanUnits, BelriNex.Model.Types.Weapon[] units, DateTime when)
        {
            StringBuilder msg = new StringBuilder();
            msg.Append("IPve.LoadUnits");
            if (!_id.Empty)
            {
                msg.Append("[");
                msg.Append(_id);
                msg.Append("]");
            }
            msg.Append("(");
            Output.AppendEnumerable<BelriNex.Model.Types.Weapon>(msg, clanUnits);
            msg.Append(", ");
            Output.AppendEnumerable<BelriNex.Model.Types.Weapon>(msg, units);
            msg.Append(", ");
            Output.AppendDateTime(msg, when);
            msg.Append(")");
            _feed.Add(msg.ToString());
        }

        /// <summary>
        /// Example: SinkUnits(3, 2, 10, true, t) with an Empty id gives IPve.SinkUnits(3, 2, 10,
        /// True, then t's text and a closing parenthesis. StringBuilder prints a bool as True or
        /// False.
        /// </summary>
        public void SinkUnits(int unit, int level, int count, bool clan, DateTime when)
        {
            StringBuilder msg = new StringBuilder();
            msg.Append("IPve.SinkUnits");
            if (!_id.Empty)
            {
                msg.Append("[");
                msg.Append(_id);
                msg.Append("]");
            }
            msg.Append("(");
            msg.Append(unit);
            msg.Append(", ");
            msg.Append(level);
            msg.Append(", ");
            msg.Append(count);
            msg.Append(", ");
            msg.Append(clan);
            msg.Append(", ");
            Output.AppendDateTime(msg, when);
            msg.Append(")");
            _feed.Add(msg.ToString());
        }

        /// <summary>
        /// The time is the only argument shown in the line.
        /// </summary>
        public void ClearEvents(DateTime when)
        {
            StringBuilder msg = new StringBuilder();
            msg.Append("IPve.ClearEvents");
            if (!_id.Empty)
            {
                msg.Append("[");
                msg.Append(_id);
                msg.Append("]");
            }
            msg.Append("(");
            Output.AppendDateTime(msg, when);
            msg.Append(")");
            _feed.Add(msg.ToString());
        }

        /// <summary>
        /// With no arguments the line is IPve.ResetMap() for an Empty id, or IPve.ResetMap[id]()
        /// otherwise.
        /// </summary>
        public void ResetMap()
        {
            StringBuilder msg = new StringBuilder();
            msg.Append("IPve.ResetMap");
            if (!_id.Empty)
            {
                msg.Append("[");
                msg.Append(_id);
                msg.Append("]");
            }
            msg.Append("(");
            msg.Append(")");
            _feed.Add(msg.ToString());
        }

        /// <summary>
        /// Same bare shape as ResetMap: name, optional id, then ().
        /// </summary>
        public void RevealMap()
        {
            StringBuilder msg = new StringBuilder();
            msg.Append("IPve.RevealMap");
            if (!_id.Empty)
            {
                msg.Append("[");
                msg.Append(_id);
                msg.Append("]");
            }
            msg.Append("(");
            msg.Append(")");
            _feed.Add(msg.ToString());
        }

        /// <summary>
        /// Value goes through StringBuilder.Append(object), so its text comes from SeenPath's
        /// ToString rather than from Point and Return printed one by one.
        /// </summary>
        public void SetSeenPath(SeenPath value)
        {
            StringBuilder msg = new StringBuilder();
            msg.Append("IPve.SetSeenPath");
            if (!_id.Empty)
            {
                msg.Append("[");
                msg.Append(_id);
                msg.Append("]");
            }
            msg.Append("(");
            msg.Append(value);
            msg.Append(")");
            _feed.Add(msg.ToString());
        }

        /// <summary>
        /// The flag prints as True or False, e.g. IPve.ResetQuests(False).
        /// </summary>
        public void ResetQuests(bool keepTutorial)
        {
            StringBuilder msg = new StringBuilder();
            msg.Append("IPve.ResetQuests");
            if (!_id.Empty)
            {
                msg.Append("[");
                msg.Append(_id);
                msg.Append("]");
            }
            msg.Append("(");
            msg.Append(keepTutorial);
            msg.Append(")");
            _feed.Add(msg.ToString());
        }

        /// <summary>
        /// Quest is printed before the time, matching parameter order.
        /// </summary>
        public void TapClose(int quest, DateTime when)
        {
            StringBuilder msg = new StringBuilder();
            msg.Append("IPve.TapClose");
            if (!_id.Empty)
            {
                msg.Append("[");
                msg.Append(_id);
                msg.Append("]");
            }
            msg.Append("(");
            msg.Append(quest);
            msg.Append(", ");
            Output.AppendDateTime(msg, when);
            msg.Append(")");
            _feed.Add(msg.ToString());
        }

        /// <summary>
        /// Takes no time argument: the line holds the point's text and the monster number, e.g.
        /// Spawn(p, 4) ends with , 4).
        /// </summary>
        public void Spawn(Vector point, int monster)
        {
            StringBuilder msg = new StringBuilder();
            msg.Append("IPve.Spawn");
            if (!_id.Empty)
            {
                msg.Append("[");
                msg.Append(_id);
                msg.Append("]");
            }
            msg.Append("(");
            msg.Append(point);
            msg.Append(", ");
            msg.Append(monster);
            msg.Append(")");
            _feed.Add(msg.ToString());
        }

        /// <summary>
        /// Same layout as Reveal and Collect: point text, then the time.
        /// </summary>
        public void Work(Vector point, DateTime when)
        {
            StringBuilder msg = new StringBuilder();
            msg.Append("IPve.Work");
            if (!_id.Empty)
            {
                msg.Append("[");
                msg.Append(_id);
                msg.Append("]");
            }
            msg.Append("(");
            msg.Append(point);
            msg.Append(", ");
            Output.AppendDateTime(msg, when);
            msg.Append(")");
            _feed.Add(msg.ToString());
        }

        /// <summary>
        /// Example: TakeQuest(5) with an Empty id adds IPve.TakeQuest(5).
        /// </summary>
        public void TakeQuest(int id)
        {
            StringBuilder msg = new StringBuilder();
            msg.Append("IPve.TakeQuest");
            if (!_id.Empty)
            {
                msg.Append("[");
                msg.Append(_id);
                msg.Append("]");
            }
            msg.Append("(");
            msg.Append(id);
            msg.Append(")");
            _feed.Add(msg.ToString());
        }

        /// <summary>
        /// Same shape as TakeQuest, only the name differs, e.g. IPve.CompleteQuest(5).
        /// </summary>
        public void CompleteQuest(int id)
        {
            StringBuilder msg = new StringBuilder();
            msg.Append("IPve.CompleteQuest");
            if (!_id.Empty)
            {
                msg.Append("[");
                msg.Append(_id);
                msg.Append("]");
            }
            msg.Append("(");
            msg.Append(id);
            msg.Append(")");
            _feed.Add(msg.ToString());
        }

        /// <summary>
        /// Only the time is printed.
        /// </summary>
        public void UnloadHold(DateTime when)
        {
            StringBuilder msg = new StringBuilder();
            msg.Append("IPve.UnloadHold");
            if (!_id.Empty)
            {
                msg.Append("[");
                msg.Append(_id);
                msg.Append("]");
            }
            msg.Append("(");
            Output.AppendDateTime(msg, when);
            msg.Append(")");
            _feed.Add(msg.ToString());
        }

        /// <summary>
        /// The flag is printed as True or False before the time.
        /// </summary>
        public void ImmediateSail(bool withExploring, DateTime when)
        {
            StringBuilder msg = new StringBuilder();
            msg.Append("IPve.ImmediateSail");
            if (!_id.Empty)
            {
                msg.Append("[");
                msg.Append(_id);
                msg.Append("]");
            }
            msg.Append("(");
            msg.Append(withExploring);
            msg.Append(", ");
            Output.AppendDateTime(msg, when);
            msg.Append(")");
            _feed.Add(msg.ToString());
        }

        /// <summary>
        /// Resource prints through its own ToString and count as a number, so the line ends with
        /// the resource text, a comma and the count.
        /// </summary>
        public void LoadHold(BelriNex.Model.Types.ResourceId resource, int count)
        {
            StringBuilder msg = new StringBuilder();
            msg.Append("IPve.LoadHold");
            if (!_id.Empty)
            {
                msg.Append("[");
                msg.Append(_id);
                msg.Append("]");
            }
            msg.Append("(");
            msg.Append(resource);
            msg.Append(", ");
            msg.Append(count);
            msg.Append(")");
            _feed.Add(msg.ToString());
        }

        /// <summary>
        /// No arguments, so the line is only the name, the optional id and ().
        /// </summary>
        public void ResetCampaigns()
        {
            StringBuilder msg = new StringBuilder();
            msg.Append("IPve.ResetCampaigns");
            if (!_id.Empty)
            {
                msg.Append("[");
                msg.Append(_id);
                msg.Append("]");
            }
            msg.Append("(");
            msg.Append(")");
            _feed.Add(msg.ToString());
        }

        /// <summary>
        /// The time comes first and the quest second here, the reverse of TapClose, because each
        /// follows its own parameter order.
        /// </summary>
        public void CollectReward(DateTime when, int quest)
        {
            StringBuilder msg = new StringBuilder();
            msg.Append("IPve.CollectReward");
            if (!_id.Empty)
            {
                msg.Append("[");
                msg.Append(_id);
                msg.Append("]");
            }
            msg.Append("(");
            Output.AppendDateTime(msg, when);
            msg.Append(", ");
            msg.Append(quest);
            msg.Append(")");
            _feed.Add(msg.ToString());
        }

        /// <summary>
        /// Logs a single quest id, e.g. IPve.ResetQuest(8); ResetQuests, by contrast, logs only the
        /// keepTutorial flag.
        /// </summary>
        public void ResetQuest(int id)
        {
            StringBuilder msg = new StringBuilder();
            msg.Append("IPve.ResetQuest");
            if (!_id.Empty)
            {
                msg.Append("[");
                msg.Append(_id);
                msg.Append("]");
            }
            msg.Append("(");
            msg.Append(id);
            msg.Append(")");
            _feed.Add(msg.ToString());
        }

    }
}
