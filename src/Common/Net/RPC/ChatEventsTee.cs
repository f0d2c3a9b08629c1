/*
 * Relays each IChatEvents call with the same arguments to two implementations, always _pipe1
 * before _pipe2; no state is kept beyond the two references.
 */
namespace Common.Net.RPC {
  using global::Common.Nexus;
  using BelriNex;

  // Wrapper for EventTee
  /// <summary>
  /// ChatEventsTee redirects calls to second interface.
  /// </summary>
  public sealed class ChatEventsTee : IChatEvents {
    private IChatEvents _pipe1;
    private IChatEvents _pipe2;

    public ChatEventsTee(IChatEvents pipe1, IChatEvents pipe2) {
      _pipe1 = pipe1;
      _pipe2 = pipe2;
    }
    public static ChatEventsTee Instantiate(IChatEvents pipe1, IChatEvents pipe2) {
      return new ChatEventsTee(pipe1, pipe2);
    }
    public void Options(int maxMessageLen) {
      // If _pipe1 throws, the exception leaves this method and _pipe2 never sees the event.
      _pipe1.Options(maxMessageLen);
      _pipe2.Options(maxMessageLen);
    }
    public void Message(Model.Messages.StoredMessage message) {
      _pipe1.Message(message);
      _pipe2.Message(message);
    }
    /// <summary>
    /// who, muteEnd and actor are passed to both pipes in the order received.
    /// </summary>
    public void Muted(ObjectId who, System.DateTime muteEnd, ObjectId actor) {
      _pipe1.Muted(who, muteEnd, actor);
      _pipe2.Muted(who, muteEnd, actor);
    }
    public void ComplaintReply(int command, ComplaintReply reply) {
      _pipe1.ComplaintReply(command, reply);
      _pipe2.ComplaintReply(command, reply);
    }
  }
}
