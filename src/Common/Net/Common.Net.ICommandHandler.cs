/*
 * Handles an object command read from a ByteReader, answering through the given IReplyWaiter.
 */
namespace Common.Net {
	using Common.Nexus;

	public interface ICommandHandler {
		void ObjectCommand(IReplyWaiter waiter, ByteReader data);
	}
}
