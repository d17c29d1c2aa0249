/*
 * Base for push-notification managers: it declares the four interface operations as abstract and
 * takes callback names, which this constructor itself does not use.
 */
using UnityEngine;

namespace Xenon
{
	public abstract class AbstractPushNotificationsManager : IPushNotificationsManager
	{
		#region  IPushNotificationsManager
		public abstract void Register();
		public abstract void UnRegister();
		public abstract void CheckForNotifications();
		public abstract void ClearAllNotifications();
		#endregion IPushNotificationsManager

		public AbstractPushNotificationsManager(string callbackClass,string callbackMethod)
		{

		}
	}
}
