/*
 * Encodes each IAuthentication call into a ByteWriter and hands it to an IVoidInvoker together
 * with the target object id. Every payload starts with a 7-bit command number and a 32-bit hash,
 * followed by the arguments. This is the same layout the handlers in this document read back. All
 * four methods return void and read nothing back from the invoker.
 */
using System.Collections.Generic;

using Common.Nexus;

namespace Common.Net.RPC
{
    public sealed class AuthenticationProxy: IAuthentication
    {
        /// <summary>
        /// Performs the actual invoke for every method of this proxy.
        /// </summary>
        private IVoidInvoker _invoker;
        /// <summary>
        /// Sent with every call from this proxy, so one proxy instance always addresses the same
        /// object.
        /// </summary>
        private ObjectId _id;
        
        public AuthenticationProxy(IVoidInvoker invoker, ObjectId id)
        {
            _invoker = invoker;
            _id = id;
        }
        
        public static AuthenticationProxy Instantiate(IVoidInvoker invoker, ObjectId id)
        {
            return new AuthenticationProxy(invoker, id);
        }

        public void RequestLink()
        {
            ByteWriter data__ = ThisThread.Writer();
            // Command numbers 1 to 4 follow the method order here. A receiver routes on this
            // number before it checks the hash that follows.
            data__.Write7BitEncodedInt(1);
            data__.WriteUInt32(0xB944FAD6);
            // All four methods pass 3 as the first argument, and only the payload differs between
            // them.
            _invoker.Invoke(0x00000003, _id, data__);
        }
        
        public void ExtraCredentials(AuthData data)
        {
            ByteWriter data__ = ThisThread.Writer();
            data__.Write7BitEncodedInt(2);
            data__.WriteUInt32(0x2C99495D);
            // AuthData is serialised by AuthDataIo after the command number and hash.
            AuthDataIo.WriteAuthData(data__, data);
            _invoker.Invoke(0x00000003, _id, data__);
        }
        
        public void Switch(ObjectId id, AuthData data, byte[] link)
        {
            ByteWriter data__ = ThisThread.Writer();
            data__.Write7BitEncodedInt(3);
            data__.WriteUInt32(0x984A75F1);
            ObjectIdUtils.WriteObjectId(data__, id);
            AuthDataIo.WriteAuthData(data__, data);
            // The link is written with a length prefix so the reader can tell where it ends.
            data__.WriteBytesWithLen(link);
            _invoker.Invoke(0x00000003, _id, data__);
        }
        
        public void FindFriends(int command, UserCredentialsType type, IEnumerable<string> ids)
        {
            ByteWriter data__ = ThisThread.Writer();
            data__.Write7BitEncodedInt(4);
            data__.WriteUInt32(0x9979F8B0);
            data__.Write7BitEncodedInt(command);
            data__.Write7BitEncodedInt((int)type);
            // Each id is written with AuthenticationIo.WriteString, after command and the type's
            // integer value.
            data__.WriteEnumerable<string>(ids, AuthenticationIo.WriteString);
            _invoker.Invoke(0x00000003, _id, data__);
        }
        
    } // class AuthenticationProxy

} // namespace Common.Net.RPC
