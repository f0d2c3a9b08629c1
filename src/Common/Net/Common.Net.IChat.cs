/*
 * Declares a single call that takes the text of a chat message.
 */
namespace Common.Net {
	public interface IChat {
		void Message(string text);
	}
}
