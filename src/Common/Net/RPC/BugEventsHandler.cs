/*
 * Receives IBugEvents calls as bytes, dispatches them to an IBugEvents implementation and replies
 * through the IReplyWaiter. ObjectCommand reads the operation index and selects a static decoder
 * from RoutingTable. The decoder checks the operation hash, reads the string arguments in the
 * order they were written and invokes the implementation. It then reports Processed, or Failed
 * with a result code when the hash mismatches or an exception is thrown.
 */
namespace Common.Net.RPC {
  using System;
  using global::Common.Nexus;
  using BelriNex;

  // Wrapper for IBugEvents handler
  /// <summary>
  /// BugEventsHandler handler(s) of IBugEvents interface.
  /// </summary>
  public sealed class BugEventsHandler : ICommandHandler {
    public delegate void RouterType(IBugEvents iface, ILogger log, IReplyWaiter waiter, ByteReader data);
    private IBugEvents _impl;
    private ILogger _log;

    public BugEventsHandler(IBugEvents impl, ILogger log) {
      _impl = impl;
      _log = log;
    }
    /// <summary>
    /// Built once for the type by CreateRouting and shared by all instances.
    /// </summary>
    private static RouterType[] RoutingTable = CreateRouting();
    public static BugEventsHandler Instantiate(IBugEvents impl, ILogger log) {
      return new BugEventsHandler(impl, log);
    }
    static void Report(IBugEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__) {
      try {
        var hash__ = data__.ReadUInt32();
        // A hash of 0 passes as well as the expected one; any other value fails with WrongHash
        // before arguments are read.
        if (hash__ != 2863515574 && hash__ != 0 /* unused */) {
          log__.Error("Report bad hash 2863515574 expected, but {0} received", hash__);
          waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
          return;
        }
        var message = data__.ReadString();
        impl__.Report(message);
        waiter__.Processed(null);
      } catch (InvokationException e__) {
        log__.Info("Report failed: {0}", e__);
        waiter__.Failed(e__.Result, e__.Message);
      } catch (Exception e__) {
        log__.Error(e__, "Report failure");
        waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
      }
    }
    static void BugReportEx(IBugEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__) {
      try {
        var hash__ = data__.ReadUInt32();
        if (hash__ != 329262106 && hash__ != 0 /* unused */) {
          log__.Error("BugReportEx bad hash 329262106 expected, but {0} received", hash__);
          waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
          return;
        }
        // message is read before extra, matching the order the sender must write them.
        var message = data__.ReadString();
        var extra = data__.ReadString();
        impl__.BugReportEx(message, extra);
        waiter__.Processed(null);
      } catch (InvokationException e__) {
        log__.Info("BugReportEx failed: {0}", e__);
        waiter__.Failed(e__.Result, e__.Message);
      } catch (Exception e__) {
        log__.Error(e__, "BugReportEx failure");
        waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
      }
    }
    /// <summary>
    /// Slot 0 is left null, so index 1 maps to Report and 2 to BugReportEx.
    /// </summary>
    static  RouterType[] CreateRouting() { // simple router
      return new RouterType[] {
        null,
        new RouterType(Report), 
        new RouterType(BugReportEx)
      };
    }
    public void ObjectCommand(IReplyWaiter waiter, ByteReader data) {
      var opIndex__ = data.Read7BitEncodedInt();
      // Negative, zero or too large indices, such as 3, fail with Unexpected instead of throwing
      // IndexOutOfRangeException.
      if (opIndex__ < 0 || opIndex__ >= RoutingTable.Length || RoutingTable[opIndex__] == null) {
        _log.Error("Unknown operation index {0}", opIndex__);
        waiter.Failed(InvokationResult.Unexpected, "Unknown operation");
        return;
      }
      RoutingTable[opIndex__](_impl, _log, waiter, data);
    }
  }
}
