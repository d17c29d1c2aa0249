/*
 * Schedules and cancels local notifications through a Java plugin object that Setup creates. Each
 * public call checks for that object first: without Setup, scheduling returns null, cancelling one
 * notification returns false, and clearing does nothing. Scheduling fills in a random GUID when no
 * id is given, then returns whatever id the plugin hands back.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Xenon
{
	public class LocalNotificationsManager
	{
		public LocalNotificationsManager ()
		{
		}
		
		
		// -------------------------------------------------------------------------------
		// public interface
		// -------------------------------------------------------------------------------

		public static readonly string AndroidPlatformPackage = "com.mivalin.xenon";
		
		
		public void Setup(string platformPackage = null)
		{
			_localNotificationPlugin = new AndroidJavaObject (AndroidPlatformPackage + ".localnotifications.LocalNotificationsPlugin");
		}
		
		
		public void Teardown()
		{
		}

        /// <summary>
        /// The returned id comes from the plugin, not from the generated GUID, and it is null when
        /// Setup has not run.
        /// </summary>
        public string ScheduleLocalNotification(double secondsFromNow, string title, string messageBody, int iconBadgeNumber = 1, string subtitle = "", string notificationId = "", int broadcastId = 0)
		{
			if (string.IsNullOrEmpty (notificationId))
			{
				notificationId = Guid.NewGuid().ToString();
			}

            notificationId = _scheduleAndroidLocalNotification(secondsFromNow, title, subtitle, messageBody, notificationId, broadcastId);

			return notificationId;
		}


		/// <summary>
		/// A true result means only that the cancel call was made, not that a pending notification
		/// matched the id.
		/// </summary>
		public bool CancelPendingNotifications(string notificationId)
		{
			bool retval = false;
			
			if (_localNotificationPlugin == null)
			{
				return retval;
			}

			_localNotificationPlugin.Call("cancelNotification", notificationId);

			retval = true;

			return retval;
		}

        private void ScheduleEditorLocalNotification(string title, string subtitle, string messageBody, double secondsFromNow)
        {
            LoggingManager.Log("Local Notification - Title: " + title + " Subtitle: " + subtitle + " Messagebody: " + messageBody + " displayed after " + secondsFromNow + " seconds.");
        }

		
		public void CancelAllNotifications()
		{
		}
		
		
		public void ClearAllReceivedNotifications()
		{
			if (_localNotificationPlugin == null)
			{
				return;
			}
			
			_localNotificationPlugin.Call("cancelAllNotifications");
		}
		
		private string _scheduleAndroidLocalNotification(double secondsFromNow, string title, string subtitle, string messageBody, string notificationTag, int broadcastId)
		{
			if (_localNotificationPlugin == null)
			{
				return null;
			}
			
			
			// The delay is rounded to whole seconds through float, so 90.6 becomes 91, and it is
			// passed as a java.lang.Long object.
			AndroidJavaObject secondsFromNowLong = new AndroidJavaObject("java.lang.Long", (long)Mathf.RoundToInt( (float)secondsFromNow ) );
            // Arguments go in the order seconds, title, subtitle, body, tag, broadcast id, and the
            // notification id is sent as the tag.
            return _localNotificationPlugin.Call<string>("scheduleLocalNotification", new object[] { secondsFromNowLong, title, subtitle, messageBody, notificationTag, broadcastId });
		}

		
		AndroidJavaObject _localNotificationPlugin;
	}
}
