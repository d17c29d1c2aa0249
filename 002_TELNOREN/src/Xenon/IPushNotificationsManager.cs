/*
 * Registers, unregisters, checks for and clears push notifications.
 */
namespace Xenon
{
    public interface IPushNotificationsManager
    {
        void Register();
        void UnRegister();
        void CheckForNotifications();
		void ClearAllNotifications();
    }
}
