/*
 * Exposes one ICommandHandler through a read-only property.
 */
namespace Common.Net {
	public interface ICommandHandlerProvider {
		ICommandHandler CommandHandler {
			get;
		}
	}
}
