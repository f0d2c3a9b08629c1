/*
 * Receives the outcome of a command: reply bytes, or a failure result with a message.
 */
namespace Common.Net {
	using Common.Nexus;
	
	public interface IReplyWaiter {
		void Processed(IByteView data);
		void Failed(InvokationResult result, string message);
	}
}
