/*
 * Sends ILeague.Get as a request to the IVoidInvoker with target 22 and this proxy's ObjectId. The
 * request holds method number 1, a fixed 32-bit value and the serial.
 */
using Common.Nexus;
using Common.Net;

namespace BelriNex.Common.Net.RPC
{
    public sealed class LeagueProxy: ILeague
    {
        private IVoidInvoker _invoker;
        private ObjectId _id;

        public LeagueProxy(IVoidInvoker invoker, ObjectId id)
        {
            _invoker = invoker;
            _id = id;
        }

        public static LeagueProxy Instantiate(IVoidInvoker invoker, ObjectId id)
        {
            return new LeagueProxy(invoker, id);
        }

        public void Get(int serial)
        {
            ByteWriter data__ = ThisThread.Writer();
            data__.Write7BitEncodedInt(1);
            data__.WriteUInt32(2074136639U);
            // Serial is the only argument, so nothing follows it in the buffer.
            data__.Write7BitEncodedInt(serial);
            _invoker.Invoke(22, _id, data__);
        }

    }
}
