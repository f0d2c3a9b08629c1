/*
 * Turns each ICityEvents call into one text record added to the feed collection. The record names
 * the interface and method, adds the object id in brackets when it is not Empty, and puts the
 * arguments in parentheses.
 */
namespace BelriNex.Common.Net.RPC {
  using global::Common.Nexus;
  using System.Collections.Generic;
  using System.Text;

  // Wrapper for EventLogger
  /// <summary>
  /// CityEventsLogger creates records in log using @feed@.
  /// </summary>
  public sealed class CityEventsLogger : ICityEvents {
    private ICollection<string> _feed;
    private ObjectId _id;

    public CityEventsLogger(ICollection<string> feed, ObjectId id) {
      _feed = feed;
      _id = id;
    }
    /// <summary>
    /// Leaves _id unassigned, so records carry an id tag only if its default value does not report
    /// Empty.
    /// </summary>
    public CityEventsLogger(ICollection<string> feed) {
      _feed = feed;
    }
    public static CityEventsLogger Instantiate(ICollection<string> feed, ObjectId id) {
      return new CityEventsLogger(feed, id);
    }
    public static CityEventsLogger Instantiate(ICollection<string> feed) {
      return new CityEventsLogger(feed);
    }
    /// <summary>
    /// For command 5 with an empty id this adds ICityEvents.Processed(5).
    /// </summary>
    public void Processed(int command) {
      var sb = new StringBuilder();
      sb.Append("ICityEvents.Processed");
      if (!_id.Empty) {
        sb.Append("[");
        sb.Append(_id);
        sb.Append("]");
      }
      sb.Append("(");
      sb.Append(command);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
    public void ServerCity(string result) {
      var sb = new StringBuilder();
      sb.Append("ICityEvents.ServerCity");
      if (!_id.Empty) {
        sb.Append("[");
        sb.Append(_id);
        sb.Append("]");
      }
      sb.Append("(");
      // A null result appends nothing, giving ICityEvents.ServerCity().
      sb.Append(result);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
  }
}
