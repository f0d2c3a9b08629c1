/*
 * Decodes incoming ICityEvents calls from a byte stream, forwards them to an ICityEvents
 * implementation and reports the outcome through the IReplyWaiter. ObjectCommand reads the
 * operation index, looks it up in the static RoutingTable and passes the rest of the stream to the
 * matching static decoder. That decoder checks the operation hash, reads the arguments in wire
 * order, calls the implementation and then signals Processed or Failed. Instances differ only in
 * the implementation and logger they hold, since the table is built once for the type.
 */
namespace BelriNex.Common.Net.RPC {
  using global::Common.Nexus;
  using global::Common.Net;
  using System;

  // Wrapper for ICityEvents handler
  /// <summary>
  /// CityEventsHandler handler(s) of ICityEvents interface.
  /// </summary>
  public sealed class CityEventsHandler : ICommandHandler {
    /// <summary>
    /// Signature of every table entry; the decoders are static, so one table serves every handler
    /// instance.
    /// </summary>
    public delegate void RouterType(ICityEvents iface, ILogger log, IReplyWaiter waiter, ByteReader data);
    private ICityEvents _impl;
    private ILogger _log;

    public CityEventsHandler(ICityEvents impl, ILogger log) {
      _impl = impl;
      _log = log;
    }
    private static RouterType[] RoutingTable = CreateRouting();
    public static CityEventsHandler Instantiate(ICityEvents impl, ILogger log) {
      return new CityEventsHandler(impl, log);
    }
    static void Processed(ICityEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__) {
      try {
        var hash__ = data__.ReadUInt32();
        // Hash 0 is accepted alongside the expected value, so a sender that writes zero skips the
        // check.
        if (hash__ != 3255964743 && hash__ != 0 /* unused */) {
          log__.Error("Processed bad hash 3255964743 expected, but {0} received", hash__);
          waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
          return;
        }
        var command = data__.Read7BitEncodedInt();
        impl__.Processed(command);
        waiter__.Processed(null);
      } catch (InvokationException e__) {
        log__.Info("Processed failed: {0}", e__);
        waiter__.Failed(e__.Result, e__.Message);
      } catch (Exception e__) {
        log__.Error(e__, "Processed failure");
        waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
      }
    }
    static void ServerCity(ICityEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__) {
      try {
        var hash__ = data__.ReadUInt32();
        if (hash__ != 760134078 && hash__ != 0 /* unused */) {
          log__.Error("ServerCity bad hash 760134078 expected, but {0} received", hash__);
          waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
          return;
        }
        var result = data__.ReadString();
        impl__.ServerCity(result);
        waiter__.Processed(null);
      } catch (InvokationException e__) {
        log__.Info("ServerCity failed: {0}", e__);
        waiter__.Failed(e__.Result, e__.Message);
      } catch (Exception e__) {
        log__.Error(e__, "ServerCity failure");
        waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
      }
    }
    /// <summary>
    /// Array position is the operation index, so slot 0 is null and unused: index 1 decodes
    /// Processed and 2 decodes ServerCity.
    /// </summary>
    static  RouterType[] CreateRouting() { // simple router
      return new RouterType[] {
        null,
        new RouterType(Processed), 
        new RouterType(ServerCity)
      };
    }
    public void ObjectCommand(IReplyWaiter waiter, ByteReader data) {
      var opIndex__ = data.Read7BitEncodedInt();
      // Only indices 1 and 2 pass: 3 is not below the table length of 3, and 0 hits the null slot.
      if (opIndex__ < 0 || opIndex__ >= RoutingTable.Length || RoutingTable[opIndex__] == null) {
        _log.Error("Unknown operation index {0}", opIndex__);
        waiter.Failed(InvokationResult.Unexpected, "Unknown operation");
        return;
      }
      RoutingTable[opIndex__](_impl, _log, waiter, data);
    }
  }
}
