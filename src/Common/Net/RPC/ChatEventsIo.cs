namespace Common.Net.RPC {
  using global::Common.Nexus;
  using BelriNex;

  /// <summary>
  /// Network event(s) io helper
  /// </summary>
  public sealed class ChatEventsIo {
    /// <summary>
    /// Holds no helpers; arguments are read with helpers from other classes.
    /// </summary>
    public ChatEventsIo() {
    }
  }
}
