/*
 * Routes device queries (keychain values, free storage, data paths, locale, texture-format support
 * and device details) to static methods of Android Java helper classes through Unity's JNI bridge.
 * On every other platform it returns a fixed fallback instead. Java class handles are created on
 * first use and kept in static fields for the life of the process. Calls that need an Android
 * context first read the current activity from Unity's player class and dispose of that reference
 * when the call returns.
 */
using System;
using UnityEngine;

namespace Xenon
{
	public class TELNORENUtilities
	{
		/// <summary>
		/// Each member's value indexes both AndroidJavaClassPaths and the handle cache, so members
		/// must stay in the same order as the path array. SIZE is last and sizes the cache, so new
		/// classes go before it.
		/// </summary>
		private enum JavaClasses
		{
			DataPathUtil,
			LocaleID,
			StorageSpaceUtil,
			OpenGLESExtUtil,
			DeviceUtil,
			SIZE
		}

		private const string AndroidJavaXenonUtilites = "com.mivalin.xenon.wbgutilitieslibrary";

		/// <summary>
		/// Order matches JavaClasses. Index 1, LocaleID, resolves to the class whose name ends in
		/// LocaleIDPlugin.
		/// </summary>
		static private readonly string[] AndroidJavaClassPaths = new string[]{
			AndroidJavaXenonUtilites + ".DataPathUtil",
			AndroidJavaXenonUtilites + ".LocaleIDPlugin",
			AndroidJavaXenonUtilites + ".StorageSpaceUtil",
			AndroidJavaXenonUtilites + ".OpenGLESExtUtil",
			AndroidJavaXenonUtilites + ".DeviceUtil"
		};


		private static AndroidJavaClass _unityJavaClass = null;
		/// <summary>
		/// One slot per JavaClasses member, each null until UtilClass first loads that class.
		/// </summary>
		private static AndroidJavaClass[] _androidJavaClasses = new AndroidJavaClass[(int)JavaClasses.SIZE];

		/// <summary>
		/// Created on first access and reused afterwards; callers read its currentActivity static
		/// field to get an Android context.
		/// </summary>
		private static AndroidJavaClass UnityJavaClass{
			get
			{
				if (_unityJavaClass == null)
				{
					// Find the unity java class
					_unityJavaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
				}
				
				return _unityJavaClass;
			}
		}
		
		/// <summary>
		/// Looks the handle up by the enum's integer value. On a miss it creates the handle and
		/// stores it, so later calls for the same class reuse it.
		/// </summary>
		private static AndroidJavaClass UtilClass(JavaClasses javaClass)
		{
			if (_androidJavaClasses[(int)javaClass] == null)
			{
				// Find the utility java class
				_androidJavaClasses[(int)javaClass] = new AndroidJavaClass(AndroidJavaClassPaths[(int)javaClass]);

				if (_androidJavaClasses[(int)javaClass] == null)
				{
					Debug.Log("XenonUtilities: FAILED.");
					throw new UnityEngine.MissingReferenceException(string.Format("XenonUtilities failed to load {0} class", AndroidJavaClassPaths[(int)javaClass]));
				}
			}
			
			return _androidJavaClasses[(int)javaClass];
		}


