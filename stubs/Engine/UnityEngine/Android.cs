// Stand-in for the Unity engine's Java bridge (UnityEngine.AndroidJavaObject, AndroidJavaClass, AndroidJavaRunnable) and the Android device behind it:
// the Java classes that the game calls answer plainly: paths give persistentDataPath, the keychain keeps values in a file, billing answers unpaid
// unless a test's own call sets it paid (BillingPaid; no start option or file sets it), push registration and local notifications are recorded and answered on this machine, the continent is the time zone's area.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public delegate void AndroidJavaRunnable();

	public class AndroidJavaObject : IDisposable
	{
		internal readonly string _className;
		internal readonly object[] _ctorArgs;
		internal object _value;

		public AndroidJavaObject(string className, params object[] args)
		{
			_className = className;
			_ctorArgs = args ?? new object[0];
			if (className == "java.lang.Long" && _ctorArgs.Length > 0) _value = Convert.ToInt64(_ctorArgs[0]);
			AndroidDevice.Record(className, "<init>", _ctorArgs);
		}
		internal AndroidJavaObject(string className, bool quiet) { _className = className; _ctorArgs = new object[0]; }

		public void Call(string methodName, params object[] args) { AndroidDevice.Answer(this, methodName, args, false); }
		public T Call<T>(string methodName, params object[] args) { return AndroidDevice.Convert<T>(AndroidDevice.Answer(this, methodName, args, false)); }
		public void CallStatic(string methodName, params object[] args) { AndroidDevice.Answer(this, methodName, args, true); }
		public T CallStatic<T>(string methodName, params object[] args) { return AndroidDevice.Convert<T>(AndroidDevice.Answer(this, methodName, args, true)); }
		public T Get<T>(string fieldName) { return AndroidDevice.Convert<T>(AndroidDevice.Field(this, fieldName)); }
		public T GetStatic<T>(string fieldName) { return AndroidDevice.Convert<T>(AndroidDevice.Field(this, fieldName)); }
		public void Set<T>(string fieldName, T val) { AndroidDevice.Record(_className, "set " + fieldName, new object[] { val }); }
		public void SetStatic<T>(string fieldName, T val) { AndroidDevice.Record(_className, "set " + fieldName, new object[] { val }); }
		public string GetClassName() { return _className; }
		public virtual void Dispose() { }
		public override string ToString() { return _value != null ? _value.ToString() : _className; }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className, true) { }
	}

	/// <summary>The device on the other side of the Java bridge.</summary>
	public static class AndroidDevice
	{
		static readonly List<string> _calls = new List<string>();
		static readonly List<string> _notifications = new List<string>();
		static int _nextNotification = 1;

		/// <summary>Every Java call the game made, "class.method(args)".</summary>
		public static IList<string> Calls { get { lock (_calls) return _calls.ToList(); } }
		/// <summary>The local notifications scheduled and not cancelled: "id|seconds|title|subtitle|body|tag|broadcastId".</summary>
		public static IList<string> ScheduledNotifications { get { lock (_notifications) return _notifications.ToList(); } }
		/// <summary>Push registration state ("registered", "unregistered" or "").</summary>
		public static string PushRegistration { get; private set; } = "";

		static bool _billingPaid;
		static string[] _billingCallback;
		static readonly List<string> _ownedPurchases = new List<string>();

		/// <summary>
		/// Whether the device's billing service pays: false (unpaid, billing not supported) unless a
		/// test sets it. Setting it tells the billing plug-in's callback, as the service does when it
		/// connects or goes away.
		/// </summary>
		public static bool BillingPaid
		{
			get { return _billingPaid; }
			set
			{
				_billingPaid = value;
				if (_billingCallback != null) SendBilling(value ? "billingSupported" : "billingNotSupported", "");
			}
		}
		/// <summary>Receipts of purchases paid and not consumed yet.</summary>
		public static IList<string> OwnedPurchases { get { lock (_ownedPurchases) return _ownedPurchases.ToList(); } }

		static string DeviceDir { get { string d = Path.Combine(Application.persistentDataPath, "device"); Directory.CreateDirectory(d); return d; } }

		internal static void Record(string cls, string method, object[] args)
		{
			string line = cls + "." + method + "(" + string.Join(", ", (args ?? new object[0]).Select(a => a == null ? "null" : a.ToString())) + ")";
			lock (_calls) _calls.Add(line);
		}

		internal static object Field(AndroidJavaObject o, string field)
		{
			Record(o._className, "get " + field, null);
			switch (o._className + "." + field)
			{
				case "com.unity3d.player.UnityPlayer.currentActivity": return new AndroidJavaObject("android.app.Activity", true);
				case "android.os.Build$VERSION.SDK_INT": return 24;
				case "android.os.Build$VERSION.RELEASE": return "7.0";
			}
			return null;
		}

		internal static object Answer(AndroidJavaObject o, string method, object[] args, bool isStatic)
		{
			args = args ?? new object[0];
			Record(o._className, method, args);
			string cls = o._className;
			int dot = cls.LastIndexOf('.');
			string shortName = dot < 0 ? cls : cls.Substring(dot + 1);
			switch (shortName + "." + method)
			{
				case "Activity.getApplicationContext": return new AndroidJavaObject("android.content.Context", true);
				case "Activity.runOnUiThread":
					AndroidJavaRunnable r = args.Length > 0 ? args[0] as AndroidJavaRunnable : null;
					if (r != null) r();
					return null;

				case "DataPathUtil.GetExternalStoragePath":
				case "DataPathUtil.GetInternalStoragePath": return Application.persistentDataPath;
				case "LocaleIDPlugin.getLocaleString": return "en_US";

				case "StorageSpaceUtil.GetKeyChainValue": return Keychain.Get(Arg(args, 1));
				case "StorageSpaceUtil.SetKeyChainValue": Keychain.Set(Arg(args, 1), Arg(args, 2)); return null;
				case "StorageSpaceUtil.DeleteKeyChainValue": Keychain.Set(Arg(args, 1), null); return null;
				case "StorageSpaceUtil.GetFreeSpace":
					try { return new DriveInfo(Path.GetPathRoot(Path.GetFullPath(Application.persistentDataPath))).AvailableFreeSpace; }
					catch (Exception) { return 0L; }
				case "StorageSpaceUtil.HasExternalStorage": return false;

				case "OpenGLESExtUtil.SupportsTextureFormat": return true;
				case "DeviceUtil.DeviceIdentifier": return SystemInfo.deviceUniqueIdentifier;
				case "DeviceUtil.GetDeviceCodeName": return "generic";
				// the area of the device's time zone id ("Europe/Berlin": "Europe"), as the device reads its region
				case "DeviceUtil.GetUserContinent": return TimeZoneInfo.Local.Id.Split('/')[0];
				case "TestJB.isDeviceJacked": return false;
				case "TalraTecTracker.GetUserID":
					{
						string key = "TalraTecTracker_" + Arg(args, 1);
						string id = Keychain.Get(key);
						if (string.IsNullOrEmpty(id)) { id = Guid.NewGuid().ToString("N"); Keychain.Set(key, id); }
						return id;
					}

				// billing: answers through the callback named at init; nothing is paid unless BillingPaid is set
				case "IabPlugin.init":
					_billingCallback = new[] { Arg(args, 1), Arg(args, 2) };
					SendBilling(_billingPaid ? "billingSupported" : "billingNotSupported", "");
					return null;
				case "IabPlugin.areInAppPurchasesSupported":
				case "IabPlugin.areSubscriptionsSupported": return _billingPaid;
				case "IabPlugin.queryInventory":
					if (!_billingPaid) { SendBilling("queryInventoryFailed", ""); return null; }
					// the products asked for, unpriced: no store console sets prices on this machine
					SendBilling("queryInventorySucceeded", "[" + string.Join(",", (Arg(args, 0) ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
						.Select(sku => "{\"productId\":\"" + sku + "\",\"type\":\"inapp\",\"title\":\"" + sku + "\",\"description\":\"\",\"price\":\"\",\"price_currency_code\":\"\",\"price_amount_micros\":0}")) + "]");
					return null;
				case "IabPlugin.purchaseProduct":
					if (!_billingPaid) { SendBilling("purchaseFailed", ""); return null; }
					{
						// a receipt in the billing service's form: the order, the product, the payload the game sent
						string token = Guid.NewGuid().ToString("N");
						string receipt = "{\"orderId\":\"GPA." + token.Substring(0, 16) + "\",\"packageName\":\"com.mivalin.xenon\",\"productId\":\"" + Arg(args, 0)
							+ "\",\"purchaseTime\":" + DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + ",\"purchaseState\":0,\"developerPayload\":\"" + Arg(args, 1) + "\",\"purchaseToken\":\"" + token + "\"}";
						lock (_ownedPurchases) _ownedPurchases.Add(receipt);
						SendBilling("purchaseSucceeded", "{\"purchaseData\":" + Quote(receipt) + ",\"signature\":\"\"}");
						return null;
					}
				case "IabPlugin.consumeProduct":
					lock (_ownedPurchases) _ownedPurchases.Remove(Arg(args, 0));
					return null;

				// push: registration is answered locally through the callback object the plug-in was made with
				case "GcmPlugin.register":
					PushRegistration = "registered";
					SendToUnity(Arg(o._ctorArgs, 0), Arg(o._ctorArgs, 1), "{\"success\":\"true\",\"token\":\"" + Keychain.PushToken() + "\"}");
					return null;
				case "GcmPlugin.unRegister": PushRegistration = "unregistered"; return null;

				// local notifications: kept in a list (and a file) instead of the system tray
				case "LocalNotificationsPlugin.scheduleLocalNotification":
					{
						string id;
						lock (_notifications)
						{
							id = (_nextNotification++).ToString();
							_notifications.Add(id + "|" + string.Join("|", args.Select(a => a == null ? "" : a.ToString())));
						}
						SaveNotifications();
						return id;
					}
				case "LocalNotificationsPlugin.cancelNotification":
					// by the id the plug-in returned, or by the tag the notification was scheduled with
					lock (_notifications) _notifications.RemoveAll(n => n.StartsWith(Arg(args, 0) + "|", StringComparison.Ordinal) || n.Split('|')[5] == Arg(args, 0));
					SaveNotifications();
					return null;
				case "LocalNotificationsPlugin.cancelAllNotifications":
					lock (_notifications) _notifications.Clear();
					SaveNotifications();
					return null;
			}
			return null;
		}

		/// <summary>A billing answer, {"event", "data" (text)}, to the callback named at init.</summary>
		static void SendBilling(string evt, string data)
		{
			if (_billingCallback != null) SendToUnity(_billingCallback[0], _billingCallback[1], "{\"event\":\"" + evt + "\",\"data\":" + Quote(data) + "}");
		}

		static string Quote(string text)
		{
			return "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
		}

		static string Arg(object[] args, int i) { return args != null && i < args.Length && args[i] != null ? args[i].ToString() : null; }

		static void SaveNotifications()
		{
			lock (_notifications) File.WriteAllLines(Path.Combine(DeviceDir, "notifications.txt"), _notifications);
		}

		/// <summary>A message from the Java side: delivered to the named object on the next frame.</summary>
		static void SendToUnity(string objectName, string method, string message)
		{
			if (string.IsNullOrEmpty(objectName) || string.IsNullOrEmpty(method)) return;
			FrameLoop.AtFrameStart(() =>
			{
				GameObject go = GameObject.Find(objectName);
				if (!(go is null)) go.SendMessage(method, message, SendMessageOptions.DontRequireReceiver);
			});
		}

		internal static T Convert<T>(object v)
		{
			if (v == null) return default(T);
			if (v is T) return (T)v;
			try { return (T)System.Convert.ChangeType(v, typeof(T), System.Globalization.CultureInfo.InvariantCulture); }
			catch (Exception) { return default(T); }
		}

		/// <summary>The keychain: values kept in a file of the run folder.</summary>
		static class Keychain
		{
			static string FilePath { get { return Path.Combine(DeviceDir, "keychain.txt"); } }
			static Dictionary<string, string> Load()
			{
				Dictionary<string, string> d = new Dictionary<string, string>();
				if (File.Exists(FilePath))
					foreach (string line in File.ReadAllLines(FilePath))
					{
						string[] p = line.Split(' ');
						if (p.Length == 2) d[Encoding.UTF8.GetString(System.Convert.FromBase64String(p[0]))] = Encoding.UTF8.GetString(System.Convert.FromBase64String(p[1]));
					}
				return d;
			}
			internal static string Get(string key)
			{
				lock (typeof(Keychain)) { string v; return key != null && Load().TryGetValue(key, out v) ? v : null; }
			}
			internal static void Set(string key, string value)
			{
				if (key == null) return;
				lock (typeof(Keychain))
				{
					Dictionary<string, string> d = Load();
					if (value == null) d.Remove(key); else d[key] = value;
					File.WriteAllLines(FilePath, d.Select(kv => System.Convert.ToBase64String(Encoding.UTF8.GetBytes(kv.Key)) + " " + System.Convert.ToBase64String(Encoding.UTF8.GetBytes(kv.Value))));
				}
			}
			internal static string PushToken()
			{
				string t = Get("push.token");
				if (string.IsNullOrEmpty(t)) { t = "local-" + Guid.NewGuid().ToString("N"); Set("push.token", t); }
				return t;
			}
		}
	}
}
