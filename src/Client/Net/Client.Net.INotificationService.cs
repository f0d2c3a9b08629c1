/*
 * Schedules and cancels notifications given as INotification values.
 */
namespace Client.Net {
	using Common.Objects;

	public interface INotificationService {
		void Schedule(INotification notification);
		void Cancel(INotification notification);
	}
}
