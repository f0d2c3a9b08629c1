namespace Common.Net.RPC {
  using global::Common.Nexus;
  using BelriNex;

  /// <summary>
  /// Network event(s) io helper
  /// </summary>
  public sealed class ChatIo {
    /// <summary>
    /// Holds no helpers; the proxy writes its only argument with WriteString.
    /// </summary>
    public ChatIo() {
    }
  }
}
