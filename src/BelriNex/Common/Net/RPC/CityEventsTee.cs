/*
 * Forwards every ICityEvents call to two implementations in turn, so one event source can feed
 * both.
 */
namespace BelriNex.Common.Net.RPC {
  using global::Common.Nexus;

  // Wrapper for EventTee
  /// <summary>
  /// CityEventsTee redirects calls to second interface.
  /// </summary>
  public sealed class CityEventsTee : ICityEvents {
    private ICityEvents _pipe1;
    private ICityEvents _pipe2;

    public CityEventsTee(ICityEvents pipe1, ICityEvents pipe2) {
      _pipe1 = pipe1;
      _pipe2 = pipe2;
    }
    public static CityEventsTee Instantiate(ICityEvents pipe1, ICityEvents pipe2) {
      return new CityEventsTee(pipe1, pipe2);
    }
    public void Processed(int command) {
      // The first pipe runs first; if it throws, the second is not called.
      _pipe1.Processed(command);
      _pipe2.Processed(command);
    }
    public void ServerCity(string result) {
      _pipe1.ServerCity(result);
      _pipe2.ServerCity(result);
    }
  }
}
