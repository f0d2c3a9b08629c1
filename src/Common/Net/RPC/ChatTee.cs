namespace Common.Net.RPC {
  using global::Common.Nexus;
  using BelriNex;

  // Wrapper for EventTee
  /// <summary>
  /// ChatTee redirects calls to second interface.
  /// </summary>
  public sealed class ChatTee : IChat {
    private IChat _pipe1;
    private IChat _pipe2;

    public ChatTee(IChat pipe1, IChat pipe2) {
      _pipe1 = pipe1;
      _pipe2 = pipe2;
    }
    public static ChatTee Instantiate(IChat pipe1, IChat pipe2) {
      return new ChatTee(pipe1, pipe2);
    }
    /// <summary>
    /// pipe1 runs first, so if it throws, pipe2 never gets the text.
    /// </summary>
    public void Message(string text) {
      _pipe1.Message(text);
      _pipe2.Message(text);
    }
  }
}
