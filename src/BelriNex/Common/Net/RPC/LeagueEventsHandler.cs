/*
 * Receiving side of ILeagueEvents. ObjectCommand reads a method number from an incoming request
 * and uses it to pick a static decoder from RoutingTable. The decoder checks a 32-bit value, reads
 * the arguments in the order the proxies write them, and calls the ILeagueEvents implementation.
 * It reports success or failure to the IReplyWaiter.
 */
using System;
using Common.Geometry;
using Common.Nexus;
using Common.Net;

namespace BelriNex.Common.Net.RPC
{
    public sealed class LeagueEventsHandler: ICommandHandler
    {
        private ILeagueEvents _impl;

        private ILogger _log;

        public LeagueEventsHandler(ILeagueEvents impl, ILogger log)
        {
            _impl = impl;
            _log = log;
        }

        /// <summary>
        /// Built once when the type initializes. The index is the method number, so slot 0 stays
        /// null and League sits at 1.
        /// </summary>
        private static RouterType[] RoutingTable = CreateRouting();

        public static LeagueEventsHandler Instantiate(ILeagueEvents impl, ILogger log)
        {
            return new LeagueEventsHandler(impl, log);
        }

        private static void League(ILeagueEvents impl__, ILogger log__, IReplyWaiter waiter__, 
            ByteReader data__)
        {
            try
            {
                uint hash__ = data__.ReadUInt32();
                // Zero is accepted as well as the constant, so a sender writing 0 skips the check.
                // Any other value replies WrongHash and stops before reading arguments.
                if (hash__ != 937806655U &&  hash__ != 0U)
                {
                    log__.Error("League bad hash 937806655 expected, but {0} received", hash__);
                    waiter__.Failed(InvokationResult.WrongHash, "Wrong hash"); 
                    return;
                }
                int serial = data__.Read7BitEncodedInt();
                // Serial is read before the byte view, so a sender must write them in that order.
                var data = ByteViewUtils.ReadByteView(data__);
                impl__.League(serial, data);
                waiter__.Processed(null);
            }
            catch (InvokationException e__)
            {
                // InvokationException brings its own result code and message, which are passed
                // through to the waiter. It is logged at Info, not Error.
                log__.Info("League failed: {0}", e__);
                waiter__.Failed(e__.Result, e__.Message);
            }
            catch (Exception e__)
            {
                // Any other exception is reported as Unexpected with a generic message, so its
                // details appear only in the log.
                log__.Error(e__, "League failure");
                waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
            }
        }

        public delegate void RouterType(ILeagueEvents iface, ILogger log, 
            IReplyWaiter waiter, ByteReader data);

        private static RouterType[] CreateRouting()
        {
            return new RouterType[] { null,
                League };
        }

        public void ObjectCommand(IReplyWaiter waiter, ByteReader data)
        {
            // The index is not range-checked. Method 0 hits the null slot and a number past the
            // table's end throws. Either exception arises outside the routed method's try/catch,
            // so it reaches this method's caller, not the waiter.
            int method = data.Read7BitEncodedInt();
            RoutingTable[method](_impl, _log, waiter, data);
        }

    }
}
