/*
 * Turns IInformer calls into outgoing requests. Each method takes a ByteWriter from ThisThread and
 * writes its method number, then a fixed 32-bit value, then its arguments in parameter order. It
 * then hands the buffer to the IVoidInvoker with target 20 and the ObjectId given at construction.
 * Nothing is read back. The layout is the one LeagueEventsHandler reads for its own interface:
 * method number, the checked 32-bit value, then arguments.
 */
using Common.Nexus;
using Common.Net;

namespace BelriNex.Common.Net.RPC
{
    public sealed class InformerProxy: IInformerBase, IInformer
    {
        private IVoidInvoker _invoker;
        /// <summary>
        /// Sent with every request to name the remote object; it is only assigned in the
        /// constructor.
        /// </summary>
        private ObjectId _id;

        public InformerProxy(IVoidInvoker invoker, ObjectId id)
        {
            _invoker = invoker;
            _id = id;
        }

        public static InformerProxy Instantiate(IVoidInvoker invoker, ObjectId id)
        {
            return new InformerProxy(invoker, id);
        }

        public void GetInfo(int kind, ObjectId id)
        {
            ByteWriter data__ = ThisThread.Writer();
            // Method numbers run from 1 (GetInfo) to 4 (FindClans) in declaration order.
            // LeagueEventsHandler uses the same kind of number as an index into its routing table.
            data__.Write7BitEncodedInt(1);
            data__.WriteUInt32(2563640589U);
            data__.Write7BitEncodedInt(kind);
            ObjectIdUtils.WriteObjectId(data__, id);
            _invoker.Invoke(20, _id, data__);
        }

        public void Profile(int kind, ObjectId id)
        {
            ByteWriter data__ = ThisThread.Writer();
            data__.Write7BitEncodedInt(2);
            data__.WriteUInt32(209780248U);
            data__.Write7BitEncodedInt(kind);
            ObjectIdUtils.WriteObjectId(data__, id);
            _invoker.Invoke(20, _id, data__);
        }

        public void RecommendedClans(int serial, int country, int rating)
        {
            ByteWriter data__ = ThisThread.Writer();
            data__.Write7BitEncodedInt(3);
            data__.WriteUInt32(1842296822U);
            data__.Write7BitEncodedInt(serial);
            data__.Write7BitEncodedInt(country);
            data__.Write7BitEncodedInt(rating);
            _invoker.Invoke(20, _id, data__);
        }

        public void FindClans(int serial, System.Collections.Generic.IEnumerable<string> tokens)
        {
            ByteWriter data__ = ThisThread.Writer();
            data__.Write7BitEncodedInt(4);
            data__.WriteUInt32(2298346618U);
            data__.Write7BitEncodedInt(serial);
            // Each token goes through InformerIo.WriteString, so the receiver must read the
            // sequence back in that same form.
            data__.WriteEnumerable<string>(tokens, InformerIo.WriteString);
            _invoker.Invoke(20, _id, data__);
        }

    }
}