		// Interface into Android API keystore
		public static string GetKeyChainValue(String gameName, String key)
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				using( AndroidJavaObject jActivity = UnityJavaClass.GetStatic<AndroidJavaObject>("currentActivity") )
				{
					// Reads the game-qualified key, so the same key under two game names stays
					// separate. Non-Android builds read nothing and get an empty string.
					return UtilClass(JavaClasses.StorageSpaceUtil).CallStatic<string>("GetKeyChainValue", jActivity, GenerateGameKey(gameName, key));
				}
			}
			else
			{
				return String.Empty;
			}
		}
		
		public static void SetKeyChainValue(String gameName, String key, String value)
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				using( AndroidJavaObject jActivity = UnityJavaClass.GetStatic<AndroidJavaObject>("currentActivity") )
				{
					// Writes only on Android. Elsewhere the call does nothing, so a later
					// GetKeyChainValue still returns an empty string.
					UtilClass(JavaClasses.StorageSpaceUtil).CallStatic("SetKeyChainValue", jActivity, GenerateGameKey(gameName, key), value);
				}
			}
		}
		
		public static void DeleteKeyChainValue(String gameName, String key)
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				using( AndroidJavaObject jActivity = UnityJavaClass.GetStatic<AndroidJavaObject>("currentActivity") )
				{
					UtilClass(JavaClasses.StorageSpaceUtil).CallStatic<string>("DeleteKeyChainValue", jActivity, GenerateGameKey(gameName, key));
				}
			}
		}
		
		public static long GetFreeSpace(bool external)
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				return UtilClass(JavaClasses.StorageSpaceUtil).CallStatic<long>("GetFreeSpace", external);
			}
			else
			{
				// Returning long.MaxValue off Android means any comparison against a required size
				// finds enough space.
				return long.MaxValue;
			}
		}
		
		public static bool HasExternalStorage()
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				return UtilClass(JavaClasses.StorageSpaceUtil).CallStatic<bool>("HasExternalStorage");
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Example: gameName "Racer" and key "score" give "Racer_score". Get, Set and Delete all
		/// build their keys here, so they address the same entry.
		/// </summary>
		private static String GenerateGameKey(String gameName, String key)
		{
			return gameName + "_" + key;
		}


		/// <summary>
		/// Get the device's unique ID (GUID/UDID, whatever)
		/// </summary>
		/// <returns>The device identifier.</returns>
		public static string DeviceIdentifier()
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				using( AndroidJavaObject jActivity = UnityJavaClass.GetStatic<AndroidJavaObject>("currentActivity") )
				{
					return UtilClass(JavaClasses.DeviceUtil).CallStatic<string>("DeviceIdentifier", jActivity);
				}
			}
			else
			{
				return string.Empty;
			}
		}


		/// <summary>
		/// Gets a proper data path for using external and obb files
		/// </summary>
		/// <returns>The data path plus obb files.</returns>
		/// <param name="external">If set to <c>true</c> use OBB/External Storage path, otherwise use internal path</param>
		public static string GetDataPath(bool external)
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				using( AndroidJavaObject jActivity = UnityJavaClass.GetStatic<AndroidJavaObject>("currentActivity") )
				{
					// True asks the helper for the external/OBB path and false for the internal
					// one. Off Android both cases use Application.persistentDataPath.
					if (external)
					{
						return UtilClass(JavaClasses.DataPathUtil).CallStatic<string>("GetExternalStoragePath", jActivity);
					}
					
					return UtilClass(JavaClasses.DataPathUtil).CallStatic<string>("GetInternalStoragePath", jActivity);
				}
			}
			else
			{
				return Application.persistentDataPath;
			}
		}

		public static string GetLocaleID()
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				return UtilClass(JavaClasses.LocaleID).CallStatic<string>("getLocaleString");
			}
			else
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Determines whether compressed texture format is supported on this host (device).
		/// </summary>
		/// <returns>true if the format is supported</returns>
		public static bool SupportsTextureFormat(string textureFormat)
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				return UtilClass(JavaClasses.OpenGLESExtUtil).CallStatic<bool>("SupportsTextureFormat", textureFormat);
			}
			else
			{
				// Off Android every format is reported as unsupported.
				return false;
			}
		}

		/// <summary>
		/// Will query the device for the continent based on the TimeZone
		/// </summary>
		/// <returns>The device continent</returns>
		public static string GetUserContinent()
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				// Uses the same cached DeviceUtil handle as DeviceIdentifier, but passes no
				// activity.
				return UtilClass(JavaClasses.DeviceUtil).CallStatic<string>("GetUserContinent");
			}
			else
			{
				return string.Empty;
			}

		}

		/// <summary>
		/// Returns the device code name via its model number
		/// </summary>
		/// <returns>The device code name</returns>
		public static string GetDeviceCodeName()
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				// Like GetUserContinent, this passes no activity and returns an empty string off
				// Android.
				return UtilClass(JavaClasses.DeviceUtil).CallStatic<string>("GetDeviceCodeName");
			}
			else
			{
				return string.Empty;
			}
		}
	}
}
