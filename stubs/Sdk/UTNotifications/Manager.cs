// Stand-in for UTNotifications (UTNotifications.Manager): accepts local notifications and never shows them.
using System;
using System.Collections.Generic;

namespace UTNotifications
{
    /// <summary>Keeps what is scheduled until it is cancelled; nothing is ever delivered.</summary>
    public class Manager
    {
        private static readonly Manager _instance = new Manager();
        private readonly Dictionary<int, DateTime> _scheduled = new Dictionary<int, DateTime>();

        public static Manager Instance
        {
            get { return _instance; }
        }

        public bool Initialize(bool willHandleReceivedNotifications, int startId = 0, bool incrementalId = false)
        {
            return true;
        }

        public void ScheduleNotification(DateTime triggerDateTime, string title, string text, int id,
            IDictionary<string, string> userData = null, string notificationProfile = null)
        {
            _scheduled[id] = triggerDateTime;
        }

        public void CancelNotification(int id)
        {
            _scheduled.Remove(id);
        }

        public void HideAllNotifications()
        {
        }
    }
}
