/*
 * Records each IBattle call as one text line in a caller-supplied string collection. The form is
 * the method name, an optional bracketed id, then the arguments in parentheses. Start, Actions and
 * Finish each build their own line and add it to the feed, and nothing else is done with their
 * arguments.
 */
using System.Text;
using System.Collections.Generic;
using Common.Nexus;
using Common.Geometry;
using BelriNex.Model.Types;
using BelriNex.Model.Battle;

namespace BelriNex.Common.Net.RPC
{
    public sealed class BattleLogger: IBattle
    {
        private ICollection<string> _feed;
        /// <summary>
        /// Left at its default by the one-argument constructor. In that case the Empty check drops
        /// the bracketed id from every line.
        /// </summary>
        private ObjectId _id;

        public BattleLogger(ICollection<string> feed, ObjectId id)
        {
            _feed = feed;
            _id = id;
        }

        public BattleLogger(ICollection<string> feed)
        {
            _feed = feed;
        }

        public static BattleLogger Instantiate(
            ICollection<string> feed,
            ObjectId id)
        {
            return new BattleLogger(feed, id);
        }

        public static BattleLogger Instantiate(
            ICollection<string> feed)
        {
            return new BattleLogger(feed);
        }
        
        public void Start()
        {
            StringBuilder __temp__ = new StringBuilder();
            
            __temp__.Append("IBattle.Start");
            if (!_id.Empty) { __temp__.Append("["); __temp__.Append(_id); __temp__.Append("]"); }
            __temp__.Append("(");
            // Start has no arguments, so its line ends in "()". For example, it is
            // "IBattle.Start()" when no id is set.
            __temp__.Append(")");
            
            _feed.Add(__temp__.ToString());
        }

        public void Actions(ByteView data)
        {
            StringBuilder __temp__ = new StringBuilder();
            
            __temp__.Append("IBattle.Actions");
            if (!_id.Empty) { __temp__.Append("["); __temp__.Append(_id); __temp__.Append("]"); }
            __temp__.Append("(");
            // The ByteView is appended through its own ToString, so the line shows whatever text
            // that produces rather than decoded actions.
            __temp__.Append(data);
            __temp__.Append(")");
            
            _feed.Add(__temp__.ToString());
        }

        public void Finish(int requestId, BattleResult data)
        {
            StringBuilder __temp__ = new StringBuilder();
            
            __temp__.Append("IBattle.Finish");
            if (!_id.Empty) { __temp__.Append("["); __temp__.Append(_id); __temp__.Append("]"); }
            __temp__.Append("(");
            __temp__.Append(requestId);
            __temp__.Append(", ");
            // BattleResult is also appended through ToString, giving for example
            // "IBattle.Finish(12, ...)" for request 12.
            __temp__.Append(data);
            __temp__.Append(")");
            
            _feed.Add(__temp__.ToString());
        }
        
    } // class BattleLogger

} // namespace BelriNex.Common.Net.RPC
