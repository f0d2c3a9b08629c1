/*
 * Records each ILeague call as one text entry in a caller-supplied collection. The entry has the
 * shape ILeague.Get[id](serial), and the bracketed id appears only when _id is not Empty. Each
 * call adds exactly one entry and nothing is ever read back.
 */
using System.Text;
using System.Collections.Generic;
using Common.Geometry;
using Common.Nexus;
using Common.Net;

namespace BelriNex.Common.Net.RPC
{
    public sealed class LeagueLogger: ILeague
    {
        private ICollection<string> _feed;

        private ObjectId _id;

        public LeagueLogger(ICollection<string> feed, ObjectId id)
        {
            _feed = feed;
            _id = id;
        }

        /// <summary>
        /// Leaves _id at the ObjectId default; Get checks it with Empty before printing.
        /// </summary>
        public LeagueLogger(ICollection<string> feed)
        {
            _feed = feed;
        }

        public static LeagueLogger Instantiate(ICollection<string> feed, ObjectId id)
        {
            return new LeagueLogger(feed, id);
        }

        public static LeagueLogger Instantiate(ICollection<string> feed)
        {
            return new LeagueLogger(feed);
        }

        public void Get(int serial)
        {
            StringBuilder msg = new StringBuilder();
            msg.Append("ILeague.Get");
            if (!_id.Empty)
            {
                msg.Append("[");
                msg.Append(_id);
                msg.Append("]");
            }
            msg.Append("(");
            msg.Append(serial);
            msg.Append(")");
            // Example: Get(12) with an Empty id adds the string ILeague.Get(12).
            _feed.Add(msg.ToString());
        }

    }
}
