/*
 * Unpacks IChatEvents calls from a byte stream, forwards them to an IChatEvents implementation and
 * replies through the IReplyWaiter. ObjectCommand reads an operation index, finds the decoder in
 * the static RoutingTable and passes the remaining stream on. Each decoder verifies the operation
 * hash, reads its arguments in wire order, calls the implementation and signals Processed, or
 * Failed with a result code. The table and the decoders are static, so instances differ only in
 * the implementation and logger they pass in.
 */
namespace Common.Net.RPC {
  using System;
  using global::Common.Nexus;
  using BelriNex;

  // Wrapper for IChatEvents handler
  /// <summary>
  /// ChatEventsHandler handler(s) of IChatEvents interface.
  /// </summary>
  public sealed class ChatEventsHandler : ICommandHandler {
    public delegate void RouterType(IChatEvents iface, ILogger log, IReplyWaiter waiter, ByteReader data);
    private IChatEvents _impl;
    private ILogger _log;

    public ChatEventsHandler(IChatEvents impl, ILogger log) {
      _impl = impl;
      _log = log;
    }
    /// <summary>
    /// Shared by every instance and not changed anywhere in this class after CreateRouting fills
    /// it.
    /// </summary>
    private static RouterType[] RoutingTable = CreateRouting();
    public static ChatEventsHandler Instantiate(IChatEvents impl, ILogger log) {
      return new ChatEventsHandler(impl, log);
    }
    static void Options(IChatEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__) {
      try {
        var hash__ = data__.ReadUInt32();
        // Zero is accepted in place of the expected hash; any other mismatch fails with WrongHash
        // and no arguments are read.
        if (hash__ != 4127362812 && hash__ != 0 /* unused */) {
          log__.Error("Options bad hash 4127362812 expected, but {0} received", hash__);
          waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
          return;
        }
        // The limit arrives as a 7-bit encoded int and is forwarded without range checks.
        var maxMessageLen = data__.Read7BitEncodedInt();
        impl__.Options(maxMessageLen);
        waiter__.Processed(null);
      } catch (InvokationException e__) {
        log__.Info("Options failed: {0}", e__);
        waiter__.Failed(e__.Result, e__.Message);
      } catch (Exception e__) {
        log__.Error(e__, "Options failure");
        waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
      }
    }
    static void Message(IChatEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__) {
      try {
        var hash__ = data__.ReadUInt32();
        if (hash__ != 3385879776 && hash__ != 0 /* unused */) {
          log__.Error("Message bad hash 3385879776 expected, but {0} received", hash__);
          waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
          return;
        }
        // The message body is decoded by StoredMessageIo, so the wire layout of StoredMessage
        // follows that reader.
        var message = Model.Messages.StoredMessageIo.ReadStoredMessage(data__);
        impl__.Message(message);
        waiter__.Processed(null);
      } catch (InvokationException e__) {
        // InvokationException supplies the result code returned to the caller and is logged at
        // Info level; other exceptions are logged as errors and reported as Unexpected.
        log__.Info("Message failed: {0}", e__);
        waiter__.Failed(e__.Result, e__.Message);
      } catch (Exception e__) {
        log__.Error(e__, "Message failure");
        waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
      }
    }
    static void Muted(IChatEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__) {
      try {
        var hash__ = data__.ReadUInt32();
        if (hash__ != 2576312012 && hash__ != 0 /* unused */) {
          log__.Error("Muted bad hash 2576312012 expected, but {0} received", hash__);
          waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
          return;
        }
        // Arguments are read in the fixed order who, mute end, actor, and the sender must write
        // them in that order.
        var who = ObjectIdUtils.ReadObjectId(data__);
        var muteEnd = ByteReaderUtils.ReadDateTime(data__);
        var actor = ObjectIdUtils.ReadObjectId(data__);
        impl__.Muted(who, muteEnd, actor);
        waiter__.Processed(null);
      } catch (InvokationException e__) {
        log__.Info("Muted failed: {0}", e__);
        waiter__.Failed(e__.Result, e__.Message);
      } catch (Exception e__) {
        log__.Error(e__, "Muted failure");
        waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
      }
    }
    static void ComplaintReply(IChatEvents impl__, ILogger log__, IReplyWaiter waiter__, ByteReader data__) {
      try {
        var hash__ = data__.ReadUInt32();
        if (hash__ != 183663715 && hash__ != 0 /* unused */) {
          log__.Error("ComplaintReply bad hash 183663715 expected, but {0} received", hash__);
          waiter__.Failed(InvokationResult.WrongHash, "Wrong hash");
          return;
        }
        var command = data__.Read7BitEncodedInt();
        // The cast accepts any int, so a value outside the enum's named members reaches the
        // implementation unchanged.
        var reply = (ComplaintReply)data__.Read7BitEncodedInt();
        impl__.ComplaintReply(command, reply);
        waiter__.Processed(null);
      } catch (InvokationException e__) {
        log__.Info("ComplaintReply failed: {0}", e__);
        waiter__.Failed(e__.Result, e__.Message);
      } catch (Exception e__) {
        log__.Error(e__, "ComplaintReply failure");
        waiter__.Failed(InvokationResult.Unexpected, "Unexpected exception");
      }
    }
    /// <summary>
    /// Array position equals operation index: 1 is Options, 2 is Message, 3 is Muted and 4 is
    /// ComplaintReply; slot 0 stays null.
    /// </summary>
    static  RouterType[] CreateRouting() { // simple router
      return new RouterType[] {
        null,
        new RouterType(Options), 
        new RouterType(Message), 
        new RouterType(Muted), 
        new RouterType(ComplaintReply)
      };
    }
    public void ObjectCommand(IReplyWaiter waiter, ByteReader data) {
      var opIndex__ = data.Read7BitEncodedInt();
      // With a table of length 5, only indices 1 to 4 pass; 0, 5 or a negative value fail with
      // Unexpected.
      if (opIndex__ < 0 || opIndex__ >= RoutingTable.Length || RoutingTable[opIndex__] == null) {
        _log.Error("Unknown operation index {0}", opIndex__);
        waiter.Failed(InvokationResult.Unexpected, "Unknown operation");
        return;
      }
      RoutingTable[opIndex__](_impl, _log, waiter, data);
    }
  }
}
