/*
 * Schedules and cancels notifications either on the device or through the server, depending on
 * whether the notification context reports itself as local. Both paths key a notification by its
 * FullId.
 */
using Common.Net;
using Common.Objects;

namespace Client.Net
{
	public class NotificationService : INotificationService
	{
		private readonly MediatorBase _mediator;
		private readonly INotificationContext _notificationContext;
		public NotificationService(MediatorBase mediator, int list)
		{
			_mediator = mediator;
			_notificationContext = mediator.Context.CreateNotificationContext();
		}

		void INotificationService.Schedule(INotification notification)
		{
			string body = _notificationContext.Render(notification);
			// A null rendering means the notification is not shown, so nothing is scheduled.
			if (body == null)
				return;
			if (_notificationContext.Local)
				_notificationContext.Add(notification.FullId(), notification.Time, body);
			else
				_mediator.UserBaseProxy.ScheduleNotification(notification.FullId(), notification.Time, body);
		}

		void INotificationService.Cancel(INotification notification)
		{
			int fullId = notification.FullId();
			if (_notificationContext.Local)
				_notificationContext.Remove(fullId);
			else
				_mediator.UserBaseProxy.CancelNotification(fullId);
		}

		public void Setup(NotificationData data)
		{
			// Setup always goes to the server, whatever the context.
			_mediator.UserBaseProxy.SetupNotification(data);
		}
	}
}
