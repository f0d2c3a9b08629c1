/*
 * Turns each IAuthenticationEvents call into one text line and adds it to a caller-supplied string
 * collection. Each line is the interface and method name, a bracketed object id when one is set,
 * and the arguments in parentheses. Byte arrays, lists and other sequences go through
 * Output.AppendEnumerable, and the DateTime goes through Output.AppendDateTime. Plain values, ids
 * and enums use StringBuilder.Append.
 */
using System.Collections.Generic;
using System.Text;

using Common.Nexus;

namespace Common.Net.RPC
{
    public sealed class AuthenticationEventsLogger: IAuthenticationEvents
    {
        private ICollection<string> _feed;
        /// <summary>
        /// Only the two-argument constructor sets this. Otherwise it keeps its default and the id
        /// is left out of every line.
        /// </summary>
        private ObjectId _id;

        public AuthenticationEventsLogger(ICollection<string> feed, ObjectId id)
        {
            _feed = feed;
            _id = id;
        }

        public AuthenticationEventsLogger(ICollection<string> feed)
        {
            _feed = feed;
        }

        public static AuthenticationEventsLogger Instantiate(
            ICollection<string> feed,
            ObjectId id)
        {
            return new AuthenticationEventsLogger(feed, id);
        }

        public static AuthenticationEventsLogger Instantiate(
            ICollection<string> feed)
        {
            return new AuthenticationEventsLogger(feed);
        }
        
        public void LinkCode(byte[] code, System.DateTime expires)
        {
            StringBuilder __temp__ = new StringBuilder();
            
            __temp__.Append("IAuthenticationEvents.LinkCode");
            // For example, with a set id the line starts "IAuthenticationEvents.LinkCode[id](",
            // and with an empty one it starts "IAuthenticationEvents.LinkCode(".
            if (!_id.Empty) { __temp__.Append("["); __temp__.Append(_id); __temp__.Append("]"); }
            __temp__.Append("(");
            // The code bytes are passed to Output.AppendEnumerable rather than appended as an
            // object, because an array's ToString gives only its type name.
            Output.AppendEnumerable(__temp__, code);
            __temp__.Append(", ");
            // The expiry time is formatted by Output.AppendDateTime rather than by the DateTime's
            // default ToString.
            Output.AppendDateTime(__temp__, expires);
            __temp__.Append(")");
            
            _feed.Add(__temp__.ToString());
        }

        public void OtherIds(IList<ObjectId> ids)
        {
            StringBuilder __temp__ = new StringBuilder();
            
            __temp__.Append("IAuthenticationEvents.OtherIds");
            if (!_id.Empty) { __temp__.Append("["); __temp__.Append(_id); __temp__.Append("]"); }
            __temp__.Append("(");
            // Whatever AppendEnumerable writes for the ids, including an empty list, the
            // surrounding parentheses are always added.
            Output.AppendEnumerable(__temp__, ids);
            __temp__.Append(")");
            
            _feed.Add(__temp__.ToString());
        }

        public void Switched(ObjectId id, byte[] token)
        {
            StringBuilder __temp__ = new StringBuilder();
            
            __temp__.Append("IAuthenticationEvents.Switched");
            if (!_id.Empty) { __temp__.Append("["); __temp__.Append(_id); __temp__.Append("]"); }
            __temp__.Append("(");
            __temp__.Append(id);
            __temp__.Append(", ");
            // The token is a byte array too, so it takes the same sequence helper after the plain
            // id.
            Output.AppendEnumerable(__temp__, token);
            __temp__.Append(")");
            
            _feed.Add(__temp__.ToString());
        }

        public void Friends(int command, IList<KeyValuePair<string, ObjectId>> friends)
        {
            StringBuilder __temp__ = new StringBuilder();
            
            __temp__.Append("IAuthenticationEvents.Friends");
            if (!_id.Empty) { __temp__.Append("["); __temp__.Append(_id); __temp__.Append("]"); }
            __temp__.Append("(");
            __temp__.Append(command);
            __temp__.Append(", ");
            // The friend pairs go through the sequence helper, after the command number appended
            // as a plain integer.
            Output.AppendEnumerable(__temp__, friends);
            __temp__.Append(")");
            
            _feed.Add(__temp__.ToString());
        }

        public void SwitchFailed(ObjectId id, SwitchResult reason)
        {
            StringBuilder __temp__ = new StringBuilder();
            
            __temp__.Append("IAuthenticationEvents.SwitchFailed");
            if (!_id.Empty) { __temp__.Append("["); __temp__.Append(_id); __temp__.Append("]"); }
            __temp__.Append("(");
            __temp__.Append(id);
            __temp__.Append(", ");
            // The enum is appended by its member name, or by its number when the value has no
            // named member.
            __temp__.Append(reason);
            __temp__.Append(")");
            
            _feed.Add(__temp__.ToString());
        }
        
    } // class AuthenticationEventsLogger

} // namespace Common.Net.RPC
