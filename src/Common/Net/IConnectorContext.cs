/*
 * Callbacks a connector needs: scheduling delayed actions, wrapping a socket as a connection, and
 * reading handshake bytes.
 */
using System;
using System.Net.Sockets;
using Common.Nexus;

namespace Common.Net {
    public interface IConnectorContext {
        void Enqueue(Action action, TimeSpan delay);
        IConnection CreateConnection(Uri uri, Socket socket);
        byte[] ParseHandshake(ByteReader reader);
    }
}
