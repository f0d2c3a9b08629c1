/*
 * Support code for the authentication event channel: static readers that decode its arguments from
 * a ByteReader, and a tee that passes each event to two receivers. Mediator builds the tee with a
 * logger first and the handler second, so each event is logged before it is handled.
 */
namespace Common.Net.RPC
{
    using System.Collections.Generic;
    using Nexus;

    public sealed class AuthenticationEventsIo
    {
        public static ObjectId ReadObjectId(ByteReader data) { return ObjectIdUtils.ReadObjectId(data); }
        public static string ReadString(ByteReader data) { return data.ReadString(); }

        /// <summary>
        /// Reads the string key first and then the ObjectId value.
        /// </summary>
        public static KeyValuePair<string, ObjectId> ReadKeyValuePairStringObjectId(ByteReader data)
        {
            return ByteReaderUtils.ReadKeyValuePair<string, ObjectId>(data, ReadString, ReadObjectId);
        }
    }

    public sealed class AuthenticationEventsTee : IAuthenticationEvents
    {
        private readonly IAuthenticationEvents _pipe1;
        private readonly IAuthenticationEvents _pipe2;

        public AuthenticationEventsTee(IAuthenticationEvents pipe1, IAuthenticationEvents pipe2)
        {
            _pipe1 = pipe1;
            _pipe2 = pipe2;
        }

        /// <summary>
        /// Static factory equivalent to the constructor.
        /// </summary>
        public static AuthenticationEventsTee Instantiate(IAuthenticationEvents pipe1, IAuthenticationEvents pipe2)
        {
            return new AuthenticationEventsTee(pipe1, pipe2);
        }

        public void LinkCode(byte[] code, System.DateTime expires)
        {
            // Calls go to pipe1 and then to pipe2; an exception in pipe1 keeps the event from
            // reaching pipe2.
            _pipe1.LinkCode(code, expires);
            _pipe2.LinkCode(code, expires);   
        }

        public void OtherIds(IList<ObjectId> ids)
        {
            _pipe1.OtherIds(ids);
            _pipe2.OtherIds(ids); 
        }

        public void Switched(ObjectId id, byte[] token)
        {
            _pipe1.Switched(id, token);
            _pipe2.Switched(id, token); 
        }

        public void Friends(int command, IList<KeyValuePair<string, ObjectId>> friends)
        {
            _pipe1.Friends(command, friends);
            _pipe2.Friends(command, friends); 
        }

        public void SwitchFailed(ObjectId id, SwitchResult reason)
        {
            _pipe1.SwitchFailed(id, reason);
            _pipe2.SwitchFailed(id, reason); 
        }
    }
}
