/*
 * Records each IChat.Message call as one text line in the feed, in the form
 * IChat.Message[id](text), where the id part appears only when _id is not Empty.
 */
namespace Common.Net.RPC {
  using System.Collections.Generic;
  using System.Text;
  using global::Common.Nexus;
  using BelriNex;

  // Wrapper for EventLogger
  /// <summary>
  /// ChatLogger creates records in log using @feed@.
  /// </summary>
  public sealed class ChatLogger : IChat {
    private ICollection<string> _feed;
    private ObjectId _id;

    public ChatLogger(ICollection<string> feed, ObjectId id) {
      _feed = feed;
      _id = id;
    }
    /// <summary>
    /// This overload does not set _id, so it keeps its default value.
    /// </summary>
    public ChatLogger(ICollection<string> feed) {
      _feed = feed;
    }
    public static ChatLogger Instantiate(ICollection<string> feed, ObjectId id) {
      return new ChatLogger(feed, id);
    }
    public static ChatLogger Instantiate(ICollection<string> feed) {
      return new ChatLogger(feed);
    }
    public void Message(string text) {
      var sb = new StringBuilder();
      sb.Append("IChat.Message");
      if (!_id.Empty) {
        sb.Append("[");
        sb.Append(_id);
        sb.Append("]");
      }
      sb.Append("(");
      // A null text appends nothing, producing IChat.Message() when there is no id.
      sb.Append(text);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
  }
}
