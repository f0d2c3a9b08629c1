/*
 * Forwards each IAuthentication call to two implementations, first to the first pipe and then to
 * the second, with identical arguments.
 */
using System.Collections.Generic;

using Common.Nexus;

namespace Common.Net.RPC
{
    public sealed class AuthenticationTee: IAuthentication
    {
        private IAuthentication _pipe1;
        private IAuthentication _pipe2;

        public AuthenticationTee(IAuthentication pipe1, IAuthentication pipe2)
        {
            _pipe1 = pipe1;
            _pipe2 = pipe2;
        }

        public static AuthenticationTee Instantiate(IAuthentication pipe1, IAuthentication pipe2)
        {
            return new AuthenticationTee(pipe1, pipe2);
        }
        
        public void RequestLink()
        {
            // If the first pipe throws, the exception propagates and the second pipe is not
            // called.
            _pipe1.RequestLink();
            _pipe2.RequestLink();
        }
        
        public void ExtraCredentials(AuthData data)
        {
            _pipe1.ExtraCredentials(data);
            _pipe2.ExtraCredentials(data);
        }
        
        public void Switch(ObjectId id, AuthData data, byte[] link)
        {
            _pipe1.Switch(id, data, link);
            // Both pipes receive the same AuthData and link array references, so changes made by
            // the first pipe are visible to the second.
            _pipe2.Switch(id, data, link);
        }
        
        public void FindFriends(int command, UserCredentialsType type, IEnumerable<string> ids)
        {
            _pipe1.FindFriends(command, type, ids);
            // Both pipes receive the same ids sequence object, not a copy of it.
            _pipe2.FindFriends(command, type, ids);
        }
        
    } // class AuthenticationTee
    
} // namespace Common.Net.RPC
