namespace BelriNex.Common.Net.RPC {
  using global::Common.Nexus;
  using global::Common.Net;

  // Wrapper for BattleProxy interface
  /// <summary>
  /// BattleProxy provides client part of IBattle interface.
  /// </summary>
  public sealed class BattleProxy : IBattle {
    private IVoidInvoker _invoker;
    private ObjectId _id;

    public BattleProxy(IVoidInvoker invoker, ObjectId id) {
      _invoker = invoker;
      _id = id;
    }
    public static BattleProxy Instantiate(IVoidInvoker invoker, ObjectId id) {
      return new BattleProxy(invoker, id);
    }
    /// <summary>
    /// Every message is the operation index, then its UInt32 hash, then the arguments. All three
    /// operations of this proxy write 18 as the interface index.
    /// </summary>
    public void Start() {
      var data__ = ThisThread.Writer();
      data__.Write7BitEncodedInt(1); // operation index
      data__.WriteUInt32(3826649487); // operation hash
      _invoker.Invoke(18, _id, data__); // interface index
    }
    public void Actions(ByteView data) {
      var data__ = ThisThread.Writer();
      data__.Write7BitEncodedInt(2); // operation index
      data__.WriteUInt32(2740633577); // operation hash
      ByteViewUtils.WriteByteView(data__, data);
      _invoker.Invoke(18, _id, data__); // interface index
    }
    /// <summary>
    /// requestId is written as a 7-bit encoded int, so values 0 to 127 take a single byte. The
    /// battle result follows it.
    /// </summary>
    public void Finish(int requestId, BattleResult data) {
      var data__ = ThisThread.Writer();
      data__.Write7BitEncodedInt(3); // operation index
      data__.WriteUInt32(2491864357); // operation hash
      data__.Write7BitEncodedInt(requestId);
      BattleIo.WriteBattleResult(data__, data);
      _invoker.Invoke(18, _id, data__); // interface index
    }
  }
}
