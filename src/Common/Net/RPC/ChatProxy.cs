namespace Common.Net.RPC {
  using global::Common.Nexus;
  using global::Common.Net;
  using BelriNex;

  // Wrapper for Proxy interface
  /// <summary>
  /// ChatProxy provides client part of IChat interface.
  /// </summary>
  public sealed class ChatProxy : IChat {
    private IVoidInvoker _invoker;
    private ObjectId _id;

    public ChatProxy(IVoidInvoker invoker, ObjectId id) {
      _invoker = invoker;
      _id = id;
    }
    public static ChatProxy Instantiate(IVoidInvoker invoker, ObjectId id) {
      return new ChatProxy(invoker, id);
    }
    /// <summary>
    /// Same layout the handlers read: index 1, then the UInt32 hash, then the text. Every IChat
    /// call uses 19 as the interface index.
    /// </summary>
    public void Message(string text) {
      var data__ = ThisThread.Writer();
      data__.Write7BitEncodedInt(1); // operation index
      data__.WriteUInt32(2285586927); // operation hash
      data__.WriteString(text);
      _invoker.Invoke(19, _id, data__); // interface index
    }
  }
}
