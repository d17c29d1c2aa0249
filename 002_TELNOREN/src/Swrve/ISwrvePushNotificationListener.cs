using System.Collections.Generic;

namespace Swrve
{
    /// <summary>
    /// A callback that can be used to get called when the results of a push notification are known.
    /// </summary>
    public interface ISwrvePushNotificationListener
    {
        /// <summary>
        /// Called when a notification is received while your application is running
        /// </summary>
        /// <param name="notificationJson">JSON Dictionary.</param>
        void OnNotificationReceived(Dictionary<string, object> notificationJson);

        /// <summary>
        /// Called when the user opens your application from the push notification tray
        /// </summary>
        /// <param name="notificationJson">JSON Dictionary.</param>
        void OnOpenedFromPushNotification(Dictionary<string, object> notificationJson);
    }
}
