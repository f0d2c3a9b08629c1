/*
 * Records each IAuthentication request as one text line added to a caller-supplied string
 * collection. The line has the same form as the other loggers: name, optional bracketed id, then
 * the arguments in parentheses. RequestLink, ExtraCredentials, Switch and FindFriends each build
 * and add their own line and do nothing else.
 */
using System.Collections.Generic;
using System.Text;

using Common.Nexus;

namespace Common.Net.RPC
{
    public sealed class AuthenticationLogger: IAuthentication
    {
        private ICollection<string> _feed;
        /// <summary>
        /// Keeps its default when the one-argument constructor is used. The Empty check then skips
        /// the bracket part on every call.
        /// </summary>
        private ObjectId _id;

        public AuthenticationLogger(ICollection<string> feed, ObjectId id)
        {
            _feed = feed;
            _id = id;
        }

        public AuthenticationLogger(ICollection<string> feed)
        {
            _feed = feed;
        }

        public static AuthenticationLogger Instantiate(
            ICollection<string> feed,
            ObjectId id)
        {
            return new AuthenticationLogger(feed, id);
        }

        public static AuthenticationLogger Instantiate(
            ICollection<string> feed)
        {
            return new AuthenticationLogger(feed);
        }
        
        public void RequestLink()
        {
            StringBuilder __temp__ = new StringBuilder();
            
            __temp__.Append("IAuthentication.RequestLink");
            if (!_id.Empty) { __temp__.Append("["); __temp__.Append(_id); __temp__.Append("]"); }
            __temp__.Append("(");
            // There are no arguments, so the line is for example "IAuthentication.RequestLink()".
            __temp__.Append(")");
            
            _feed.Add(__temp__.ToString());
        }

        public void ExtraCredentials(AuthData data)
        {
            StringBuilder __temp__ = new StringBuilder();
            
            __temp__.Append("IAuthentication.ExtraCredentials");
            if (!_id.Empty) { __temp__.Append("["); __temp__.Append(_id); __temp__.Append("]"); }
            __temp__.Append("(");
            // AuthData is appended through its ToString, so what this line shows depends on that
            // type.
            __temp__.Append(data);
            __temp__.Append(")");
            
            _feed.Add(__temp__.ToString());
        }

        public void Switch(ObjectId id, AuthData data, byte[] link)
        {
            StringBuilder __temp__ = new StringBuilder();
            
            __temp__.Append("IAuthentication.Switch");
            if (!_id.Empty) { __temp__.Append("["); __temp__.Append(_id); __temp__.Append("]"); }
            __temp__.Append("(");
            __temp__.Append(id);
            __temp__.Append(", ");
            __temp__.Append(data);
            __temp__.Append(", ");
            // The link bytes go through Output.AppendEnumerable, because appending the array as an
            // object would give only its type name.
            Output.AppendEnumerable(__temp__, link);
            __temp__.Append(")");
            
            _feed.Add(__temp__.ToString());
        }

        public void FindFriends(int command, UserCredentialsType type, IEnumerable<string> ids)
        {
            StringBuilder __temp__ = new StringBuilder();
            
            __temp__.Append("IAuthentication.FindFriends");
            if (!_id.Empty) { __temp__.Append("["); __temp__.Append(_id); __temp__.Append("]"); }
            __temp__.Append("(");
            __temp__.Append(command);
            __temp__.Append(", ");
            __temp__.Append(type);
            __temp__.Append(", ");
            // The ids sequence is passed to the helper after command, written as a number, and
            // type, written as an enum name.
            Output.AppendEnumerable(__temp__, ids);
            __temp__.Append(")");
            
            _feed.Add(__temp__.ToString());
        }
        
    } // class AuthenticationLogger

} // namespace Common.Net.RPC
