// Stand-in for the Unity engine (UnityEngine.Application and its enums): the device is an Android phone; paths point at the checkout's 002_TELNOREN and a run folder.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
	public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German,
		Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian,
		SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown,
		Hungarian = Hugarian
	}
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		/// <summary>Raised for every Debug message.</summary>
		public static event LogCallback logMessageReceived;
		[ThreadStatic] static bool _inLogCallback;
		/// <summary>A message logged by a log handler itself is not handed to the handlers again.</summary>
		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			LogCallback cb = logMessageReceived;
			if (cb == null || _inLogCallback) return;
			_inLogCallback = true;
			try { cb(condition, stackTrace, type); }
			catch (Exception e) { Console.Error.WriteLine("EXCEPTION in log handler: " + e); }
			finally { _inLogCallback = false; }
		}

		static string _dataPath, _persistentPath;

		/// <summary>The 002_TELNOREN folder of the checkout: the first folder holding it, going up from the current folder or the program's folder.</summary>
		public static string dataPath
		{
			get
			{
				if (_dataPath != null) return _dataPath;
				foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
					for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
						if (Directory.Exists(Path.Combine(d.FullName, "002_TELNOREN")))
							return _dataPath = Path.Combine(d.FullName, "002_TELNOREN");
				return _dataPath = Path.Combine(Directory.GetCurrentDirectory(), "002_TELNOREN");
			}
		}
		public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }

		/// <summary>The run's folder: GAME_PERSISTENT_PATH, or a temporary folder of this run.</summary>
		public static string persistentDataPath
		{
			get
			{
				if (_persistentPath != null) return _persistentPath;
				string p = Environment.GetEnvironmentVariable("GAME_PERSISTENT_PATH");
				if (string.IsNullOrEmpty(p)) p = Path.Combine(Path.GetTempPath(), "game-run-" + Environment.ProcessId);
				Directory.CreateDirectory(p);
				return _persistentPath = p;
			}
		}
		public static string temporaryCachePath
		{
			get { string p = Path.Combine(persistentDataPath, "cache"); Directory.CreateDirectory(p); return p; }
		}

		/// <summary>
		/// These values are fixed: platform is always Android, isEditor false and systemLanguage
		/// English, whereas Unity reports the device and settings it actually runs with.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static bool isMobilePlatform { get { return true; } }
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static int targetFrameRate { get; set; } = 30;
		public static bool runInBackground { get; set; }
		public static string version { get; set; } = "1.0.0";
		public static string unityVersion { get { return "5.3.4f1"; } }
		public static string identifier { get; set; } = "com.example.game";
		public static string bundleIdentifier { get { return identifier; } }

		/// <summary>Opened URLs are recorded, not opened.</summary>
		public static readonly System.Collections.Generic.List<string> OpenedUrls = new System.Collections.Generic.List<string>();
		public static void OpenURL(string url) { OpenedUrls.Add(url); Debug.Log("OpenURL " + url); }

		/// <summary>
		/// Unity closes the player after OnApplicationQuit. This only sends that message to the
		/// live behaviours and sets FrameLoop.QuitRequested, and nothing here ends the process.
		/// </summary>
		public static void Quit()
		{
			foreach (MonoBehaviour b in Lifecycle._live.ToArray())
				if (Object.IsAlive(b)) Messages.CallReturning(b, "OnApplicationQuit", null, false);
			FrameLoop.QuitRequested = true;
		}
	}

	public static class Debug
	{
		/// <summary>
		/// Always true in this stub. Unity returns true only in the editor and in development
		/// builds.
		/// </summary>
		public static bool isDebugBuild { get { return true; } }

		static void Write(LogType type, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			string prefix = type == LogType.Log ? "" : type.ToString().ToUpperInvariant() + ": ";
			TextWriter w = type == LogType.Log ? Console.Out : Console.Error;
			lock (typeof(Debug)) w.WriteLine(prefix + text);
			Application.RaiseLog(text, type == LogType.Exception || type == LogType.Error ? Environment.StackTrace : "", type);
		}

		public static void Log(object message) { Write(LogType.Log, message); }
		/// <summary>
		/// Every overload that takes a context object ignores it. Unity uses it to link the message
		/// to that object in the editor.
		/// </summary>
		public static void Log(object message, Object context) { Write(LogType.Log, message); }
		public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
		public static void LogWarning(object message) { Write(LogType.Warning, message); }
		public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
		public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }
		public static void LogError(object message) { Write(LogType.Error, message); }
		public static void LogError(object message, Object context) { Write(LogType.Error, message); }
		public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }
		public static void LogException(Exception exception)
		{
			string text = exception.GetType().Name + ": " + exception.Message;
			lock (typeof(Debug)) Console.Error.WriteLine("EXCEPTION: " + exception);
			Application.RaiseLog(text, exception.StackTrace ?? "", LogType.Exception);
		}
		public static void LogException(Exception exception, Object context) { LogException(exception); }
		public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
		public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }
		public static void Assert(bool condition, string message) { if (!condition) Write(LogType.Assert, message); }
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
		public static void Break() { }
	}
}
