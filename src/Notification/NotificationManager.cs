/*
 * Passes each reported exception on to the registered subscribers, such as the message-box and
 * event-log ones. AddSubscriber and Exception share one locked list; Exception copies it under the
 * lock and calls the subscribers outside it, so a subscriber that adds another doesn't change the
 * list being walked or block on the lock.
 */
using System;
using System.Collections.Generic;

namespace Quest.Toad.Notification
{
    public interface INotificationSubscriber
    {
        /// <summary>
        /// Called on the thread the exception comes from.
        /// </summary>
        void Exception(object sender, Exception exception);
    }

    public static class NotificationManager
    {
        private static readonly List<INotificationSubscriber> subscribers = new List<INotificationSubscriber>();

        public static void AddSubscriber(INotificationSubscriber subscriber)
        {
            lock (subscribers)
            {
                subscribers.Add(subscriber);
            }
        }

        /// <summary>
        /// Hands the exception to every subscriber added.
        /// </summary>
        public static void Exception(object sender, Exception exception)
        {
            INotificationSubscriber[] current;
            lock (subscribers)
            {
                // The snapshot lets subscribers run without the lock held.
                current = subscribers.ToArray();
            }

            foreach (INotificationSubscriber subscriber in current)
            {
                subscriber.Exception(sender, exception);
            }
        }
    }
}
