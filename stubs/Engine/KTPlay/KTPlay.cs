// Stand-in for the KTPlay community SDK's main entry point (global class KTPlay).
// No community window exists here: Init marks the SDK enabled and reports it available through the
// availability callback; Show and Dismiss run the window's appear/disappear and sound callbacks as a
// window opening and closing would. Every setting the game sends is kept so it can be read back.
using System.Collections.Generic;

public class KTPlay
{
	public delegate void KTPlayDelegate();
	public delegate void KTPlayAvailabilityChangedDelegate(bool isEnabled);
	public delegate void KTPlayActivityStatusDelegate(bool hasActivityStatus);
	public delegate void KTPlayDeepLinkDelegate(string deepLinkId);

	private static KTPlay _instance;

	private static KTPlayAvailabilityChangedDelegate _availabilityChanged;
	private static KTPlayActivityStatusDelegate _activityStatusChanged;
	private static KTPlayDeepLinkDelegate _deepLink;
	private static KTPlayDelegate _viewDidAppear;
	private static KTPlayDelegate _viewDidDisappear;
	private static KTPlayDelegate _soundStart;
	private static KTPlayDelegate _soundStop;

	private static bool _enabled;
	private static bool _windowShown;

	/// <summary>The app key and secret the game initialised the SDK with.</summary>
	public static string AppKey { get; private set; }
	public static string AppSecret { get; private set; }
	/// <summary>Language settings last sent through SetLanguage.</summary>
	public static string Language { get; private set; }
	public static string FallbackLanguage { get; private set; }
	/// <summary>Whether in-game message popups were switched on.</summary>
	public static bool NotificationEnabled { get; private set; }
	/// <summary>Whether the community window is open.</summary>
	public static bool IsShowing { get { return _windowShown; } }
	/// <summary>Every call the game made, in order, with its arguments.</summary>
	public static readonly List<string> Calls = new List<string>();

	public static KTPlay GetInstance()
	{
		if (_instance == null)
		{
			_instance = new KTPlay();
		}
		return _instance;
	}

	public void Init(string appKey, string appSecret)
	{
		AppKey = appKey;
		AppSecret = appSecret;
		Calls.Add("Init " + appKey);
		_enabled = true;
		if (_availabilityChanged != null)
		{
			_availabilityChanged(true);
		}
	}

	public static bool IsEnabled()
	{
		return _enabled;
	}

	public static void Show()
	{
		Calls.Add("Show");
		if (!_enabled || _windowShown)
		{
			return;
		}
		_windowShown = true;
		if (_soundStart != null)
		{
			_soundStart();
		}
		if (_viewDidAppear != null)
		{
			_viewDidAppear();
		}
	}

	public static void Dismiss()
	{
		Calls.Add("Dismiss");
		if (!_windowShown)
		{
			return;
		}
		_windowShown = false;
		if (_soundStop != null)
		{
			_soundStop();
		}
		if (_viewDidDisappear != null)
		{
			_viewDidDisappear();
		}
	}

	public static void SetLanguage(string preferredLanguage, string alternateLanguage)
	{
		Language = preferredLanguage;
		FallbackLanguage = alternateLanguage;
		Calls.Add("SetLanguage " + preferredLanguage + " " + alternateLanguage);
	}

	public static void SetNotificationEnabled(bool enabled)
	{
		NotificationEnabled = enabled;
		Calls.Add("SetNotificationEnabled " + enabled);
	}

	public static void SetAvailabilityChangedDelegate(KTPlayAvailabilityChangedDelegate callback)
	{
		_availabilityChanged = callback;
	}

	public static void SetActivityStatusChangedDelegate(KTPlayActivityStatusDelegate callback)
	{
		_activityStatusChanged = callback;
	}

	public static void SetDeepLinkDelegate(KTPlayDeepLinkDelegate callback)
	{
		_deepLink = callback;
	}

	public static void SetViewDidAppearDelegate(KTPlayDelegate callback)
	{
		_viewDidAppear = callback;
	}

	public static void SetViewDidDisappearDelegate(KTPlayDelegate callback)
	{
		_viewDidDisappear = callback;
	}

	public static void SetSoundStartDelegate(KTPlayDelegate callback)
	{
		_soundStart = callback;
	}

	public static void SetSoundStopDelegate(KTPlayDelegate callback)
	{
		_soundStop = callback;
	}
}
