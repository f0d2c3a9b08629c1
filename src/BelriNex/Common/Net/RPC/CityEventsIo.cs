namespace BelriNex.Common.Net.RPC {
  using global::Common.Nexus;

  /// <summary>
  /// Network event(s) io helper
  /// </summary>
  public sealed class CityEventsIo {
    /// <summary>
    /// Holds no helpers; the handler reads both arguments with shared readers.
    /// </summary>
    public CityEventsIo() {
    }
  }
}
