/*
 * Connects the game to the KTPlay SDK and turns SDK callbacks into queued ObjectEvents and
 * tracking calls. Setup stores the collaborators, seeds the default deeplink formats and registers
 * the SDK delegates for availability, activity status, sound, window appear/disappear and
 * deeplinks. ReloadData then loads the JSON config asynchronously. Its callback runs Load and
 * marks the config as loaded even when parsing fails, then calls InitializeKTPlay, which picks the
 * app key by language and starts the SDK. Login is a separate call, and KTPlayAvailable gates
 * ShowKTPlayWindow on the profile, SDK, login, config, level and enabled flag together.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class KTPlayManager
{
	/// <summary>
	/// These strings are both the names of events queued on EventManager and the event and action
	/// names passed to TrackKTEvent, so renaming a value changes what listeners and tracking
	/// receive.
	/// </summary>
	public const string KTPLAY_LOGGEDIN_STATUS_CHANGED = "KTPLAY_LOGGEDIN_STATUS_CHANGED";
	public const string KTPLAY_VISIBILITY_CHANGED = "KTPLAY_VISIBILITY_CHANGED";
	public const string KTPLAY_SDK_AVAILABILITY_CHANGED = "KTPLAY_SDK_AVAILABILITY_CHANGED";
	public const string KTPLAY_MESSAGE_RECEIVED = "KTPLAY_MESSAGE_RECEIVED";
	public const string KTPLAY_DEEPLINK_REQUESTED = "KTPLAY_DEEPLINK_REQUESTED";
	public const string KTPLAY_EVENT = "KTPLAY_EVENT";
	public const string KTPLAY_LOGIN_SUCCESS = "KTPLAY_LOGIN_SUCCESS";
	public const string KTPLAY_LOGIN_FAIL = "KTPLAY_LOGIN_FAIL";
	public const string KTPLAY_SET_NICKNAME_SUCCESS = "KTPLAY_SET_NICKNAME_SUCCESS";
	public const string KTPLAY_SET_NICKNAME_FAIL = "KTPLAY_SET_NICKNAME_FAIL";
	public const string KTPLAY_WINDOW_OPENED = "KTPLAY_WINDOW_OPENED";
	public const string KTPLAY_WINDOW_CLOSED = "KTPLAY_WINDOW_CLOSED";
	public const string KTPLAY_MESSAGE_NOTIFICATION_RECEIVED = "KTPLAY_MESSAGE_NOTIFICATION_RECEIVED";
	public const string KTPLAY_DEEPLINK_ACTION = "KTPLAY_DEEPLINK_ACTION";

	private EventManager _eventManager;
	private MusicManager _musicManager;
	private SoundManager _soundManager;
	private AssetManager _dataManager;
	private TrackingManager _trackingManager;
	private Profile _profile;

	private KTUser _ktPlayUser;
	/// <summary>
	/// Set only when ShowKTPlayWindow actually shows the window, and reported with both the opened
	/// and closed tracking events until the next show.
	/// </summary>
	private string _ktplayAccessSource = string.Empty;
	/// <summary>
	/// Audio settings captured when the SDK's sound-start delegate fires and written back when its
	/// sound-stop delegate fires.
	/// </summary>
	private bool _previousMusicEnabledValue;
	private bool _previousSoundEnabledValue;
	/// <summary>
	/// Only ever 0 or 1: set to 1 on a positive activity status, and set to 0 during setup and
	/// whenever the window appears or disappears.
	/// </summary>
	private int _ktplayPendingMessagesCount;
	/// <summary>
	/// Minimum profile level for KTPlayAvailable; config key KTPlayAccessibleAtLevel can override
	/// it.
	/// </summary>
	private int _ktPlayAvailableAtLevel = 1;  

	/// <summary>
	/// Set inside the load callback whether or not parsing succeeded; once true, ReloadData does
	/// nothing.
	/// </summary>
	private bool _ktplayConfigDataLoaded;
	private bool _ktplayInitialized;
	/// <summary>
	/// Starts false and only Load can make it true; a failed login sets it false again, so
	/// KTPlayAvailable stays false until config enables it.
	/// </summary>
	private bool _ktPlayEnabled;
	private bool _showKTPlayMessagePopup;

	private Dictionary<string, string> _ktPlayDeeplinkMappings;
	private Dictionary<string, KTPlayAppConfig> _ktPlayLanguageToAppMappings;

	/// <summary>
	/// Fallback key for the app-config lookup in InitializeKTPlay and the fallback passed to
	/// KTPlay.SetLanguage.
	/// </summary>
	private string _ktPlayDefaultLanguage = "en-US";

	/// <summary>
	/// These placeholders reach Init only if no language mapping, including the default language,
	/// is found.
	/// </summary>
	private string _ktPlayAppSecret   = "YOUR_KTPLAY_APP_SECRET";
	private string _ktPlayAppKey      = "YOUR_KTPLAY_APP_KEY";

	/// <summary>
	/// Must run before ReloadData. Load calls Clear on the deeplink map created here, and
	/// ReloadData uses _dataManager.
	/// </summary>
	public void Setup(EventManager eventManager, MusicManager musicManager, SoundManager soundManager, AssetManager dataManager, TrackingManager trackingManager, Profile profile)
	{
		_eventManager = eventManager;
		_musicManager = musicManager;
		_soundManager = soundManager;
		_dataManager = dataManager;
		_trackingManager = trackingManager;
		_profile = profile;
		_ktPlayDeeplinkMappings = new Dictionary<string, string>();
		InitDefaultDeeplinkMappings();
		// Stays empty until Load fills it; if the config never parses, InitializeKTPlay falls back
		// to the placeholder key and secret.
		_ktPlayLanguageToAppMappings = new Dictionary<string, KTPlayAppConfig>();

		RegisterAvailabilityHandler();
		RegisterKTPlayMessageHandler();
		RegisterAudioEventHandler();
		RegisterPauseResumeHandler();
		RegisterDeeplinkHandler();
	}

	/// <summary>
	/// The loaded flag is set only inside the callback, so a second call made before the first load
	/// finishes starts another load.
	/// </summary>
	public void ReloadData()
	{
		if (_ktplayConfigDataLoaded) return;

		var KTPlayConfigLoadHandler = new System.Action<AssetHandle<TextAsset>, object>((AssetHandle<TextAsset> assetHandle, object param) =>
			{
				try
				{
					// Exceptions from parsing or from Load are caught and logged, and the callback
					// carries on.
					Json.Value data = Json.Parser.Parse(assetHandle.asset.text);
					Load(data);
				}
				catch (Exception e)
				{
					LoggingManager.LogError("Unable to load data from source file " + Files.ktPlayConfigFile + ": " + e.Message);
				}
				// Release, the loaded flag and SDK init run even after a parse failure, so the SDK
				// then starts with the placeholder or previously held settings.
				assetHandle.Release();
				_ktplayConfigDataLoaded = true;

				InitializeKTPlay();
			});

		_dataManager.LoadAssetAsync(Files.ktPlayConfigFile, KTPlayConfigLoadHandler);
	}

	public bool KTPlayAvailable()
	{
		// All six conditions must hold. ProfileData is null-checked before Level is read. For
		// example, Level 0 against the default threshold of 1 gives false.
		if (_profile.ProfileData != null &&
			KTPlay.IsEnabled() && 
			IsLoggedIn() && 
			_ktplayConfigDataLoaded && 
			_profile.ProfileData.Level >= _ktPlayAvailableAtLevel &&
			_ktPlayEnabled)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// The outcome arrives asynchronously in the delegate. On success it stores the user, tracks
	/// the login, renames the KTPlay profile when its nickname differs from userName, and sets the
	/// language. On failure it tracks the error code and description and disables KTPlay.
	/// </summary>
	public void Login(string accountId, string userName)
	{
		bool loggedInSuccessfully = false;

		KTAccountManager.LoginWithGameUser(
			accountId,
			new KTAccountManager.KTLoginWithGameUserDelegate((KTUser user, KTError error) => {
					if (error == null)
					{
						_ktPlayUser = user;
						loggedInSuccessfully = true;
						_trackingManager.TrackKTEvent(KTPLAY_EVENT, KTPLAY_LOGIN_SUCCESS, user.loginType, user.userId);

						if (user.nickname != userName)
						{
							SetKTPlayNickname(userName);
						}
						SetKTPlayLanguage(UnityEngine.Application.systemLanguage.ToString());
					}
					else
					{
						_trackingManager.TrackKTEvent(KTPLAY_EVENT, KTPLAY_LOGIN_FAIL, error.code + ":" + error.description, accountId);
						_ktPlayEnabled = false;
					}

					// always notify results
					_eventManager.QueueEvent(new ObjectEvent(KTPLAY_LOGGEDIN_STATUS_CHANGED, loggedInSuccessfully));
				}));
	}

	public void ShowKTPlayWindow(string ktPlaySource)
	{
		if (KTPlayAvailable())
		{
			// The source is recorded only when the window is actually shown, so the window-opened
			// and window-closed tracking reports the caller that opened it.
			_ktplayAccessSource = ktPlaySource;
			KTPlay.Show();
		}
	}

	public void HideKTPlayWindow()
	{
		KTPlay.Dismiss();
	}

	public bool IsLoggedIn()
	{
		return KTAccountManager.isLoggedIn();
	}

	public string GetKTPlayID()
	{
		// _ktPlayUser is assigned only by a successful Login callback.
		return _ktPlayUser.userId;
	}

	public int GetKTPlayMessageCount()
	{
		return _ktplayPendingMessagesCount;
	}

	private void InitializeKTPlay()
	{
		// standard init
		KTPlayAppConfig appConfig;
		// The lookup key is the SystemLanguage enum name from ToString. If it misses, the
		// default-language key is tried. For example, French with only an "en-US" entry uses the
		// en-US config. Only the Android key and secret are read.
		if (!_ktPlayLanguageToAppMappings.TryGetValue(UnityEngine.Application.systemLanguage.ToString(), out appConfig))
		{
			_ktPlayLanguageToAppMappings.TryGetValue(_ktPlayDefaultLanguage, out appConfig);
		}

		if (appConfig != null)
		{
			_ktPlayAppKey = appConfig.AndroidAppKey;
			_ktPlayAppSecret = appConfig.AndroidAppSecret;

			LoggingManager.Log(string.Format("InitializeKTPlay: appKey={0}",
				_ktPlayAppKey));
		}
		
		KTPlay.GetInstance().Init(_ktPlayAppKey, _ktPlayAppSecret);

		KTPlay.SetNotificationEnabled(_showKTPlayMessagePopup);
		// The login-status delegate is registered here, after Init, rather than in Setup with the
		// other delegates.
		RegisterLoginStatusChangeHandler();

		_ktplayInitialized = true;

		// signal the start of KTSDK service
		_eventManager.QueueEvent(new ObjectEvent(KTPLAY_SDK_AVAILABILITY_CHANGED, true));
	}

	/// <summary>
	/// Formats keyed by the first colon-separated part of a deeplink ID, with {0} and {1} filled by
	/// HandleDeeplink. A successful Load replaces this whole map.
	/// </summary>
	private void InitDefaultDeeplinkMappings()
	{
		_ktPlayDeeplinkMappings.Add("wt", "galtero://watchtower?room={0}");
		_ktPlayDeeplinkMappings.Add("s" , "galtero://watchtower?room=store&tab={0}");
		_ktPlayDeeplinkMappings.Add("sp", "galtero://watchtower?room=store&tab={0}&product={1}");
		_ktPlayDeeplinkMappings.Add("le", "galtero://liveEvent?campaignId={0}&mapId={1}");
	}

	private void SetKTPlayNickname(string nickName)
	{
		// Only the nickname is supplied, with null and 0 for the other arguments; the delegate
		// just tracks success or failure.
		KTAccountManager.UpdateProfile(
			nickName, 
			null,
			0, 
			new KTAccountManager.KTUpdateProfileDelegate((bool isSuccess, KTUser user, KTError error) => {
			if (isSuccess)
			{
				_trackingManager.TrackKTEvent(KTPLAY_EVENT, KTPLAY_SET_NICKNAME_SUCCESS, nickName);
			}
			else
			{
				_trackingManager.TrackKTEvent(KTPLAY_EVENT, KTPLAY_SET_NICKNAME_FAIL, nickName);
			}
		}));
	}

	private void SetKTPlayLanguage(string languageCode)
	{
		KTPlay.SetLanguage(languageCode, _ktPlayDefaultLanguage);
	}

	private void Load(Json.Value json)
	{
		// Each key overrides the current value only when present in the config; otherwise the
		// existing or default value stays.
		_ktPlayEnabled = !json["KTPlayEnabled_Android"].IsEmpty ? json["KTPlayEnabled_Android"].AsBoolean : _ktPlayEnabled;
		_showKTPlayMessagePopup = !json["KTPlayMessagePopup"].IsEmpty ? json["KTPlayMessagePopup"].AsBoolean : _showKTPlayMessagePopup;
		_ktPlayAvailableAtLevel = !json["KTPlayAccessibleAtLevel"].IsEmpty ? json["KTPlayAccessibleAtLevel"].AsInt : _ktPlayAvailableAtLevel;
		_ktPlayDefaultLanguage = !json["KTPlayDefaultLanguage"].IsEmpty ? json["KTPlayDefaultLanguage"].AsString : _ktPlayDefaultLanguage;

		_ktPlayDeeplinkMappings.Clear();
		// The map is replaced by the converter's result for DeepLinkMappings, so the defaults no
		// longer apply, and config keys must match the command prefixes HandleDeeplink switches
		// on.
		_ktPlayDeeplinkMappings = Json.Converter.AsObjectDictionary(json["DeepLinkMappings"], Json.Converter.AsString);
		_ktPlayLanguageToAppMappings = Json.Converter.AsObjectDictionary(json["LanguageToAppMappings"], KTPlayAppConfig.Parse);
	}

	private void HandleDeeplink(string deeplinkID)
	{
		LoggingManager.Log("KTPlayManager.HandleDeeplink(" + deeplinkID + ")");
		
		// The ID is split on ':'. The first part picks the format, "wt" and "s" use one more part,
		// and "sp" and "le" use two. For example, "sp:gems:pack1" fills the "sp" format with
		// {0}=gems and {1}=pack1. An ID with fewer parts than its case reads makes the array index
		// throw. An unknown prefix produces nothing.
		string[] deeplinkParams = deeplinkID.Split(new char[] {':'});
		string deeplinkCommand = string.Empty;
		string deeplinkFormat = string.Empty;

		switch (deeplinkParams[0])
		{
			case "wt" : 
				_ktPlayDeeplinkMappings.TryGetValue(deeplinkParams[0], out deeplinkFormat);
				if (!string.IsNullOrEmpty(deeplinkFormat))
				{
					deeplinkCommand = string.Format(deeplinkFormat, deeplinkParams[1]);
				}
				break;
			case "s" : 
				_ktPlayDeeplinkMappings.TryGetValue(deeplinkParams[0], out deeplinkFormat);
				if (!string.IsNullOrEmpty(deeplinkFormat))
				{
					deeplinkCommand = string.Format(deeplinkFormat, deeplinkParams[1]);
				}
				break;
			case "sp" : 
				_ktPlayDeeplinkMappings.TryGetValue(deeplinkParams[0], out deeplinkFormat);
				if (!string.IsNullOrEmpty(deeplinkFormat))
				{
					deeplinkCommand = string.Format(deeplinkFormat, deeplinkParams[1], deeplinkParams[2]);
				}
				break;
			case "le" : 
				_ktPlayDeeplinkMappings.TryGetValue(deeplinkParams[0], out deeplinkFormat);
				if (!string.IsNullOrEmpty(deeplinkFormat))
				{
					deeplinkCommand = string.Format(deeplinkFormat, deeplinkParams[1], deeplinkParams[2]);
				}
				break;
			default :
				break;
		}

		// The event is queued and tracked only when a command string was built.
		if (!string.IsNullOrEmpty(deeplinkCommand))
		{
			_eventManager.QueueEvent(new ObjectEvent(KTPLAY_DEEPLINK_REQUESTED, deeplinkCommand));
			_trackingManager.TrackKTEvent(KTPLAY_EVENT, KTPLAY_DEEPLINK_ACTION, deeplinkCommand);
		}
	}

	private void RegisterAvailabilityHandler()
	{
		LoggingManager.Log("KTPlayManager.RegisterAvailabilityHandler()");
		KTPlay.SetAvailabilityChangedDelegate(new KTPlay.KTPlayAvailabilityChangedDelegate((isEnabled) => {

			// On loss of availability the window is dismissed before listeners are told.
			if (!isEnabled)
			{
				KTPlay.Dismiss();
			}

			LoggingManager.Log("KTPlayManager.SetAvailabilityChangedDelegate(" + isEnabled + ")");
				
			_eventManager.QueueEvent(new ObjectEvent(KTPLAY_SDK_AVAILABILITY_CHANGED, isEnabled));
		}));
	}

	private void RegisterKTPlayMessageHandler()
	{
		LoggingManager.Log("KTPlayManager.RegisterKTPlayMessageHandler()");
		KTPlay.SetActivityStatusChangedDelegate(new KTPlay.KTPlayActivityStatusDelegate((bool hasActivityStatus) => {
			LoggingManager.Log("KTPlayManager.SetActivityStatusChangedDelegate(" + hasActivityStatus + ")");

			// A false status is ignored and does not reset the count.
			if(hasActivityStatus)
			{
				// set to 1 so we don't get different values for android and iOS
				_ktplayPendingMessagesCount = 1;

				_eventManager.QueueEvent(new ObjectEvent(KTPLAY_MESSAGE_RECEIVED, null));
				_trackingManager.TrackKTEvent(KTPLAY_EVENT, KTPLAY_MESSAGE_NOTIFICATION_RECEIVED);
			}
			
		}));
	}

	private void RegisterPauseResumeHandler()
	{
		LoggingManager.Log("KTPlayManager.RegisterPauseResumeHandler()");
		// pause
		_ktplayPendingMessagesCount = 0;
		// On appear it tracks the access source, queues visibility true, then zeroes the count and
		// queues KTPLAY_MESSAGE_RECEIVED with no data. That is the same event a new message
		// raises, so listeners must read GetKTPlayMessageCount to tell the two apart.
		KTPlay.SetViewDidAppearDelegate(new KTPlay.KTPlayDelegate(() => {
			LoggingManager.Log("KTPlayManager.SetViewDidAppearDelegate()");

			_trackingManager.TrackKTEvent(KTPLAY_EVENT, KTPLAY_WINDOW_OPENED, _ktplayAccessSource);

			_eventManager.QueueEvent(new ObjectEvent(KTPLAY_VISIBILITY_CHANGED, true));

			_ktplayPendingMessagesCount = 0;
			_eventManager.QueueEvent(new ObjectEvent(KTPLAY_MESSAGE_RECEIVED, null));
		}));

		// resume
		KTPlay.SetViewDidDisappearDelegate(new KTPlay.KTPlayDelegate(() => {
			LoggingManager.Log("KTPlayManager.SetViewDidDisappearDelegate()");
			_trackingManager.TrackKTEvent(KTPLAY_EVENT, KTPLAY_WINDOW_CLOSED, _ktplayAccessSource);
			
			_eventManager.QueueEvent(new ObjectEvent(KTPLAY_VISIBILITY_CHANGED, false));

			_ktplayPendingMessagesCount = 0;
			_eventManager.QueueEvent(new ObjectEvent(KTPLAY_MESSAGE_RECEIVED, null));
		}));
	}

	private void RegisterAudioEventHandler()
	{
		LoggingManager.Log("KTPlayManager.RegisterAudioEventHandler()");
		// disable music and SFX on KTWindow appear
		KTPlay.SetSoundStartDelegate(new KTPlay.KTPlayDelegate(() => {
			LoggingManager.Log("KTPlayManager.SoundStartDelegate()");

			// Each start overwrites the snapshot, so two starts without a stop would record the
			// already-disabled false values.
			_previousMusicEnabledValue = _musicManager.MusicEnabled;
			_previousSoundEnabledValue = _soundManager.SoundEnabled;
			
			_musicManager.MusicEnabled = false;
			_soundManager.SoundEnabled = false;
		}));

		// restore the value if necessary
		KTPlay.SetSoundStopDelegate(new KTPlay.KTPlayDelegate(() => {
			LoggingManager.Log("KTPlayManager.SoundStopDelegate()");

			// Restores the last snapshot; if stop fires before any start, both fields still hold
			// their default false.
			_musicManager.MusicEnabled = _previousMusicEnabledValue;
			_soundManager.SoundEnabled = _previousSoundEnabledValue;
		}));
	}

	private void RegisterLoginStatusChangeHandler()
	{
		// login status change
		KTAccountManager.SetLoginStatusChangeDelegate(new KTAccountManager.KTLoginStatusChangeDelegate((isLoggedIn, user) => {
			if (!isLoggedIn)
			{
				KTPlay.Dismiss();
			}
		}));
	}

	private void RegisterDeeplinkHandler()
	{
		LoggingManager.Log("KTPlayManager.RegisterDeeplinkHandler()");
		// deeplink invokation
		KTPlay.SetDeepLinkDelegate(new KTPlay.KTPlayDeepLinkDelegate((deeplinkID) => {
			LoggingManager.Log("KTPlayManager.ReceivedDeepLink(" + deeplinkID + ")");
			HandleDeeplink(deeplinkID);
		}));
	}
}
