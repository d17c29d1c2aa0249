/*
 * Wraps a Java plugin object created through Unity's AndroidJavaObject. Each interface method
 * forwards to a named Java method: UnRegister calls "unRegister" and ClearAllNotifications calls
 * "cancelAll". Every method returns silently when the plugin reference is null.
 */
using UnityEngine;

namespace Xenon
{		
	public class AndroidPushNotificationsManager : AbstractPushNotificationsManager
	{
		#region  CONSTANTS
		public const string AndroidPlatformPackage = "com.mivalin.xenon";
		#endregion  CONSTANTS
		
		#region  VARIABLES
		private AndroidJavaObject _pushNotificationsPlugin;
		#endregion  VARIABLES
		
		public AndroidPushNotificationsManager(string callbackClass,string callbackMethod) : base(callbackClass, callbackMethod)
		{
			// The Java constructor receives the callback class and method names, plus the sender
			// id read from the global config, in that order.
			this._pushNotificationsPlugin = new AndroidJavaObject("com.mivalin.xenon.googlecloudmessaging.GcmPlugin",
			                                                                new object[] {
																						callbackClass,
																						callbackMethod,
																						RalveRen.Instance.GetGlobalConfig().GCMSenderId,
			});
		}

		#region IPushNotificationsManager

		public override void Register ()
		{
			// The null check skips the Java call when no plugin object is held.
			if ( this._pushNotificationsPlugin == null )
			{
				return;
			}
			this._pushNotificationsPlugin.Call("register");
		}

		public override void UnRegister ()
		{
			if ( this._pushNotificationsPlugin == null )
			{
				return;
			}
			this._pushNotificationsPlugin.Call("unRegister");
		}

		public override void CheckForNotifications ()
		{
			if ( this._pushNotificationsPlugin == null )
			{
				return;
			}
			this._pushNotificationsPlugin.Call("checkForNotifications");
		}

		public override void ClearAllNotifications ()
		{
			if ( this._pushNotificationsPlugin == null )
			{
				return;
			}
			this._pushNotificationsPlugin.Call("cancelAll");
		}
		#endregion IPushNotificationsManager
	}

}
