namespace Common.Net.RPC {
  using global::Common.Nexus;
  using BelriNex;

  /// <summary>
  /// Network event(s) io helper
  /// </summary>
  public sealed class BugEventsIo {
    /// <summary>
    /// Holds no helpers; the handler reads both arguments with ReadString.
    /// </summary>
    public BugEventsIo() {
    }
  }
}
