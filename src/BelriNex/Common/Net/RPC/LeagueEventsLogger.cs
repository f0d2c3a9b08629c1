/*
 * Records each ILeagueEvents call as one text entry in a caller-supplied string collection. The
 * entry has the shape ILeagueEvents.League[id](serial, data), with the bracketed id only when _id
 * is not Empty. Arguments go through StringBuilder.Append, so serial prints as a number and data
 * through its ToString.
 */
using System.Text;
using System.Collections.Generic;
using Common.Geometry;
using Common.Nexus;
using Common.Net;

namespace BelriNex.Common.Net.RPC
{
    public sealed class LeagueEventsLogger: ILeagueEvents
    {
        private ICollection<string> _feed;

        private ObjectId _id;

        public LeagueEventsLogger(ICollection<string> feed, ObjectId id)
        {
            _feed = feed;
            _id = id;
        }

        /// <summary>
        /// Leaves _id at the ObjectId default, which League tests with Empty before printing it.
        /// </summary>
        public LeagueEventsLogger(ICollection<string> feed)
        {
            _feed = feed;
        }

        public static LeagueEventsLogger Instantiate(ICollection<string> feed, ObjectId id)
        {
            return new LeagueEventsLogger(feed, id);
        }

        public static LeagueEventsLogger Instantiate(ICollection<string> feed)
        {
            return new LeagueEventsLogger(feed);
        }

        public void League(int serial, ByteView data)
        {
            StringBuilder msg = new StringBuilder();
            msg.Append("ILeagueEvents.League");
            if (!_id.Empty)
            {
                msg.Append("[");
                msg.Append(_id);
                msg.Append("]");
            }
            msg.Append("(");
            msg.Append(serial);
            msg.Append(", ");
            msg.Append(data);
            msg.Append(")");
            // Example: League(7, d) with an Empty id adds ILeagueEvents.League(7, followed by d's
            // text and a closing parenthesis.
            _feed.Add(msg.ToString());
        }

    }
}
