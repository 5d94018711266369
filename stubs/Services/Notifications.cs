// Stands in for the device's local push notifications: the scheduled list.
using System.Collections.Generic;

namespace Services
{
    public static class Notifications
    {
        public record Notification(string Id, int DelaySeconds, string Text);

        public static readonly List<Notification> Scheduled = new List<Notification>();

        /// <summary>
        /// A notification with the same id replaces the scheduled one.
        /// </summary>
        public static void Schedule(string _id, int _delaySeconds, string _text)
        {
            Scheduled.RemoveAll(_n => _n.Id == _id);
            Scheduled.Add(new Notification(_id, _delaySeconds, _text));
        }

        public static void CancelAll()
        {
            Scheduled.Clear();
        }
    }
}
