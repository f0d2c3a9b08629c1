/*
 * Records each IBattleEvents call as a text line added to a caller-supplied string collection, and
 * does nothing else with the call. Each method builds the line from the interface and method name,
 * an optional bracketed object id, and the arguments in parentheses separated by commas. It then
 * adds the line to the feed. Because the class implements IBattleEvents, it can be placed in a
 * BattleEventsTee next to another implementation.
 */
using System.Text;
using System.Collections.Generic;
using Common.Nexus;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Model.Clan;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;

namespace BelriNex.Common.Net.RPC
{
    public sealed class BattleEventsLogger: IBattleEvents
    {
        /// <summary>
        /// Receives one finished line per call. The logger only adds to it and never reads or
        /// clears it.
        /// </summary>
        private ICollection<string> _feed;
        /// <summary>
        /// Stays at its default when the one-argument constructor is used. The Empty check then
        /// leaves the id out of every line.
        /// </summary>
        private ObjectId _id;

        public BattleEventsLogger(ICollection<string> feed, ObjectId id)
        {
            _feed = feed;
            _id = id;
        }

        public BattleEventsLogger(ICollection<string> feed)
        {
            _feed = feed;
        }

        public static BattleEventsLogger Instantiate(
            ICollection<string> feed,
            ObjectId id)
        {
            return new BattleEventsLogger(feed, id);
        }

        public static BattleEventsLogger Instantiate(
            ICollection<string> feed)
        {
            return new BattleEventsLogger(feed);
        }
        
        public void Victim(int requestId, ObjectId id, uint hash, Attacker attacker, Defender defender, UserInfo defenderInfo, ClanInfo defenderClan, bool pve)
        {
            StringBuilder __temp__ = new StringBuilder();
            
            __temp__.Append("IBattleEvents.Victim");
            // For example, an empty id gives "IBattleEvents.Victim(5, ...)", and a set id gives
            // "IBattleEvents.Victim[id](5, ...)", using the id's string form.
            if (!_id.Empty) { __temp__.Append("["); __temp__.Append(_id); __temp__.Append("]"); }
            __temp__.Append("(");
            __temp__.Append(requestId);
            __temp__.Append(", ");
            __temp__.Append(id);
            __temp__.Append(", ");
            __temp__.Append(hash);
            __temp__.Append(", ");
            // Complex arguments go through StringBuilder.Append(object), so their text comes from
            // each type's own ToString.
            __temp__.Append(attacker);
            __temp__.Append(", ");
            __temp__.Append(defender);
            __temp__.Append(", ");
            __temp__.Append(defenderInfo);
            __temp__.Append(", ");
            __temp__.Append(defenderClan);
            __temp__.Append(", ");
            __temp__.Append(pve);
            __temp__.Append(")");
            
            _feed.Add(__temp__.ToString());
        }

        public void AttackFailed(int requestId, AttackResult result)
        {
            StringBuilder __temp__ = new StringBuilder();
            
            __temp__.Append("IBattleEvents.AttackFailed");
            if (!_id.Empty) { __temp__.Append("["); __temp__.Append(_id); __temp__.Append("]"); }
            __temp__.Append("(");
            __temp__.Append(requestId);
            __temp__.Append(", ");
            // For request 7 the line reads "IBattleEvents.AttackFailed(7, X)", where X is the enum
            // member's name, or its number if the value has no named member.
            __temp__.Append(result);
            __temp__.Append(")");
            
            _feed.Add(__temp__.ToString());
        }
        
    } // class BattleEventsLogger

} // namespace BelriNex.Common.Net.RPC
