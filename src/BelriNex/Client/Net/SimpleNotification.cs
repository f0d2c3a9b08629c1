/*
 * A timed notification identified only by its kind, used for the Shield, Obstacle and NewSeason
 * reminders in Mediator.
 */
namespace BelriNex.Client.Net
{
    using System;
    using global::Common.Objects;
    using Model.User;

    public struct SimpleNotification : INotification
    {
        public SimpleNotification(NotificationType type, DateTime time)
            : this()
        {
            Type = (int)type;
            Time = time;
        }

        public int Type { get; private set; }

        /// <summary>
        /// Fixed at 0, so two simple notifications of one type differ only in Time.
        /// </summary>
        public int Id { get { return 0; } }

        public DateTime Time { get; private set; }

        public override string ToString()
        {
            return string.Format("Type: {0}, Time: {1}", (NotificationType) Type, Time);
        }
    }
}
