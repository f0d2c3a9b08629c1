/*
 * Writes each IChatEvents call to the feed collection as one string in the form
 * IChatEvents.Method[id](arguments). The bracketed id appears only when _id is not Empty, and
 * arguments are separated by a comma and a space.
 */
namespace Common.Net.RPC {
  using System.Collections.Generic;
  using System.Text;
  using global::Common.Nexus;
  using BelriNex;

  // Wrapper for EventLogger
  /// <summary>
  /// ChatEventsLogger creates records in log using @feed@.
  /// </summary>
  public sealed class ChatEventsLogger : IChatEvents {
    private ICollection<string> _feed;
    private ObjectId _id;

    public ChatEventsLogger(ICollection<string> feed, ObjectId id) {
      _feed = feed;
      _id = id;
    }
    /// <summary>
    /// _id stays at its default value when this overload is used.
    /// </summary>
    public ChatEventsLogger(ICollection<string> feed) {
      _feed = feed;
    }
    public static ChatEventsLogger Instantiate(ICollection<string> feed, ObjectId id) {
      return new ChatEventsLogger(feed, id);
    }
    public static ChatEventsLogger Instantiate(ICollection<string> feed) {
      return new ChatEventsLogger(feed);
    }
    /// <summary>
    /// With maxMessageLen 200 and an empty id, the record is IChatEvents.Options(200).
    /// </summary>
    public void Options(int maxMessageLen) {
      var sb = new StringBuilder();
      sb.Append("IChatEvents.Options");
      if (!_id.Empty) {
        sb.Append("[");
        sb.Append(_id);
        sb.Append("]");
      }
      sb.Append("(");
      sb.Append(maxMessageLen);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
    public void Message(Model.Messages.StoredMessage message) {
      var sb = new StringBuilder();
      sb.Append("IChatEvents.Message");
      if (!_id.Empty) {
        sb.Append("[");
        sb.Append(_id);
        sb.Append("]");
      }
      sb.Append("(");
      // The message is appended through its ToString; a null message leaves the parentheses empty.
      sb.Append(message);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
    public void Muted(ObjectId who, System.DateTime muteEnd, ObjectId actor) {
      var sb = new StringBuilder();
      sb.Append("IChatEvents.Muted");
      if (!_id.Empty) {
        sb.Append("[");
        sb.Append(_id);
        sb.Append("]");
      }
      sb.Append("(");
      sb.Append(who);
      sb.Append(", ");
      // The mute end is formatted by Output.AppendDateTime instead of the default DateTime text.
      Output.AppendDateTime(sb, muteEnd);
      sb.Append(", ");
      sb.Append(actor);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
    public void ComplaintReply(int command, ComplaintReply reply) {
      var sb = new StringBuilder();
      sb.Append("IChatEvents.ComplaintReply");
      if (!_id.Empty) {
        sb.Append("[");
        sb.Append(_id);
        sb.Append("]");
      }
      sb.Append("(");
      sb.Append(command);
      sb.Append(", ");
      // The enum is appended as its member name, or as the number when the value has no name.
      sb.Append(reply);
      sb.Append(")");
      _feed.Add(sb.ToString());
    }
  }
}
