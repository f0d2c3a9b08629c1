/*
 * Sends each IBugEvents call to two implementations, first _pipe1 then _pipe2, and is also
 * declared as an IBugReporter.
 */
namespace Common.Net.RPC {
  using global::Common.Nexus;
  using BelriNex;

  // Wrapper for EventTee
  /// <summary>
  /// BugEventsTee redirects calls to second interface.
  /// </summary>
  public sealed class BugEventsTee : IBugEvents, IBugReporter {
    private IBugEvents _pipe1;
    private IBugEvents _pipe2;

    public BugEventsTee(IBugEvents pipe1, IBugEvents pipe2) {
      _pipe1 = pipe1;
      _pipe2 = pipe2;
    }
    public static BugEventsTee Instantiate(IBugEvents pipe1, IBugEvents pipe2) {
      return new BugEventsTee(pipe1, pipe2);
    }
    public void Report(string message) {
      // An exception from the first pipe skips the second, because the calls are made one after
      // another with no catch.
      _pipe1.Report(message);
      _pipe2.Report(message);
    }
    public void BugReportEx(string message, string extra) {
      _pipe1.BugReportEx(message, extra);
      _pipe2.BugReportEx(message, extra);
    }
  }
}
