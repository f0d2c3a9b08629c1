// The stand-in game server: one client connection and the frames it sends back to that client.
using System;
using Client.Net;
using Common.Net;
using Common.Nexus;
using BelriNex.Common.Net;

namespace BelriNex.GameServer
{
    /// <summary>
    /// Writes frames in the layout of Client.Net.Session. Events are calls with serial 0, so the
    /// client sends no reply to them; their payload mirrors the client's *EventsHandler: the method
    /// index, a hash of 0 (which every handler accepts) and the arguments.
    /// </summary>
    internal sealed class Peer
    {
        private readonly TcpConnection _connection;

        public Peer(TcpConnection connection)
        {
            _connection = connection;
            Room = -1;
        }

        /// <summary>
        /// Set by a successful login.
        /// </summary>
        public Account Account;

        /// <summary>
        /// The chat room from IUser.EnterChat; -1 before that.
        /// </summary>
        public int Room;

        public void Close()
        {
            _connection.StopReceiving();
        }

        /// <summary>
        /// One event: the method's index in the client's handler, then its arguments.
        /// </summary>
        public void Event(S2CCode code, int method, Action<ByteWriter> args = null)
        {
            Send((int)code, w =>
            {
                w.Write7BitEncodedInt(method);
                w.WriteUInt32(0u);
                if (args != null)
                    args(w);
            });
        }

        /// <summary>
        /// A bare packet, for channels the client gives to Session.ListenPacket.
        /// </summary>
        public void Packet(S2CCode code, Action<ByteWriter> payload)
        {
            Send((int)code, payload);
        }

        public void Reply(int serial, InvokationResult result, byte[] data, string message)
        {
            var w = NewWriter();
            w.Write7BitEncodedInt(0);
            w.Write7BitEncodedInt(serial);
            w.Write7BitEncodedInt((int)result);
            w.WriteBool(data != null);
            if (data != null)
                w.WriteBytesWithLen(data);
            w.WriteString(message);
            _connection.SendData(w.Data, 0, w.Position);
        }

        public override string ToString()
        {
            return _connection.RemoteEndPoint + (Account != null ? " user " + Account.Id : "");
        }

        private void Send(int code, Action<ByteWriter> payload)
        {
            var w = NewWriter();
            w.Write7BitEncodedInt(code);
            w.WriteObjectId(ObjectId.None);
            w.Write7BitEncodedInt(0);
            payload(w);
            _connection.SendData(w.Data, 0, w.Position);
        }

        private static ByteWriter NewWriter()
        {
            return new ByteWriter(256, int.MaxValue);
        }
    }
}
