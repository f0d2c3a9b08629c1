/*
 * Records each IBugEvents call as a line in the feed collection, in the form
 * IBugEvents.Method[id](arguments). The bracketed id appears only when _id is not Empty. The class
 * is also declared as an IBugReporter.
 */
namespace Common.Net.RPC {
  using System.Collections.Generic;
  using System.Text;
  using global::Common.Nexus;
  using BelriNex;

  // Wrapper for EventLogger
  /// <summary>
  /// BugEventsLogger creates records in log using @feed@.
  /// </summary>
  public sealed class BugEventsLogger : IBugEvents, IBugReporter {
    /// <summary>
    /// Any ICollection works here, because the logger only calls Add, once per call.
    /// </summary>
    private ICollection<string> _feed;
    private ObjectId _id;

    public BugEventsLogger(ICollection<string> feed, ObjectId id) {
      _feed = feed;
      _id = id;
    }
    /// <summary>
    /// Without an id argument, _id keeps its default value.
    /// </summary>
    public BugEventsLogger(ICollection<string> feed) {
      _feed = feed;
    }
    public static BugEventsLogger Instantiate(ICollection<string> feed, ObjectId id) {
      return new BugEventsLogger(feed, id);
    }
    public static BugEventsLogger Instantiate(ICollection<string> feed) {
      return new BugEventsLogger(feed);
    }
    public void Report(string message) {
      var sb = new StringBuilder();
      sb.Append("IBugEvents.Report");
      if (!_id.Empty) {
        sb.Append("[");
        sb.Append(_id);
        sb.Append("]");
      }
      sb.Append("(");
      sb.Append(message);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
    /// <summary>
    /// Arguments are joined with a comma and a space: message a and extra b, with no id, give
    /// IBugEvents.BugReportEx(a, b).
    /// </summary>
    public void BugReportEx(string message, string extra) {
      var sb = new StringBuilder();
      sb.Append("IBugEvents.BugReportEx");
      if (!_id.Empty) {
        sb.Append("[");
        sb.Append(_id);
        sb.Append("]");
      }
      sb.Append("(");
      sb.Append(message);
      sb.Append(", ");
      sb.Append(extra);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
  }
}
