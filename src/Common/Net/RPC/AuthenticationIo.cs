/*
 * Provides a string writer with the element-writer shape that AuthenticationProxy passes to
 * WriteEnumerable when it sends the FindFriends ids.
 */
using Common.Nexus;

namespace Common.Net.RPC
{
    public sealed class AuthenticationIo
    {
        public AuthenticationIo()
        {
        }
        
        public static void WriteString(ByteWriter data, string value)
        {
            data.WriteString(value);
        }

    } // class AuthenticationIo
    
} // namespace Common.Net.RPC
