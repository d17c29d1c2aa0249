using UnityEngine;

namespace Xenon
{	
	public static class PushNotificationsManagerFactory 
	{
		public static IPushNotificationsManager CreatePushNotificationsManager(string callbackClass,string callbackMethod)
		{
#if UNITY_ANDROID
			IPushNotificationsManager pushNotificationsManager = new AndroidPushNotificationsManager(callbackClass, callbackMethod);
#else
			IPushNotificationsManager pushNotificationsManager = null;
#endif
			return pushNotificationsManager;
		}
	}
}
