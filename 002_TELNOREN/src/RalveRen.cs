/*
 * Acts as the game's central application object: it constructs and owns nearly every manager and
 * UI controller and wires them together in a fixed order. OnPreSetup loads the global config,
 * seeds the random generator and resolves the keychain UUIDs; OnSetup then starts networking,
 * registers event and network callbacks, builds the game states and controllers and loads the
 * launch scene. Each frame, OnUpdate refreshes server time and ticks the managers. App-wide events
 * such as pause and resume, server gates, deep links, network errors, account conflicts, low disk
 * space and unhandled exceptions mostly end in a popup followed by a stall, a quit or a Relaunch.
 * OnRestart tears everything down and runs setup again on the same manager instances, recreating
 * only the UI manager, analytics, user acquisition and the controllers.
 */
#define DEBUG

using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;


/// <summary>
/// Listens for events through IEventListener; the registrations are made in OnSetup, and
/// HandleEvent returns false for every event it receives.
/// </summary>
public sealed class RalveRen : BaseApp, IEventListener
{
	#region public static fields

	/// <summary>
	/// Events with this name carry a status string, which HandleEvent copies into
	/// PhaseUpdateString.
	/// </summary>
	public static readonly string phaseStatusUpdateName = "StatusUpdate";

	/// <summary>
	/// Public constant; nothing in this class reads it.
	/// </summary>
	public static readonly string bundlesDir = "Bundles";
	/// <summary>
	/// Triggered once on every resume in OnApplicationPause, after the relaunch decision has been
	/// made, so listeners run even if a relaunch is pending.
	/// </summary>
	public static readonly string ApplicationResumeEventName = "ApplicationResumeEvent";
	/// <summary>
	/// InitialUUID is written only when the keychain has no value for it; CurrentUUID starts equal
	/// to it and can later be replaced by UpdateUUID.
	/// </summary>
	public static readonly string InitialUUID = "Initial.UUID";
	public static readonly string CurrentUUID = "Current.UUID";
	/// <summary>
	/// Keys looked up in the server result passed to GateCheck; the maintenance key takes priority
	/// over the hard and soft gates.
	/// </summary>
	private static readonly string ServerMaintenanceGate = "ServerDown";
	
	public readonly string ServerHardGate = "HardGate";
	public readonly string ServerSoftGate = "SoftGate";
	/// <summary>
	/// Static, so it survives OnRestart; the soft-gate popup is therefore shown at most once per
	/// process, not once per setup.
	/// </summary>
	private static bool _shownSoftgateOnceThisSession = false;
	#endregion

	#region public properties

	/// <summary>
	/// Set true at the start of OnRestart and reset to false partway through OnSetup, so it reads
	/// true only while a restart is tearing down and rebuilding.
	/// </summary>
	public bool IsRestarting { get { return _isRestarting; } }

	#endregion

	#region public static properties

	/// <summary>
	/// Resolved through AppProxy on every access; it returns null when no proxy exists or the proxy
	/// has no app.
	/// </summary>
	public static RalveRen Instance
	{
		get
		{
			var proxy = AppProxy.Instance;
			return proxy != null ? proxy.App : null;
		}
	}

	#endregion

	#region public override properties

	public override string AppName { get { return "DCU"; } }

	#endregion

	#region public properties

	/// <summary>
	/// Reset to false in every OnSetup, including the one run by OnRestart.
	/// </summary>
	public bool HasGottenThroughLoad { get; set; }
	#region manager and controller accessors

	public UIManager GetUIManager() { return _uiManager; }
	public BadgeManager GetBadgeManager() { return _badgeManager; }

	public TrackingManager GetTrackingManager()
	{
		// Asserts rather than lazily creating the manager, because the field is assigned once at
		// construction and never replaced.
		DebugUtils.Assert(_trackingManager != null, "Tracking manager is null, somehow");
		return _trackingManager;
	}
	public LocalizationManager GetLocalizationManager() { return _localizationManager; }
	public ServerMessageManager GetServerMessageManager() { return _serverMessageManager; }
	public GlobalConfigManager GetGlobalConfig() { return _globalConfig; }
	public AllianceConfigManager GetAllianceConfigManager() { return _allianceConfigManager; }
	public PreloadManager GetPreloadManager() { return _preloadManager; }
	public RateMeUIManager GetRateMeUIManager() { return _rateMeManager; }
	public CurrencyRechargeManager GetCurrencyRechargeManager() { return _currencyRechargeManager; }
	public CostManager GetCostManager() { return _costManager; }
	public MessageTemplateManager GetMessageTemplateManager() { return _messageTemplateManager; }
	public LoadingScreenManager GetLoadingScreenManager() { return _loadingScreenManager; }
	public BattleManager GetBattleManager() { return _battleManager; }
	public RewardsManager GetRewardsManager() { return _rewardsManager; }
	public VFXManager GetVFXManager() { return _vfxManager; }
	public Xenon.LocalNotificationsManager GetLocalNotificationsManager() { return _localNotificationsManager; }
	public Xenon.AnalyticsManager GetAnalyticsManager() { return _analyticsManager; }
	public Xenon.UserAcquisitionManager GetUserAcquisitionManager() { return _userAcquisitionManager; }
	public PurchaseManager GetPurchaseManager() { return _purchaseManager; }
	public AndroidAchievementManager GetAndroidAchievementManager() { return _androidAchievementManager; }
	public GameStateManager GetGameStateManager() { return _stateManager; }
	public MusicManager GetMusicManager() { return _musicManager; }
	public SoundManager GetSoundManager() { return _soundManager; }
	public UISoundManager GetUISoundManager() { return _uiSoundManager; }
	public OptionsManager GetOptionsManager() { return _optionsManager; }
	public WatchtowerRoomManager GetWatchtowerRoomManager() { return _watchtowerRoomManager; }
	public SuggestionsManager GetSuggestionsManager() { return _suggestionsManager; }
	public BondManager GetBondManager() { return _bondManager; }
	public AnimationStatesByContextManager GetAnimationStatesByContextManager() { return _animationStatesByContextManager; }
	public StoreManagerV2 GetStoreManagerV2() { return _storeManagerV2; }
	public KTPlayManager GetKTPlayManager() { return _ktplayManager; }
	/// <summary>
	/// Reaches the popup manager through _uiManager, which is only assigned in OnSetup.
	/// </summary>
	public PopupManager GetPopupManager() { return _uiManager.PopupManager; }
	public GenericServerMessageHandler GenericServerMessageHandler { get { return _genericServerMessageHandler; } }
	public EventServerMessageHandler EventServerMessageHandler { get { return _eventServerMessageHandler; } }
	public ProgressionDataManager GetProgressionDataManager() { return _progressionDataManager; }
	public LoginRewardManager GetLoginRewardManager() { return _loginRewardManager; }
	public InboxManager GetInboxManager() { return _inboxManager; }
	public InboxDisplayFormatManager GetInboxDisplayFormatManager() { return _inboxDisplayFormatManager; }
	public FadeToColorController GetFadeToColor() { return _fadeToColorUI; }
	public FadeToColorController GetFullscreenFadeToColor() { return _fullscreenFadeToColorUI; }
	public CutsceneManager GetCutsceneManager() { return _cutsceneManager; }	
	public TextScrollManager GetTextScrollManager() { return _textScrollManager; }	
	public Profile GetProfile() { return _profile; }
	public FTUEManager GetFTUEManager() { return _ftueManager; }
	public SurvivalModeManager GetSurvivalModeManager() { return _survivalModeManager; }
	public SurvivalModeConfig GetSurvivalModeConfig() { return _survivalModeConfig; }
	public SurvivalRewardsManager GetSurvivalRewardsManager() { return _survivalRewardsManager; }
	public CampaignManager GetCampaignManager() { return _campaignManager; }
	public BundledAtlasManager GetBundledAtlasManager() { return _bundledAtlasManager; }
	public ColorManager GetColorManager() { return _colorManager; }
	public CharacterAttributeIndex GetCharacterAttributeIndex() { return _characterCacheMap; }

	public TransitionInfo GetNextTransition() { return _nextTransition; }
	public IRandomNumberGenerator GetRandomNumberGenerator() { return _random; }
	public URLHandler GetURLHandler() { return _urlHandler; }
	
	public DynamicAnimationLoader GetDynamicAnimationLoader() { return _dynamicAnimationLoader; }
	public RALTARIOLocalNotificationDataManager GetLocalNofitDataManager() { return _localNotifsData; }

	public CombatAITuningDataManager GetCombatAITuningDataManager() {return _combatAiTuningDataManager;}


	public DCULocalNotificationQueue GetLocalNofitQueue() { return _localNotifQueue; }
	public DCUPushNotificationManager GetPushNotifManager() { return _pushNotifs; }
	public DailyDripStaticDataManager GetDailyDripStaticDataManager() { return _dailyDripStaticDataManager; }
	public FindDataManager GetFindDataManager() { return _findDataManager; }
	public ChatConfigManager GetChatConfigManager() { return _chatConfigManager; }
	public ChatController GetChatController() { return _chatController; }
	public AllianceController GetAllianceController() { return _allianceController; }
	public AllianceMissionController GetAllianceMissionController() { return _allianceMissionController; }
	public AllianceJoinController GetAllianceJoinController() { return _allianceJoinController; }
	#endregion

	/// <summary>
	/// True while the last count reported through OnNetworkBlockingConnectionsChanged is non-zero,
	/// which is also when the busy-connection popup is on screen.
	/// </summary>
	public bool IsBusyConnecting { get { return _currentBlockingConnections != 0; } }
	
	#endregion

	#region private fields

#region config and environment managers
	/// <summary>
	/// These managers are constructed once with the app object and reused across restarts; OnSetup
	/// and OnTeardown only configure and release them, never replace them.
	/// </summary>
	private BadgeManager _badgeManager = new BadgeManager();
	private TrackingManager _trackingManager = new TrackingManager();
	private LocalizationManager _localizationManager = new LocalizationManager();
	private ServerMessageManager _serverMessageManager = new ServerMessageManager();
	private GlobalConfigManager _globalConfig = new GlobalConfigManager();
	private AllianceConfigManager _allianceConfigManager = new AllianceConfigManager();
	private PreloadManager _preloadManager = new PreloadManager();
	private RateMeUIManager _rateMeManager = new RateMeUIManager();
	private CurrencyRechargeManager _currencyRechargeManager = new CurrencyRechargeManager();
	private CostManager _costManager = new CostManager();
	private MessageTemplateManager _messageTemplateManager = new MessageTemplateManager();
	private LoadingScreenManager _loadingScreenManager = new LoadingScreenManager();
	private BattleManager _battleManager = new BattleManager();
	private RewardsManager _rewardsManager = new RewardsManager();
	private VFXManager _vfxManager = new VFXManager();
	private Xenon.LocalNotificationsManager _localNotificationsManager = new Xenon.LocalNotificationsManager();
	
	private PurchaseManager _purchaseManager = new PurchaseManager();
	private AndroidAchievementManager _androidAchievementManager = new AndroidAchievementManager();
	private GameStateManager _stateManager = new GameStateManager();
	
	/// <summary>
	/// Created fresh in each OnSetup, before anything that queues UI, because OnSetup calls
	/// GetUIManager right after loading the scene.
	/// </summary>
	private UIManager _uiManager;
	private MusicManager _musicManager = new MusicManager();
	private SoundManager _soundManager = new SoundManager();
	private UISoundManager _uiSoundManager = new UISoundManager();
	private OptionsManager _optionsManager = new OptionsManager();
	private WatchtowerRoomManager _watchtowerRoomManager = new WatchtowerRoomManager();
	private SuggestionsManager _suggestionsManager = new SuggestionsManager();
	private BondManager _bondManager = new BondManager();
	private AnimationStatesByContextManager _animationStatesByContextManager = new AnimationStatesByContextManager();
	private StoreManagerV2 _storeManagerV2 = new StoreManagerV2();
	private KTPlayManager _ktplayManager = new KTPlayManager();
	
	private GenericServerMessageHandler _genericServerMessageHandler = new GenericServerMessageHandler();
	private EventServerMessageHandler _eventServerMessageHandler = new EventServerMessageHandler();
	private ProgressionDataManager _progressionDataManager = new ProgressionDataManager();
	private LoginRewardManager _loginRewardManager = new LoginRewardManager();
	private InboxManager _inboxManager = new InboxManager();
	private InboxDisplayFormatManager _inboxDisplayFormatManager = new InboxDisplayFormatManager();
	private CutsceneManager _cutsceneManager = new CutsceneManager();
	private TextScrollManager _textScrollManager = new TextScrollManager();

	private Profile _profile = new Profile();

	private FTUEManager _ftueManager = new FTUEManager();
	private FTUEInputReceiver _ftueInputReceiver = new FTUEInputReceiver();
	
	private SurvivalModeManager _survivalModeManager = new SurvivalModeManager();
	private SurvivalModeConfig _survivalModeConfig = new SurvivalModeConfig();
	private SurvivalRewardsManager _survivalRewardsManager = new SurvivalRewardsManager();

	private CampaignManager _campaignManager = new CampaignManager();
	
	private BundledAtlasManager _bundledAtlasManager = new BundledAtlasManager();
	private ColorManager _colorManager = new ColorManager();
	private CharacterAttributeIndex _characterCacheMap = new CharacterAttributeIndex();
	/// <summary>
	/// Both stay null until OnPreSetup creates them and are set back to null at the end of
	/// OnTeardown, which is why the pause handler null-checks them.
	/// </summary>
	private Xenon.AnalyticsManager _analyticsManager = null;
	private Xenon.UserAcquisitionManager _userAcquisitionManager = null;
	
	/// <summary>
	/// Mersenne Twister generator; OnPreSetup replaces its seed only when the config's randomSeed
	/// is positive.
	/// </summary>
	private IRandomNumberGenerator _random = RandomNumberGeneratorFactory.CreateRandomNumberGenerator(RandomNumberGeneratorType.MersenneTwister);
	
	private FadeToColorController _fadeToColorUI;
	private FadeToColorController _fullscreenFadeToColorUI;
	private URLHandler _urlHandler = new URLHandler();
	/// <summary>
	/// Transition stored by TriggerTransition or OverrideNextTransition and consumed, then cleared,
	/// by FinishSceneLoad.
	/// </summary>
	private TransitionInfo _nextTransition = null;
	/// <summary>
	/// Handles returned by AddURLConfig in OnSetup, kept so that OnTeardown can remove exactly
	/// those two URL registrations.
	/// </summary>
	private URLHandler.URLConfigHandle _httpHandler = null;
	private URLHandler.URLConfigHandle _focusOnHandler = null;
	
	private DynamicAnimationLoader _dynamicAnimationLoader = new DynamicAnimationLoader();
	private RALTARIOLocalNotificationDataManager _localNotifsData = new RALTARIOLocalNotificationDataManager();
	private CombatAITuningDataManager _combatAiTuningDataManager = new CombatAITuningDataManager();
	private DCULocalNotificationQueue _localNotifQueue = new DCULocalNotificationQueue();
	private DCUPushNotificationManager _pushNotifs = new DCUPushNotificationManager();
	private DailyDripStaticDataManager _dailyDripStaticDataManager = new DailyDripStaticDataManager();
	private FindDataManager _findDataManager = new FindDataManager();
	private ChatConfigManager _chatConfigManager = new ChatConfigManager();
	private ChatController _chatController = new ChatController();
	private AllianceController _allianceController = new AllianceController();
	private AllianceMissionController _allianceMissionController = new AllianceMissionController();
	private AllianceJoinController _allianceJoinController = new AllianceJoinController();
	
	/// <summary>
	/// Gates the reconnect dialog in OnConnectivityStateChanged; RetryConnection sets it to true
	/// again.
	/// </summary>
	private bool _listenForConnectivityLoss = true;
	/// <summary>
	/// Last blocking-connection count reported by the network manager; comparing against it lets
	/// the busy popup be added or removed only on changes to and from zero.
	/// </summary>
	private long _currentBlockingConnections = 0;

	private List<RALTARIOGameState> _gameStates;
	private string _cachedBuildNumber;
	private string _cachedBuildId;
	/// <summary>
	/// Value of Time.realtimeSinceStartup at the last pause; zero means no background check is
	/// pending, and it is reset to zero once a relaunch is triggered by a long background stay.
	/// </summary>
	private float _applicationPausedAt;
	private string _cachedVersionNumber;
	private string _defaultScene;
	private string _defaultState;
	/// <summary>
	/// Behaviour that runs coroutines for this app; it is also passed to the DynamicAnimationLoader
	/// in OnSetup and stopped in OnTeardown.
	/// </summary>
	private MonoBehaviour _coroutineRunner;
	private string _androidCallback;
	private bool _isRestarting;
	/// <summary>
	/// Copy of the value this class last wrote to ServerTime.Now, used by UpdateNowTime to detect
	/// writes from elsewhere.
	/// </summary>
	private long _lastServerTime;
	#endregion
	#region controllers
	/// <summary>
	/// Controllers are created and set up in OnSetup, so they are null until then and replaced with
	/// new instances on each restart.
	/// </summary>
	private HeroRankUpController _heroRankUpController;
	private HeroStatsUC _heroStatsController;
	private HeroLevelUpUC _heroLevelUpController;
	private HeroGearController _heroGearController;
	private MissionsUC _missionsController;
	private LoadingScreenUC _loadingScreenController;
	private BattleUIController _battleUIController;
	private RateMeUIController _rateMeController;
	private GachaPurchaseController _gachaPurchaseController;
	private DailySpinUIController _dailySpinUIController;
	private HeroSkillTreeController _heroSkillTreeController;
	private PvpUIController _pvpUIController;
	private HeroLibraryUIController _heroLibraryUIController;
	private VersusUIController _versusUIController;
	private WatchtowerV2Controller _watchtowerController;
	/// <summary>
	/// Non-null only between StartBatteryMonitoring and StopBatteryMonitoring; IsMonitoringBattery
	/// relies on that.
	/// </summary>
	private BatteryMonitor _batteryMonitor;

	#endregion


	#endregion

	#region public methods

	/// <summary>
	/// Reads the build-number JSON resource once, caches the string, and unloads the asset. An
	/// "Editor" value becomes int.MaxValue as text ("2147483647") so editor builds compare as newer
	/// than any real build, and an empty or missing value becomes "0".
	/// </summary>
	public string GetBuildNumber()
	{
		if( _cachedBuildNumber == null )
		{
			TextAsset resourceString = Resources.Load(Files.buildNumberFile) as TextAsset;

			Json.Value buildJson = Json.Parser.Parse(resourceString.text);
			_cachedBuildNumber = buildJson["buildNumber"].AsString;
			Resources.UnloadAsset(resourceString);

			if (_cachedBuildNumber == "Editor")
			{
				_cachedBuildNumber = int.MaxValue.ToString();
			}
			else if (string.IsNullOrEmpty (_cachedBuildNumber))
			{
				_cachedBuildNumber = 0.ToString ();
			}
		}
		return _cachedBuildNumber;
	}
	
	/// <summary>
	/// Reads buildId from the same resource as GetBuildNumber; when it is empty it falls back to
	/// the build number, so for an "Editor" build with no id the result is "2147483647".
	/// </summary>
	public string GetBuildId()
	{
		if(_cachedBuildId == null)
		{
			TextAsset resourceString = Resources.Load(Files.buildNumberFile) as TextAsset;

			Json.Value buildJson = Json.Parser.Parse(resourceString.text);
			_cachedBuildId = buildJson["buildId"].AsString;
			Resources.UnloadAsset(resourceString);

			if (string.IsNullOrEmpty (_cachedBuildId ))
			{
				_cachedBuildId = GetBuildNumber(); 
			}
		}
		return _cachedBuildId;
	}

	/// <summary>
	/// Caches Application.version on first call; GetVersionNumber returns the same string for the
	/// life of the object.
	/// </summary>
	public string GetVersionNumber()
	{
		if(_cachedVersionNumber == null)
		{
			_cachedVersionNumber = Application.version;
		}
		return _cachedVersionNumber;
	}
	
	/// <summary>
	/// Queries free space on external storage when the device reports it has some, otherwise on
	/// internal storage; CheckFreeDiskSpace compares the result against the config limit.
	/// </summary>
	public long GetFreeDiskSpace()
	{
		long freeDiskSpace = 0;
		
		bool hasExternalStorage = Xenon.TELNORENUtilities.HasExternalStorage();
		freeDiskSpace = Xenon.TELNORENUtilities.GetFreeSpace(hasExternalStorage);
		
		return freeDiskSpace;
	}
	
	
	public string PhaseUpdateString { get; set; }

	#region IEventListener methods
	/// <summary>
	/// Dispatches by event name. Loading-popup-closed and blocking-connection changes go to their
	/// handlers, a deep-link event passes its URL string to the URL handler, and the visibility
	/// event is ignored.
	/// </summary>
	public bool HandleEvent(IEvent evt)
	{
		if (evt.GetName() == LoadingScreenUC.LoadingPopupClosedEvent)
		{
			OnLoadingPopupClosed();
		}
		else if (evt.GetName() == NetworkManager.EventNetworkBlockingConnectionsChanged)
		{
			OnNetworkBlockingConnectionsChanged((int)evt.GetData());
		}
		else if (evt.GetName() == "KTPLAY_DEEPLINK_REQUESTED")
		{
			string szURL = (string)evt.GetData();
			GetURLHandler().HandleURL(szURL);
		}
		else if (evt.GetName() != "KTPLAY_VISIBILITY_CHANGED")
		{
			PhaseUpdateString = (string)evt.GetData();
		}
	
		return false;
	}
	#endregion	
	
	/// <summary>
	/// Stored here and passed to GlobalConfigManager.Setup in OnPreSetup, so it must be set before
	/// setup runs.
	/// </summary>
	public void SetAndroidCallbackName(string androidCallback)
	{   
		_androidCallback = androidCallback;
	}
	
	public void SetCoroutineRunner(MonoBehaviour coroutineRunner)
	{
		_coroutineRunner = coroutineRunner;
		
		// Must stop all coroutines so none are left hanging from before
		_coroutineRunner.StopAllCoroutines();
	}
	
	/// <summary>
	/// Performs the given action after the designated number of frames.
	/// </summary>
	/// <param name="frames">The number of frames to wait.</param>
	/// <param name="action">The appropriate action to perform after all frames.</param>
	public IEnumerator DoAfterFrames(int frames, Action action)
	{
		// One WaitForEndOfFrame instance is reused for every wait. With frames = 2 the loop yields
		// twice (frames goes 1, then 0) and stops when it reaches -1, so the action runs after two
		// end-of-frame waits; with 0 or a negative count it runs on the first step of the
		// enumerator.
		YieldInstruction yi = new WaitForEndOfFrame();
		while(--frames >= 0)
		{
			yield return yi;
		}
		action();
	}

	/// <summary>
	/// GlobalConfig.txt is read in OnPreSetup and envConfig.json's path is passed to net.Start in
	/// OnSetup; the callback fires once the loader has finished caching the list.
	/// </summary>
	public override void CacheStreamingAssetsFiles(Action callback)
	{
		string[] fileList = {
			"GlobalConfig.txt",
			"envConfig.json",
			"Strings_Default.txt",
			Files.pointDeviceToLocalhostSettingFile,
		};
		StreamingAssetsLoader.CacheFilesFromStreamingAssets(fileList, callback);
	}
	
	#endregion // public methods

	#region protected overrides
	
	/// <summary>
	/// Order matters here. The URL handler and options manager are set up before the global config,
	/// which takes both; the config is parsed before its values (analytics URL, experiments,
	/// language override, cache expiration, user-acquisition ids) are used.
	/// </summary>
	protected override void OnPreSetup()
	{
		_urlHandler.Setup();
		_optionsManager.Setup();
		_serverMessageManager.Setup();
		_genericServerMessageHandler.Setup(_serverMessageManager);
		_eventServerMessageHandler.Setup(_serverMessageManager);

		// Setup only wires dependencies; the config values themselves come from parsing
		// GlobalConfig.txt on the following lines.
		_globalConfig.Setup(_optionsManager, _urlHandler, _androidCallback);
		
		string globalConfigText = StreamingAssetsLoader.GetFileAsString("GlobalConfig.txt");
		Json.Value configJson = Json.Parser.Parse(globalConfigText);
		SetupGlobalConfig(configJson, _globalConfig);
		
		// Point analytics at the configured URL
		selvavia.AvroWrapper.instance.TalraTecURL = _globalConfig.talraTecURL;

		// Previously chosen experiment variants are cached in a file under persistentDataPath,
		// which is handed to the experiment manager together with the config's experiment data.
		string cachedVariantPath = FileUtils.MakeFilePath(Application.persistentDataPath, Files.experimentVariantDataSaveFile);
		GetExperimentManager().Setup(_globalConfig.experimentData, cachedVariantPath);
		
		if (!string.IsNullOrEmpty(_globalConfig.debugLanguageOverride))
		{
			_optionsManager.SetString(OptionsManager.LocaleKey, _globalConfig.debugLanguageOverride);
		}
		
		// A seed of 0, a negative value or a missing key leaves the generator's existing seed in
		// place.
		int seed = configJson["randomSeed"].AsInt;
		if (seed > 0)
		{
			_random.Seed = seed;
		}
		
		// Set Unity's cache expiration to be based on our global config
		Caching.expirationDelay = _globalConfig.bundleCacheExpiration;
		
		// Load UUID, in DCU's case we're saving the UUID in the keychain so
		// it survives uninstalling the app
		string initialUUID = Xenon.TELNORENUtilities.GetKeyChainValue(AppName, InitialUUID);
		// On first run, or whenever the keychain has no initial UUID, the device identifier
		// becomes both the initial and the current UUID.
		if (string.IsNullOrEmpty(initialUUID))
		{
			string uuid = string.Empty;

			uuid = Xenon.TELNORENUtilities.DeviceIdentifier();

			initialUUID = uuid;
			Xenon.TELNORENUtilities.SetKeyChainValue(AppName, InitialUUID, uuid);
			Xenon.TELNORENUtilities.SetKeyChainValue(AppName, CurrentUUID, uuid);
		}

		AlvitiaNet net = GetAlvitiaNet();
		// The identity takes the current UUID from the keychain rather than the initial one, so a
		// value stored by UpdateUUID wins once this runs again.
		net.TransactionEngine.Identity.UUID = Xenon.TELNORENUtilities.GetKeyChainValue(AppName, CurrentUUID);
		net.TransactionEngine.Identity.InitialUUID = initialUUID;

		// Analytics is created after the identity UUID is set because the resume call below
		// reports that UUID.
		_analyticsManager = new Xenon.AnalyticsManager();
		GetAnalyticsManager().OnApplicationResume(net.TransactionEngine.Identity.UUID, 
			GetExperimentManager(), true, false);

		// Created with the config's Adjust id, Facebook app id and test-mode flag, then
		// immediately told the app is not paused.
		_userAcquisitionManager = new Xenon.UserAcquisitionManager(_globalConfig.adjustId, _globalConfig.facebookAppId, _globalConfig.adjustTestMode);
		_userAcquisitionManager.OnApplicationPause(false);
	}
	
	/// <summary>
	/// Logs an error and returns without configuring anything when InfoService has no game server
	/// environment name.
	/// </summary>
	public void SetupServerEnvironment()
	{
		if (string.IsNullOrEmpty(InfoService.gameServerEnvName))
		{
			LoggingManager.LogError("InfoService gameServerEnvName has not been set. Setup can not continue");
			return;
		}
		
		GetAlvitiaNet().SetupServerEnvironment(InfoService.gameServerEnvName);
	}
        
	/// <summary>
	/// Builds the runtime: UI manager, networking, event and network callbacks, managers, the
	/// launch scene, game states and controllers, in that order. Several later calls depend on
	/// earlier ones, for example GetPopupManager on the UI manager and the controllers on the
	/// profile and ProtoDB.
	/// </summary>
	protected override void OnSetup()
	{
		_uiManager = new UIManager();
		_uiManager.Setup(this);
		
		// Each setup, including one during restart, starts again as not having got through
		// loading.
		HasGottenThroughLoad = false;
		
		AlvitiaNet net = GetAlvitiaNet();
		LoggingManager.Log("Persistent dir: " + Application.persistentDataPath + "   UUID: " + net.TransactionEngine.Identity.UUID);
		
		string staticConfigJsonFile = "envConfig.json";
		string staticConfigJsonFilePath = StreamingAssetsLoader.GetFilePath(staticConfigJsonFile);

		// Constants attached by the network layer to transactions: asset version, platform, build
		// number, client version, player type and the locale, which falls back to the system
		// language when the option is unset.
		var transactionConstants = new Json.Builder();
		transactionConstants["assetVersion"] = AssetVersion.globalAssetVersion;
		transactionConstants["GatePlatform"] = Application.platform.ToString();
		transactionConstants["GateVersion"] = GetBuildNumber();
		transactionConstants["ClientVersion"] = Application.version;
		transactionConstants["Platform"] = GetQualitySettingsManager().GetPlayerType();
		transactionConstants[AlvitiaHeaders.X_TELNOREN_Locale] = _optionsManager.GetString(OptionsManager.LocaleKey, Application.systemLanguage.ToString()); 

		bool useStatTracking = false;


		// Networking is configured with a 15 s retry timeout, at most 5 retries, a 5 s
		// reachability timeout and up to 5 concurrent transactions; stat tracking is off.
		net.Start(new AlvitiaNetConfig()
		{
			gameId = _globalConfig.TELNORENGameID,
			retryTimeout = 15.0f,
			maxRetires = 5,
			reachabilityTimeout = 5.0f,
			envConfigFilePath = staticConfigJsonFilePath,
			maxRunningTransactions = 5,
			useStatTracking = useStatTracking,
			transactionConstants = transactionConstants
		});

		// HandleEvent only receives events registered here.
		EventManager eventManager = GetEventManager();
		eventManager.AddListener(this, LoadingScreenUC.LoadingPopupClosedEvent);
		eventManager.AddListener(this, NetworkManager.EventNetworkBlockingConnectionsChanged);
		eventManager.AddListener(this, phaseStatusUpdateName);
		eventManager.AddListener(this, "KTPLAY_DEEPLINK_REQUESTED");
		eventManager.AddListener(this, "KTPLAY_VISIBILITY_CHANGED");

		// The connectivity, account-conflict, simultaneous-access, account-id, generic-error and
		// login-failure callbacks registered here are the entry points for the handlers further
		// down.
		NetworkManager net_mgr = GetNetworkManager();
		net_mgr.OfflineMode = false;
		net_mgr.SlowConnectionMs = _globalConfig.slowConnectionMs;
		net_mgr.ServerEnv = InfoService.gameserverEnvData;
		net_mgr.AddReachabilityChangedCallback(OnConnectivityStateChanged);
		net_mgr.AddMultiDeviceAccountConflictCallback(OnMultiDeviceAccountConflict);
		net_mgr.AddSimultaneousAccountAccessCallback(OnSimultaneousAccountAccess);
		net_mgr.AddAccountIdChangeCallback(OnAccountIdChanged);
		net_mgr.SpecifyTransactionRetryTimeout(_globalConfig.transactionRetryTimeoutS);
		net_mgr.AddGenericErrorCallback(OnGenericSDKError);
		net_mgr.SetLoginFailureCallback(OnAndroidLoginFailed);
		
		// The purchase manager receives the same UUID that OnPreSetup placed on the transaction
		// identity.
		_purchaseManager.Setup(GetProfile(), eventManager, GetTrackingManager(), net.TransactionEngine.Identity.UUID);
		
		_localNotifsData.Setup(this);
		_localNotificationsManager.Setup(null);
		_localNotifQueue.Setup(this);
		_combatAiTuningDataManager.Setup(this);
		_storeManagerV2.Setup(this);
		_badgeManager.Setup();
		_progressionDataManager.Setup(this);
		_bondManager.Setup(GetProtoDB(), GetCharacterAttributeIndex(), _progressionDataManager.MoveData, _progressionDataManager.BondData, _globalConfig);
		_androidAchievementManager.Setup(this);
		_loginRewardManager.Setup(this, _profile);
		_inboxManager.Setup(this, _profile);
		
		// Loads the launch scene named in the global config; the optional splash UI is queued onto
		// the server message layer.
		UnityEngine.SceneManagement.SceneManager.LoadScene(_globalConfig.launchScene);
		
		string splashScene = _globalConfig.splashScreenUI;
		if (!string.IsNullOrEmpty(splashScene))
		{
			GetUIManager().QueueReplaceLayer((int)UILayerEnums.ServerMessageLayer, splashScene);
		}
		
		// Swaps the offline log handler for the online one; OnTeardown reverses the swap so
		// exactly one of them is attached at a time.
		Application.logMessageReceived -= LogOfflineErrorCallbackFunction;
		Application.logMessageReceived += LogErrorCallbackFunction;

		_vfxManager.Setup(this);
		
		// Every state listed here is set up before the state manager receives the list;
		// SwitchToState can only reach states in it.
		_gameStates = new List<RALTARIOGameState>()
		{
			new EmptyState(), 
			new StallState(), 
			new RestartState(),
			new WatchtowerState(),
			new CombatSummaryState(),

			new AssetViewerState(),
			new ChoreographyToolState(),
			new TurnBasedCombatReadyState(),
			new TurnBasedCombatReplayState(),
			new TurnBasedCombatCameraIntroState(),
			new TurnBasedCombatState(),
		};

		_gameStates.ForEach(x => {x.Setup(this);});
		
		_stateManager.Setup(this, _gameStates);
		
		_musicManager.Setup(this);		
		_soundManager.Setup(this);		
		_uiSoundManager.Setup(this);

		_currencyRechargeManager.Setup(this);		
		_costManager.Setup(this);
		_messageTemplateManager.Setup(this);
		_battleManager.Setup(this);
		_rewardsManager.Setup(GetProtoDB(), _battleManager, _characterCacheMap);
		_localizationManager.Setup(this);
		_trackingManager.Setup(this);
		_watchtowerRoomManager.Setup(this);
		_suggestionsManager.Setup(this);
		_animationStatesByContextManager.Setup(this);
		_ftueManager.Setup(this);
		_ftueInputReceiver.Setup(this);
		_survivalModeManager.Setup(this);
		_campaignManager.Setup(this);
		_cutsceneManager.Setup(this);
		_textScrollManager.Setup(this);

		// Clears the restart flag set by OnRestart, which is still running when this executes.
		_isRestarting = false;

		// Any http URL is opened externally and swallowed; "dccl" URLs with the "focuson" resource
		// go to HandleFocusOnURLs.
		_httpHandler = GetURLHandler().AddURLConfig("http", URLHandler.ALL_RESOURCES, HandleHTTPURLs);
		_focusOnHandler = GetURLHandler().AddURLConfig("dccl", "focuson", HandleFocusOnURLs);
		_dynamicAnimationLoader.Setup(_coroutineRunner, GetAssetManager());
		
		_pushNotifs.Setup();
		
		_dailyDripStaticDataManager.Setup(this);
		
		#region controller setup
		// Controllers are created anew on every setup, so references obtained before a restart
		// point at torn-down instances.
		_heroRankUpController = new HeroRankUpController();
		_heroRankUpController.Setup(GetProfile(), _globalConfig, _progressionDataManager);
		_heroStatsController = new HeroStatsUC();
		_heroStatsController.Setup(GetProfile());
		
		_heroLevelUpController = new HeroLevelUpUC();
		_heroLevelUpController.Setup(eventManager, _characterCacheMap, GetProtoDB(), _profile, _progressionDataManager);
		_heroGearController = new HeroGearController();
		_heroGearController.Setup(GetProfile(), GetProgressionDataManager(), GetProtoDB());
		
		_missionsController = new MissionsUC();
		_missionsController.Setup(this, GetProfile(), GetProtoDB(), GetEventManager());

		_loadingScreenController = new LoadingScreenUC();
		_loadingScreenController.Setup(this);

		_rateMeController = new RateMeUIController();
		_rateMeController.Setup(this);

		_gachaPurchaseController = new GachaPurchaseController();
		_gachaPurchaseController.Setup(this);
		_dailySpinUIController = new DailySpinUIController();
		_dailySpinUIController.Setup(this);
		
		_heroSkillTreeController = new HeroSkillTreeController();
		_heroSkillTreeController.Setup(GetProfile());

		_watchtowerController = new WatchtowerV2Controller();
		_watchtowerController.Setup(this);

		_battleUIController = new BattleUIController();
		_battleUIController.Setup(GetBattleManager(), GetProfile(), GetLocalizationManager(),
			GetUIManager(), GetPopupManager(), GetEventManager(),
			GetOptionsManager(), GetGlobalConfig(), GetColorManager(),
			GetTrackingManager(), _battleManager.BattleModel);
		
		_pvpUIController = new PvpUIController();
		_pvpUIController.Setup(this, GetProfile(), GetNetworkManager());

		// Assigns a new instance over the one created by the field initialiser before setting it
		// up.
		_allianceController = new AllianceController();
		_allianceController.Setup(GetProfile(), GetEventManager(), GetLocalizationManager());

		_allianceMissionController = new AllianceMissionController();
		_allianceMissionController.Setup(this);

		_versusUIController = new VersusUIController();
		_versusUIController.Setup(this);
		
		_heroLibraryUIController = new HeroLibraryUIController();
		_heroLibraryUIController.Setup(this);
		
		_findDataManager.Setup(this);
		_chatConfigManager.Setup(this);
		_chatController.Setup(this);

		_ktplayManager.Setup(
			GetEventManager(),
			GetMusicManager(),
			GetSoundManager(),
			GetDataManager(),
			GetTrackingManager(),
			GetProfile());

	    _allianceConfigManager.Setup(this);
		_allianceJoinController.Setup(GetProfile(),this);
		#endregion

		// Installs the social-auth timeout popups on the network manager; it must come after the
		// localization manager is set up because the popups look up their text through it.
		SetupSocialAuthTimeoutBehavior();
	}
	
	
	/// <summary>
	/// Checks gates in priority order: maintenance, then hard gate, then soft gate. Maintenance and
	/// hard gate both stall the game and show a popup whose only button quits; the hard-gate button
	/// first opens the store URL from the result. The soft gate offers the store URL or dismissal.
	/// </summary>
	public void GateCheck(Json.Value result)
	{
		Json.Value softGate = result[ServerSoftGate];
		Json.Value hardGate = result[ServerHardGate];
		Json.Value maintenance = result[ServerMaintenanceGate];

		if(maintenance.AsBoolean)
		{
			var title = _localizationManager.T("gate_server_down_title");
			var description = _localizationManager.T("gate_server_down_description");
			var button = _localizationManager.T("gate_button_quit");
			
			EnterStalledFlow();
			
			Helpers.QueueImportantPopup(title, description, button, OnQuitApplication, false);
		}
		else if(!hardGate.IsEmpty)
		{
			var url = hardGate.AsString;
			
			var title = _localizationManager.T("gate_hardgate_title");
			var description = _localizationManager.T("gate_hardgate_description");
			var button = _localizationManager.T("gate_button_store");
			
			EnterStalledFlow();
			
			Helpers.QueueImportantPopup(title, description, button, delegate()
			{
				Application.OpenURL(url);
				OnQuitApplication();
			}, false);
		}
		else if(!softGate.IsEmpty && !_shownSoftgateOnceThisSession)
		{
			var url = softGate.AsString;
			
			var title = _localizationManager.T("gate_softgate_title");
			var description = _localizationManager.T("gate_softgate_descritption");
			var button = _localizationManager.T("gate_button_store");
			var dismiss = _localizationManager.T("gate_button_dismiss");
			
			GenericConfirmController.ShowPopup(title, description, delegate(PopupBehaviour popup)
			{
				popup.Close();
				// An empty soft-gate string still shows the popup; the store button then just
				// closes it.
				if(!string.IsNullOrEmpty(url))
				{
					Application.OpenURL(url);
				}
			}, button, PopupManager.ClosePopup, dismiss);

			_shownSoftgateOnceThisSession = true;
		}		
	}
	
	public void OnQuitApplication()
	{
		Application.Quit();
	}

	/// <summary>
	/// Opens every http URL in the external browser and marks it as handled so no other handler
	/// sees it.
	/// </summary>
	private void HandleHTTPURLs(string url,List<KeyValuePair<string, string>> paramList,out bool shouldSwallowURL)
	{
		Application.OpenURL(url);
		shouldSwallowURL = true;
	}
	
	/// <summary>
	/// Reads the "zone" parameter to decide what to show. "map" opens the map given by "id"; "node"
	/// opens map "map" at node "id"; "battle" resolves the node and difficulty from the scripted
	/// battle "id". Each path first checks that the map is visible, and the node and battle paths
	/// also check that the node is available; PvP and survival campaigns are only logged.
	/// </summary>
	private void HandleFocusOnURLs(string url, List<KeyValuePair<string, string>> paramList, out bool shouldSwallowURL)
	{
		CampaignManager campaignManager = RalveRen.Instance.GetCampaignManager();
		ProtoDBManager protoDB = RalveRen.Instance.GetProtoDB();
		
		// List.Find returns a default pair when no key matches, so a missing "zone" gives null and
		// falls through to the default case.
		string focusZone = paramList.Find(x => x.Key == "zone").Value;
		switch(focusZone)
		{
		    case "map":
			{
				string focusMap = paramList.Find(x => x.Key == "id").Value;
				CampaignPrototype campaign = campaignManager.GetPrototypeForMap(focusMap);
				int mapIndex = campaignManager.GetCampaignMapIndex(campaign, focusMap);
				if(campaignManager.IsCampaignMapVisible(campaign, mapIndex))
				{
					if(campaign.Type == CampaignType.PvP)
					{
						LoggingManager.LogError("RALVEREN: Pvp campaign doesn't exist anymore");
					}
					else if(campaign.Type == CampaignType.SurvivalMode)
					{
						LoggingManager.LogError("RALVEREN: Survival mode campaign doesn't exist anymore");
					}
					else
					{
						MapPveFrameUIController.Show(true, campaign, focusMap);
					}
				}
			}
			break;
			
			case "node":
			{
				string focusMap = paramList.Find(x => x.Key == "map").Value;
				CampaignPrototype campaign = campaignManager.GetPrototypeForMap(focusMap);
				int mapIndex = campaignManager.GetCampaignMapIndex(campaign, focusMap);
				if(campaignManager.IsCampaignMapVisible(campaign, mapIndex))
				{
					string focusNode = paramList.Find(x => x.Key == "id").Value;
					
					MapPrototype mapProto = protoDB.GetPrototype<MapPrototype>(focusMap);
					if(RalveRen.Instance.GetProfile().MapStateManager.IsNodeAvailable(mapProto, focusNode))
					{
						if(campaign.Type == CampaignType.PvP)
						{
							LoggingManager.LogError("RALVEREN: Pvp campaign doesn't exist anymore");
						}
						else if(campaign.Type == CampaignType.SurvivalMode)
						{
							LoggingManager.LogError("RALVEREN: Survival mode campaign doesn't exist anymore");
						}
						else 
						{
							MapPveFrameUIController.Show(true, campaign, focusMap, focusNode);
						}
					}
				}
			}
			break;
			
			case "battle":
			{
				string focusMap = paramList.Find(x => x.Key == "map").Value;
				CampaignPrototype campaign = campaignManager.GetPrototypeForMap(focusMap);
				int mapIndex = campaignManager.GetCampaignMapIndex(campaign, focusMap);
				if(campaignManager.IsCampaignMapVisible(campaign, mapIndex))
				{
					MapPrototype mapProto = protoDB.GetPrototype<MapPrototype>(focusMap);
					
					string focusBattle = paramList.Find(x => x.Key == "id").Value;
					
					string nodeId;
					MapPanelPvEUIController.DifficultyLevel diff;
					// The battle id is turned into its node id and difficulty, and node
					// availability is then checked against that node rather than the battle.
					Helpers.GetNodeAndBattleIdsFromScriptedBattle(mapProto, focusBattle, out nodeId, out diff);
					
					if(RalveRen.Instance.GetProfile().MapStateManager.IsNodeAvailable(mapProto, nodeId))
					{						
						if(campaign.Type == CampaignType.PvP)
						{
							LoggingManager.LogError("RALVEREN: Pvp campaign doesn't exist anymore");
						}
						else if(campaign.Type == CampaignType.SurvivalMode)
						{
							LoggingManager.LogError("RALVEREN: Survival mode campaign doesn't exist anymore");
						}
						else 
						{
							MapPveFrameUIController.Show(true, campaign, focusMap, nodeId, diff);
						}
					}
				}
			}
			break;
			
			default:
			    LoggingManager.LogError("Attempt to utilize mission action with unknown zone: "+focusZone);
			break;
		}
		
		// Set on every path, including unknown zones, so the URL is always consumed here.
		shouldSwallowURL = true;
	}

	/// <summary>
	/// Releases what OnSetup created: coroutines first, then push notifications, game states,
	/// controllers, event listeners, network callbacks, managers, the log handler and finally the
	/// URL registrations before the URL handler itself.
	/// </summary>
	protected override void OnTeardown()
	{
		_coroutineRunner.StopAllCoroutines();
		
		_pushNotifs.Teardown();

		_stateManager.Teardown();
		// The state manager is torn down before the individual states, and the list is cleared so
		// the next OnSetup can build a fresh one.
		_gameStates.ForEach(x => {x.Teardown();});
		_gameStates.Clear();

		_heroRankUpController.Teardown();
		_heroStatsController.Teardown();
		_heroLevelUpController.Teardown();
		_heroGearController.Teardown();
		_missionsController.Teardown();
		_loadingScreenController.Teardown();
		_rateMeController.Teardown();
		_gachaPurchaseController.Teardown();
		_dailySpinUIController.Teardown();
		_heroSkillTreeController.Teardown();
		_battleUIController.Teardown();
		_pvpUIController.Teardown();
		_allianceMissionController.Teardown();
		_allianceController.Teardown();
		_heroLibraryUIController.Teardown();
		_versusUIController.Teardown();
		_watchtowerController.Teardown();

		// Clearing the guid stops the social-auth continued callback from cancelling a popup from
		// before the restart.
		_socialAuthTimeoutPopupGuid = string.Empty;
		
		EventManager eventManager = GetEventManager();
		eventManager.DetachListener(this, LoadingScreenUC.LoadingPopupClosedEvent);
		eventManager.DetachListener(this, NetworkManager.EventNetworkBlockingConnectionsChanged);
		eventManager.DetachListener(this, phaseStatusUpdateName);
		
		NetworkManager net_mgr = GetNetworkManager();
		net_mgr.RemoveReachabilityChangedCallback(OnConnectivityStateChanged);
		net_mgr.RemoveMultiDeviceAccountConflictCallback(OnMultiDeviceAccountConflict);
		net_mgr.RemoveSimultaneousAccountAccessCallback(OnSimultaneousAccountAccess);
		net_mgr.RemoveGenericErrorCallback(OnGenericSDKError);
		net_mgr.RemoveAccountIdChangeCallback(OnAccountIdChanged);

		_loadingScreenManager.Teardown();
		_inboxDisplayFormatManager.Teardown();
		_rateMeManager.Teardown();
		_storeManagerV2.Teardown();
		_badgeManager.Teardown();
		_vfxManager.Teardown();
		_localNotifsData.Teardown();
		_localNotifQueue.Teardown();
		_localNotificationsManager.Teardown();
		_combatAiTuningDataManager.Teardown();
		_purchaseManager.Teardown();
		_musicManager.Teardown();
		_soundManager.Teardown();
		_uiSoundManager.Teardown();
		_currencyRechargeManager.Teardown();
		_costManager.Teardown();
		_messageTemplateManager.Teardown();
		_localizationManager.Teardown();
		_rewardsManager.Teardown();
		_battleManager.Teardown();
		_watchtowerRoomManager.Teardown();
		_suggestionsManager.Teardown();
		_animationStatesByContextManager.Teardown();
		_androidAchievementManager.Teardown();
		_bondManager.Teardown();
		_progressionDataManager.Teardown();
		_eventServerMessageHandler.Teardown(_serverMessageManager);
		_genericServerMessageHandler.Teardown(_serverMessageManager);
		_serverMessageManager.Teardown();
		_globalConfig.Teardown();
		_optionsManager.Teardown();

		_ftueInputReceiver.Teardown();
		_ftueManager.Teardown();
		_survivalModeManager.Teardown();
		_campaignManager.Teardown();
		_cutsceneManager.Teardown();

		_textScrollManager.Teardown();

		_uiManager.Teardown(this);
		_trackingManager.Teardown();
		_userAcquisitionManager.Teardown();
		_dynamicAnimationLoader.Teardown();
		_dailyDripStaticDataManager.Teardown();
		_findDataManager.Teardown();
		_chatConfigManager.Teardown();
		_chatController.Teardown();
		_allianceConfigManager.Teardown();
		_allianceJoinController.Teardown();
		_allianceMissionController.Teardown();

		// Restores the offline log handler so errors logged after teardown only produce warnings,
		// not popups or server reports.
		Application.logMessageReceived -= LogErrorCallbackFunction;
		Application.logMessageReceived += LogOfflineErrorCallbackFunction;
		
		_userAcquisitionManager = null;
		_analyticsManager = null;
		_fadeToColorUI = null;
		_fullscreenFadeToColorUI = null;
		
		// Drops any pending multi-device resolve callback so it cannot fire after teardown.
		_onMultiDeviceResolve = null;

		GetURLHandler().RemoveURLConfig(_httpHandler);
		_httpHandler = null;
		GetURLHandler().RemoveURLConfig(_focusOnHandler);
		_focusOnHandler = null;
		_urlHandler.Teardown();
	}
	
	/// <summary>
	/// Rebuilds the app in place: switch to the restart state, clear the auth token, purge the
	/// asset cache and collect garbage, then Teardown and Setup. The game-init phase is pushed and
	/// the phase error flag cleared before switching to the default state.
	/// </summary>
	protected override void OnRestart()
	{
		_isRestarting = true;
		
		if (_ktplayManager != null)
		{
			_ktplayManager.HideKTPlayWindow();
		}
		
		// The switch happens before Teardown, while the state manager and its states still exist.
		SwitchToState(RestartState.StateKey);
		
		// Clearing the auth token makes the network layer authenticate again after the rebuild.
		GetAlvitiaNet().TransactionEngine.Identity.AuthToken = null;
		GetAssetManager().PurgeCache();
		System.GC.Collect();

		Teardown();
		Setup();

		// Normally performed in PhaseInit, but PhaseInit happens much closer to launch
		InitializeGameInitPhase();

		OnPhaseErrorOk();
		
		SwitchToDefaultState();
	}
	
	
	#endregion // protected overrides
	
	#region properties

	public MonoBehaviour CoroutineRunner
	{
		get { return _coroutineRunner; }
	}
	
	
	/// <summary>
	/// ServerTime.Now is expected to change only here, so the assertion fails if anything else
	/// wrote it since the previous frame. The value is then refreshed from the network manager's
	/// server clock and recorded for the next check.
	/// </summary>
	private void UpdateNowTime()
	{
		DebugUtils.Assert(_lastServerTime == ServerTime.Now,
			"Someone other than RalveRen edited server time. BAD!");

		ServerTime.Now = GetNetworkManager().CurrentServerTimeUtc;
		_lastServerTime = ServerTime.Now;
	}
	
	/// <summary>
	/// Server time is updated first so every manager ticked afterwards in this frame sees the same
	/// time.
	/// </summary>
	protected override void OnUpdate()
	{
		UpdateNowTime();
		
		_optionsManager.OnUpdate();
		_stateManager.OnUpdate();
		UpdateExtraUI();
		_musicManager.OnUpdate();
		_soundManager.OnUpdate();
		_ftueInputReceiver.OnUpdate();
		_cutsceneManager.OnUpdate();
		_uiManager.OnUpdate();
		_inboxManager.OnUpdate();
		_survivalModeManager.OnUpdate();
		// The schedule manager is ticked only when both it and the campaign manager exist.
		if (_campaignManager != null && _campaignManager.ScheduleManager != null)
		{
			_campaignManager.ScheduleManager.OnUpdate();
		}
		_loadingScreenController.OnUpdate();
		if (GetBattleManager() != null)
		{
			GetBattleManager().OnUpdate();
		}
	}
	
	/// <summary>
	/// Thin pass-through to the state manager; forceTransition is forwarded unchanged and is what
	/// EnterStalledFlow sets.
	/// </summary>
	public void SwitchToState(string name, object param = null, bool forceTransition = false)
	{
		_stateManager.SwitchToState(name, param, forceTransition);
	}
	
	protected override void OnLateUpdate()
	{
		_stateManager.OnLateUpdate();
		_vfxManager.OnLateUpdate();
	}
	
	/// <summary>
	/// Offers only a retry button, which relaunches.
	/// </summary>
	protected override void OnPhaseFailed()
	{
		LocalizationManager localMan = GetLocalizationManager();
		Helpers.QueueBasicPopup(localMan.T("tf_retry_error_title"), localMan.T("tf_oos_description"), localMan.T("tf_retry_error_button"), Relaunch, true);
	}

	/// <summary>
	/// Clears the base class's phase failure flag; OnRestart calls it after rebuilding.
	/// </summary>
	private void OnPhaseErrorOk()
	{
		phaseFailed = false;
	}
	
	/// <summary>
	/// Forwards the pause state to the active phase, the gacha controller and user acquisition. On
	/// pause it records the time and notifies analytics. On resume it refreshes store data, reports
	/// to analytics, decides whether to relaunch, raises the resume event and, when not
	/// relaunching, re-arms social auth and processes push notifications.
	/// </summary>
	public void OnApplicationPause(bool paused)
	{
		Phase activePhase = GetActivePhase();
		if (activePhase != null)
		{
			activePhase.OnApplicationPause(paused);
		}

		if (_gachaPurchaseController != null)
		{
			_gachaPurchaseController.OnApplicationPause(paused);
		}

		if(_userAcquisitionManager != null)
		{
			_userAcquisitionManager.OnApplicationPause(paused);
		}
		
		if (paused)
		{
			_applicationPausedAt = Time.realtimeSinceStartup;

			if (_analyticsManager != null)
			{
				_analyticsManager.OnApplicationPause();
			}
		}
		else //!paused
		{
			GetStoreManagerV2().RequestInAppProductData(true);
			
			if (_analyticsManager != null && GetAlvitiaNet() != null)
			{
				_analyticsManager.OnApplicationResume(
					GetAlvitiaNet().TransactionEngine.Identity.UUID,
						GetExperimentManager(), true, false);
			}
			
			bool shouldRestartState = false;

			// A pending social sign-in on any platform other than Android always relaunches on
			// resume.
			if (NetworkManager.HasPendingSocialAuth
			&& Application.platform != RuntimePlatform.Android)
			{
				shouldRestartState = true;
				Relaunch();
			}
			else if (CheckBackgroundRelaunch && _applicationPausedAt > 0)
			{
				Profile profile = GetProfile();
				if (profile != null && profile.IsLoaded)
				{
					float diff = Time.realtimeSinceStartup - _applicationPausedAt;
					
					GlobalConfigManager configManager = GetGlobalConfig();
					if (configManager != null)
					{
						float secondsInBackgroundThreshold = configManager.secondsInBackgroundReInitThreshold;

						LoggingManager.Log("Diffing: "+diff + " > "+secondsInBackgroundThreshold);
						if(diff > secondsInBackgroundThreshold)
						{
							shouldRestartState = true;
							profile.SendProfileTransaction("UserController", "GetTransactionBuildVersion", Json.Factory.CreateObject(), delegate(Json.Value v)
							{
								Relaunch();
							});

							// Resetting to zero prevents a second resume before the relaunch from
							// sending another transaction.
							_applicationPausedAt = 0;
						}
					}
				}
			}
			
			GetEventManager().TriggerEvent(
				new ObjectEvent(ApplicationResumeEventName));

			// This block is skipped when a relaunch has been requested, since a rebuilt app sets
			// up social auth and notifications again.
			if (!shouldRestartState
			&& !NetworkManager.HasPendingSocialAuth)
			{
				// When social-platform auth completes, whether it succeeded or not, the platform
				// username is sent in a user-init transaction if the profile is loaded, and
				// HandleUserInit processes the reply.
				Action<bool, AlvitiaHTTPCode, Json.Value> cb = 
					(bool success, AlvitiaHTTPCode code, Json.Value response) =>
				{
					LoggingManager.Log("- Social Platform Auth "+success+" -");
					var builder = new Json.Builder();
					builder["profileName"] = GetNetworkManager().SocialPlatformUsername;
					Profile profile = GetProfile();
					if (profile != null && profile.IsLoaded)
					{
						profile.SendProfileTransaction(
							Profile.ServerProfileController,
							Profile.ServerUserInit,
							builder,
							HandleUserInit);
					}
				};
				
				NetworkManager net = GetNetworkManager();
				if (net != null)
				{
					net.SetSocialPlatformAuthCallback(cb);
				}
				
				DCUPushNotificationManager pushNotifs = GetPushNotifManager();
				if(pushNotifs != null)
				{
					pushNotifs.ProcessNotifications(true);
					pushNotifs.HandleQueuedNotifications();
				}
			}
		}
	}
	
	/// <summary>
	/// Stored for SwitchToDefaultState, which OnRestart calls at the end of the rebuild.
	/// </summary>
	public void SetDefaultSceneAndState(string scene, string state)
	{
		_defaultScene = scene;
		_defaultState = state;
	}

	public void SwitchToDefaultState()
	{
		// The default state receives the default scene only when both are set and the state is a
		// RALTARIOGameState. SwitchToState runs with _defaultState in every case.
		if(!string.IsNullOrEmpty(_defaultScene))
		{
			RALTARIOGameState defaultSceneState = GetGameStateManager().GetState(_defaultState) as RALTARIOGameState;
			if(defaultSceneState != null)
			{
				defaultSceneState.SceneID = _defaultScene;
			}
		}
		SwitchToState(_defaultState);
	}

	/// <summary>
	/// On a UUID mismatch, CurrentUUID in the keychain is set to the passed uuid, and the app
	/// relaunches. Nothing happens when the UUIDs match.
	/// </summary>
	public void UpdateUUID(string uuid)
	{
		// OnPreSetup copies CurrentUUID from the keychain into the identity, so the value written
		// here reaches the network identity only when that setup runs again.
		if (GetAlvitiaNet().TransactionEngine.Identity.UUID != uuid)
		{
			string initialUUID = Xenon.TELNORENUtilities.GetKeyChainValue(AppName, InitialUUID);
			Xenon.TELNORENUtilities.SetKeyChainValue(AppName, CurrentUUID, uuid);
			Relaunch();
		}
	}
	
	public void SetupGlobalConfig(Json.Value config)
	{
		SetupGlobalConfig(config, _globalConfig);
	}

	/// <summary>
	/// Static so that a config can be parsed into any GlobalConfigManager; the instance overload
	/// targets this app's config.
	/// </summary>
	public static void SetupGlobalConfig(Json.Value config, GlobalConfigManager manager)
	{
		manager.ParseFromJson(config);
	}
	
	/// <summary>
	/// Pushes the game-init phase and instantiates the fade prefab twice: one copy goes on the
	/// background layer, the other on the full-screen scene-transition layer. OnLoadingPopupClosed
	/// keeps the background layer, so its fade controller survives layer clearing.
	/// </summary>
	public void InitializeGameInitPhase()
	{
		PushPhase(new PhaseGameInit());
		
		UnityEngine.Object staticObj = Resources.Load(Files.fadeToColorPrefab);
		GameObject fadeControllerObj = UnityEngine.Object.Instantiate(staticObj) as GameObject;
		GameObject fullscreenFadeControllerObj = UnityEngine.Object.Instantiate(staticObj) as GameObject;
		_fadeToColorUI = fadeControllerObj.GetComponent<FadeToColorController>();
		_fullscreenFadeToColorUI = fullscreenFadeControllerObj.GetComponent<FadeToColorController>();
		GetUIManager().AppendToLayer((int)UILayerEnums.BackgroundLayer, _fadeToColorUI);
		GetUIManager().AppendToLayer((int)UILayerEnums.FullscreenSceneTransitionLayer, _fullscreenFadeToColorUI);
	}
	
	// Priority Popup logic causes Stall to occur before PhaseErrorClean can, this fixes that
	// all the issues that are covered by PhaseErrorClean should be covered here (can't call directly because of dependency issues)
	public void PopToStalledPhase()
	{
		// The assertion only reports; PopToPhase runs even when the phase is not on the stack.
		DebugUtils.Assert(DebugIsPhaseOnStack<PhaseAfterUserInit>(), "Attempt to pop to PhaseAfterUserInit, but that phase is not in the stack");
		PopToPhase<PhaseAfterUserInit>();
		PushPhase(new PhaseStall());
	}
	
	/// <summary>
	/// Stores the transition without starting a loading screen; it is used by the next
	/// FinishSceneLoad.
	/// </summary>
	public override void OverrideNextTransition(TransitionInfo transition)
	{
		_nextTransition = transition;
	}
	
	/// <summary>
	/// Stores the transition and shows the loading screen only when none is showing and the
	/// transition names a next scene. Otherwise the transition is just stored, replacing any
	/// earlier one.
	/// </summary>
	public override void TriggerTransition(TransitionInfo transition)
	{
		_nextTransition = transition;

		bool start_transition = (!_loadingScreenController.IsShowingLoadingScreen && 
		                         !string.IsNullOrEmpty(_nextTransition.NextSceneID));
		
		if (start_transition)
		{
			_loadingScreenController.Show();
		}
	}
	
	/// <summary>
	/// Dismisses every UI layer from StartingPlayLayer through SkippableCutsceneLayer inclusive,
	/// skipping the background layer, then returns the phase stack to PhaseAfterUserInit.
	/// </summary>
	private void OnLoadingPopupClosed()
	{
    	for (int i=(int)UILayerEnums.StartingPlayLayer; i<(int)UILayerEnums.SkippableCutsceneLayer+1; ++i)
		{
			if(i != (int)UILayerEnums.BackgroundLayer)
			{
				GetUIManager().DismissAllFromLayer(i);
			}
		}
		PopToPhase<PhaseAfterUserInit>();
	}
	
	/// <summary>
	/// Requires a stored transition. Order: raise LoadingComplete, show the next UI screen, run the
	/// completion callback, record the new scene id, clear the transition, then apply quality
	/// settings to the scene now current.
	/// </summary>
	public void FinishSceneLoad()
	{
		GetEventManager().TriggerEvent(new ObjectEvent(LoadingScreenUC.LoadingComplete));

		if (_nextTransition.NextUIScreenID != null)
		{
			GetUIManager().Show(_nextTransition.NextUIScreenID, _nextTransition.NextUIScreenParam);
		}
		
		if (_nextTransition.OnTransitionComplete != null)
		{
			_nextTransition.OnTransitionComplete();
		}

		if (_nextTransition.NextSceneID != null)
		{
			CurrentSceneID = _nextTransition.NextSceneID;
		}
		
		_nextTransition = null;
		
		ApplyQualitySettingsToCurrentScene();
	}
	
	/// <summary>
	/// Debug shortcuts, checked each frame: five new touches or Ctrl+D opens the debug screen,
	/// three or Ctrl+A opens the smoke-tool screen, and neither opens while the god layer holds
	/// anything.
	/// </summary>
	private void UpdateExtraUI()
	{
		//five fingers down
		if (OnPressFingers(5)
		|| (Input.GetKeyUp(KeyCode.D) && Input.GetKey(KeyCode.LeftControl)))
		{
			if (GetUIManager().IsLayerEmpty((int)UILayerEnums.GodLayer))
			{
				DebugScreenController.Show();
			}
		}
		//three fingers down
		else if (OnPressFingers(3)
		|| (Input.GetKeyUp(KeyCode.A) && Input.GetKey(KeyCode.LeftControl)))
		{
			if (GetUIManager().IsLayerEmpty((int)UILayerEnums.GodLayer))
			{
				SmokeToolScreenController.Show();
			}
		}
	}

	
	#endregion // properties
	
	#region private methods
	
	/// <summary>
	/// Writes the screen to a PNG under a relative "Screenshots" folder, named with the app name
	/// and current server time. The read happens after end of frame with the default framebuffer
	/// active, and the previous render target is restored afterwards.
	/// </summary>
	private IEnumerator CaptureScreenshot()
	{
		if (!Directory.Exists("Screenshots"))
		{
			Directory.CreateDirectory("Screenshots");
		}

		// We should only read the screen after all rendering is complete
		yield return new WaitForEndOfFrame();

		byte[] png = null;

		// Create a texture the size of the screen, RGB24 format
		RenderTexture prevRT = RenderTexture.active;
		RenderTexture.active = null;
		int width = Screen.width;
		int height = Screen.height;
	    Texture2D texture = new Texture2D(width, height, TextureFormat.RGB24, false, true);

		// Read screen contents into the texture
		texture.ReadPixels(new Rect(0, 0, width, height), 0, 0, false);
		texture.Apply(false, false);
		RenderTexture.active = prevRT;

		// Encode texture into PNG
		png = texture.EncodeToPNG();
		UnityEngine.Object.Destroy(texture);
		texture = null;

		// Waits one frame between encoding and writing the file.
		yield return null;

		// write out screenshot to PNG file
		string screenshotFile = "Screenshots/Screenshot_" + AppName + "_" + ServerTime.Now + ".png";
		File.WriteAllBytes(screenshotFile, png);
		
		LoggingManager.Log("Screenshot: "+screenshotFile);
	}
	
	/// <summary>
	/// The exact offline message selects the wireless-specific text, and any other error, including
	/// null, uses the generic no-connection text. Both popups relaunch on OK.
	/// </summary>
	public void HandleLoadingError(string err)
	{
		Action onOk = () =>
		{
			Relaunch();
		};
		
		LocalizationManager localMan = GetLocalizationManager();

		string message = string.Empty;

		LoggingManager.Log("-------> " + (string.IsNullOrEmpty(err) ? "n/a" : err));

		if (err == "The Internet connection appears to be offline.")
		{
			message = localMan.T("tf_no_connection_wireless");
		}
		else
		{
			message = localMan.T("tf_no_connection_body");
		}
		
		Helpers.QueueBasicPopup(localMan.T("tf_no_connection_title"), message, localMan.T("tf_retry_error_button"), onOk, true);
	}

	/// <summary>
	/// Sends the URL-escaped message to the server's error controller and ignores both the success
	/// and failure responses. When SendTransaction returns false, the loading-error popup is shown
	/// instead.
	/// </summary>
	private void SendErrorToServerForLogging(string err)
	{
		var json = new Json.Builder();
		string filteredString = err;
		json["message"] = WWW.EscapeURL(filteredString);

		bool result = GetNetworkManager().SendTransaction("UnhandledExceptionController", "OnError", json, delegate(AlvitiaHTTPCode statusCode, string error, Json.Value response)
		{
		}, delegate(AlvitiaHTTPCode statusCode, string error)
		{
		});
		
		if (!result)
		{
			HandleLoadingError("tried to send message for logging");
		}
	}

	/// <summary>
	/// Reacts only to changes of count. Example: 0 to 2 adds the busy popup, 2 to 3 only records
	/// the count, and 3 to 0 dismisses every BusyConnectionPopup on the purchase layer.
	/// </summary>
	private void OnNetworkBlockingConnectionsChanged(int count)
	{
		if (count != _currentBlockingConnections)
		{
			if (_currentBlockingConnections == 0)
			{
				GetUIManager().AppendToLayer((int)UILayerEnums.PurchaseLayer, BusyConnectionPopup.UIKey);
			}
			else if (count == 0)
			{
				GetUIManager().GetLayer((int)UILayerEnums.PurchaseLayer).DismissElementsByType<BusyConnectionPopup>(-1);
			}

			_currentBlockingConnections = count;
		}
	}
	
	
	/// <summary>
	/// Checks if the exact specified number of fingers is down.
	/// </summary>
	/// <param name='requiredFingers'>The exact number of fingers needed to be down.</param>
	private bool OnPressFingers(int requiredFingers)
	{
		// Returns true only when exactly requiredFingers touches are down and at least one began
		// this frame, so holding the fingers triggers once rather than every frame.
		bool downEvent = false;

		int maxFinger = Input.touchCount;
		if (maxFinger == requiredFingers)
		{
			for (int i = 0; i < maxFinger; i++)
			{
				if (Input.GetTouch(i).phase == TouchPhase.Began)
				{
					downEvent = true;
					break;
				}
			}
		}

		return downEvent;
	}
	
	/// <summary>
	/// Deletes only the files directly inside persistentDataPath, since GetFiles does not recurse,
	/// clears Unity's asset bundle cache and quits.
	/// </summary>
	private void FullClearData()
	{
		string[] files = Directory.GetFiles(Application.persistentDataPath);
		foreach (string file in files)
		{
			File.Delete(file);
		}
		Caching.CleanCache();
		Application.Quit();
	}

	/// <summary>
	/// Handle a lost connection somehow
	/// </summary>
	private void OnConnectivityStateChanged(bool Connected)
	{
		// Nothing happens on reconnection; only a loss while listening shows the reconnect dialog.
		if (Connected == false && _listenForConnectivityLoss == true)
		{
			ShowReconnectDialog();
		}
	}
	
	/// <summary>
	/// With a ready profile it simply relaunches. Otherwise result[0] is the remote profile and
	/// result[1] the local one, and a Google Play conflict popup offers both. Each choice first
	/// runs the pending resolve callback; keeping the local profile also gives up social auth. The
	/// game then stalls until a choice is made.
	/// </summary>
	private void OnMultiDeviceAccountConflict(Json.Value result)
	{
		LoggingManager.LogWarning("OnMultiDeviceConflict");
		_onMultiDeviceResolve = null;
		if (_profile.Ready)
		{
			Relaunch();
		}
		else
		{
			Json.Value localProfile = result[1];
			Json.Value remoteProfile = result[0];
			
			string authType = AccountConflictController.AuthTypeDefault;
			
			authType = AccountConflictController.AuthTypeGooglePlay;

			AccountConflictController.ShowPopup(
				authType,
				localProfile["profileData"]["cachedData"],
				remoteProfile["profileData"]["cachedData"],
				delegate()
				{
					TriggerMultiDeviceResolve();
					GetNetworkManager().SocialAuthSuccessful = false;
					GetNetworkManager().HasUserDecidedToIgnoreSocialAuth = true;
					string userId = localProfile["userKey"].AsString;
					string token = localProfile["token"].AsString;
					ResolveDeviceConflictUsingNewUser(userId, token);
				},
				delegate()
				{
					TriggerMultiDeviceResolve();
					string userId = remoteProfile["userKey"].AsString;
					string token = remoteProfile["token"].AsString;
					ResolveDeviceConflictUsingNewUser(userId, token);
				});

			EnterStalledFlow();
		}
	}

	/// <summary>
	/// Only a different account id overwrites the identity's account id and token; picking the
	/// account already in use leaves the identity untouched.
	/// </summary>
	private void ResolveDeviceConflictUsingNewUser(string accountId, string authToken)
	{
		Relaunch();
		
		// Relaunch is not instantaneous
		Update();
		
		AlvitiaNet net = GetAlvitiaNet();

		// don't need to reset the account, but we have to force reset authToken if pick remote profile
		// because we might be connected on a different login type each time
		if (accountId != net.TransactionEngine.Identity.AccountId)
		{
			net.TransactionEngine.Identity.AccountId = accountId;
			net.TransactionEngine.Identity.AuthToken = authToken;
		}
	}

	/// <summary>
	/// Handle the same account being accessed from somewhere else at the same time.
	/// </summary>
	private void OnSimultaneousAccountAccess(Json.Value result)
	{
		GetEventManager().TriggerEvent(new ObjectEvent(BattleManager.CombatCancelEventName));
		_ktplayManager.HideKTPlayWindow();
		GetNetworkManager().PurgeBlockingTransactions();

		Helpers.QueueImportantPopup(_localizationManager.T("tf_simultaneous_account_access_title"), _localizationManager.T("tf_simultaneous_account_access_body"), _localizationManager.T("tf_oos_button"), Relaunch, false);

		EnterStalledFlow();
	}

	/// <summary>
	/// Handle a login failure on Google play
	/// </summary>
	private void OnAndroidLoginFailed(Action<bool> retryAuthentication)
	{
		string lastSuccessfulSocialName = PlayerPrefs.GetString("Social.localUser.userName", string.Empty);

		string bodyText;
		if (string.IsNullOrEmpty(lastSuccessfulSocialName))
		{
			bodyText = _localizationManager.T("tf_social_auth_retry_body");
		}
		else
		{
			bodyText = _localizationManager.T("tf_social_auth_retry_previous_success").Replace("{name}", lastSuccessfulSocialName);
		}

		Helpers.QueueConfirmPopup(_localizationManager.T("tf_social_auth_retry_title"), bodyText,
			(b) => {
				if (retryAuthentication != null)
				{
					retryAuthentication(true);
				}
				b.Close();
			}, _localizationManager.T("tf_social_auth_retry_retry"),
			(b) => {
				if (retryAuthentication != null)
				{
					retryAuthentication(false);
				}
				b.Close();
			}, _localizationManager.T("tf_social_auth_retry_continue"), false, true);
	}

	/// <summary>
	/// Any change of account id triggers a full relaunch.
	/// </summary>
	private void OnAccountIdChanged()
	{
		LoggingManager.LogWarning("Account ID Changed, relaunching!");
		Relaunch();
	}
	
	/// <summary>
	/// One-shot callback: TriggerMultiDeviceResolve clears it after calling it, and the conflict
	/// handler and OnTeardown clear it too.
	/// </summary>
	private Action _onMultiDeviceResolve;
	public void SetMultiDeviceResolveCallback(Action onMultiDeviceResolve)
	{	
		_onMultiDeviceResolve = onMultiDeviceResolve;
	}
	
	public void TriggerMultiDeviceResolve()
	{
		if(_onMultiDeviceResolve != null)
		{
			_onMultiDeviceResolve();
			_onMultiDeviceResolve = null;
		}
	}
	
	/// <summary>
	/// Applies a user-init reply: updated global configs are logged and parsed over the current
	/// ones, server messages are handed on, social auth is tracked if authenticated, and the player
	/// logs into KTPlay with the account id and profile name.
	/// </summary>
	public void HandleUserInit(Json.Value v)
	{
		Json.Value globalConfigs = v["globalConfigs"];
		if(!globalConfigs.IsEmpty)
		{
			LoggingManager.Log("Updated configs from server:");
			LoggingManager.Log(Json.Writer.Write(globalConfigs,true,"    ",1024));
			GetGlobalConfig().ParseFromJson(globalConfigs);
		}
		
		Json.Value serverMsgs = v["ServerMessages"];
		if(!serverMsgs.IsEmpty)
		{
			GetServerMessageManager().HandleMessages(serverMsgs);
		}

		if(GetNetworkManager().IsSocialPlatformAuthenticated)
		{
			_trackingManager.TrackSocialAuth();			
		}

		string userId = GetNetworkManager().AccountID;
		string playerName = GetProfile().ProfileData.Name;
		_ktplayManager.Login(userId, playerName);
	}
	
	private void ShowReconnectDialog()
	{
		// Passing 0 removes the busy-connection popup before the retry popup is shown.
		OnNetworkBlockingConnectionsChanged(0);
		Helpers.ShowRetryErrorPopup("tf_connection_lost", RetryConnection);
	}
	
	/// <summary>
	/// Re-enables the connectivity-loss check, drops queued blocking transactions and retries the
	/// most recent transaction.
	/// </summary>
	private void RetryConnection()
	{
		_listenForConnectivityLoss = true;
		
		GetNetworkManager().PurgeBlockingTransactions();
		GetAlvitiaNet().TransactionEngine.RetryLastTransaction();
	}
	
	/// <summary>
	/// Keeps at most the first three stack-trace lines. A five-line trace yields the message plus
	/// three lines; an empty trace splits into one empty line, giving the message followed by two
	/// newlines.
	/// </summary>
	private string PrepareLogMessage(string logString, string stackTrace)
	{
		string formattedStackTrace = string.Empty;
		string[] lines = stackTrace.Split ('\n');
		for (int i = 0; i < Mathf.Min (3, lines.Length); i++) 
		{
			formattedStackTrace += lines[i] + "\n";
		}

		return logString + "\n" + formattedStackTrace;
	}
	
	/// <summary>
	/// Starts at -100 so the first CheckFreeDiskSpace call passes the five-second throttle at once.
	/// </summary>
	private float _lastCheckedDiskAt = -100f;
	
	/// <summary>
	/// Attached while offline, before OnSetup and after OnTeardown; errors and exceptions become
	/// warnings with no popup and no server report.
	/// </summary>
	private void LogOfflineErrorCallbackFunction(string logString, string stackTrace, LogType type)
	{
		// Display the errors (offline means no toasts)		
		if(type == LogType.Exception || type == LogType.Error)
		{
			string message = PrepareLogMessage(logString, stackTrace);

			LoggingManager.LogWarning("OFFLINE: " + message);
		}
	}

	/// <summary>
	/// Matches the UnhandledExceptionEventHandler signature and routes exceptions to the online log
	/// handler of the current app; it does nothing when there is no app or no Exception object.
	/// </summary>
	public static void HandleException(object sender, UnhandledExceptionEventArgs args)
	{
		if (Instance != null && args != null && args.ExceptionObject != null)
		{
			Exception lastException = args.ExceptionObject as Exception;
			if (lastException != null)
			{
				Instance.LogErrorCallbackFunction(lastException.Message, lastException.StackTrace, LogType.Exception);
			}
		}
	}

	/// <summary>
	/// For errors and exceptions: log the trimmed message, show either the out-of-sync popup or an
	/// error popup with Reset (relaunch) and Ignore, depending on the config flag, and then report
	/// the message to the server.
	/// </summary>
	private void LogErrorCallbackFunction(string logString, string stackTrace, LogType type)
	{
		// Display the errors
		if (type == LogType.Exception || type == LogType.Error)
		{
			string message = PrepareLogMessage(logString, stackTrace);
			
			LoggingManager.Log(message);

			// Show an into-your-face popup only if this option is set to true in the global config.
			if (_globalConfig.showOOSPopupOnException)
			{
				Helpers.ShowOOSPopup();
			}
			else
			{
				Helpers.QueueErrorPopup("Unhandled Exception", message, (popup) =>
				{
					Relaunch();
				}, "Reset", PopupManager.ClosePopup, "Ignore", 100);
			}

			SendErrorToServerForLogging(message);
		}
	}
	
	/// <summary>
	/// Delegates are combined, so several overrides can be added; while any is attached,
	/// OnGenericSDKError calls them instead of its default handling.
	/// </summary>
	public void AddSDKErrorListenerOverride(Action<AlvitiaHTTPCode, string> callback)
	{
		_sdkErrorListenerOverride += callback;
	}
	
	public void RemoveSDKErrorListenerOverride(Action<AlvitiaHTTPCode, string> callback)
	{
		_sdkErrorListenerOverride -= callback;
	}
	
	private Action<AlvitiaHTTPCode, string> _sdkErrorListenerOverride;
	/// <summary>
	/// Default handling logs the status and error, dismisses everything on the purchase layer and
	/// shows the out-of-sync popup.
	/// </summary>
	private void OnGenericSDKError(AlvitiaHTTPCode statusCode, string error)
	{
		if (_sdkErrorListenerOverride != null)
		{
			_sdkErrorListenerOverride(statusCode, error);
		}
		else
		{
			LoggingManager.LogWarning("SDK Error: "+statusCode+", error: "+error);

			GetUIManager().QueueDismissAllFromLayer((int)UILayerEnums.PurchaseLayer);
			Helpers.ShowOOSPopup();
		}
	}

	public void AddManagedContainer <T> ()
	{
	}

	public void RemoveManagedContainer <T> ()
	{
	}
	
	public void ShowFPSCounter()
	{
		FPSCounterUIController.Show();
	}
	
	/// <summary>
	/// Forces the switch to the stall state even if a transition is in progress.
	/// </summary>
	public void EnterStalledFlow()
	{
		SwitchToState(StallState.StateKey, null, true);
	}

	private bool _hasFoundInsufficientSpace = false;
	/// <summary>
	/// Checks disk space at most every five seconds, and not at all once space has been found
	/// short; the result stays false after that. Example: with a limit of 104857600 bytes and
	/// 52428800 free, 50 MB is tracked and the popup shows 100 MB, and the only button quits.
	/// </summary>
	public bool CheckFreeDiskSpace()
	{
		if ( _hasFoundInsufficientSpace == false &&
			  Time.time - _lastCheckedDiskAt > 5.0f )
		{
			_lastCheckedDiskAt = Time.time;
			long freeDiskSpace = GetFreeDiskSpace();
			
			if(freeDiskSpace < GetGlobalConfig().freeDiskStorageError)
			{
				//log to server to determine device models and sizes
				long freeDiskMB = freeDiskSpace/(1024*1024);
				_trackingManager.TrackInsufficientDiskSpace(freeDiskMB);
				_hasFoundInsufficientSpace = true;
				
				EnterStalledFlow();
				
				string bodyText = GetLocalizationManager().T(
					"tf_insuff_disk_space_body",
					"free_mb",
					(GetGlobalConfig().freeDiskStorageError/(1024*1024)).ToString());
				
				Helpers.QueueImportantPopup(
					GetLocalizationManager().T("tf_insuff_disk_space_title"),
					bodyText,
					GetLocalizationManager().T("tf_android_quit_ok_button"), () =>
					{
						Application.Quit();
					},
					true);
			
			}
		}
		
		return !_hasFoundInsufficientSpace;
	}

	private string _socialAuthTimeoutPopupGuid = string.Empty;
	/// <summary>
	/// On social-auth timeout, a popup offers to wait, which only closes it, or to continue without
	/// social auth, which relaunches. Its guid is stored so the continued callback can cancel the
	/// popup if sign-in proceeds while it is still up.
	/// </summary>
	private void SetupSocialAuthTimeoutBehavior()
	{
		NetworkManager network = GetNetworkManager();

		network.socialAuthTimeoutCallback = () =>
		{
			_socialAuthTimeoutPopupGuid =
				Helpers.QueueConfirmPopup(
					_localizationManager.T("tf_social_auth_timeout_title"),
					_localizationManager.T("tf_social_auth_timeout_body"),
					(b) =>
					{
						_socialAuthTimeoutPopupGuid = string.Empty;
						b.Close();
					},
					_localizationManager.T("tf_social_auth_timeout_wait"),
					(b) =>
					{
						_socialAuthTimeoutPopupGuid = string.Empty;
						GetNetworkManager().HasUserDecidedToIgnoreSocialAuth = true;
						b.Close();
						Relaunch();
					},
					_localizationManager.T("tf_social_auth_timeout_continue"),
					false, true);
		};

		network.socialAuthContinuedCallback = () =>
		{
			if(!string.IsNullOrEmpty(_socialAuthTimeoutPopupGuid))
			{
				GetPopupManager().CancelPopup(_socialAuthTimeoutPopupGuid);
				_socialAuthTimeoutPopupGuid = string.Empty;
			}
		};
	}
	
	/// <summary>
	/// Stalls the game and shows a popup whose only button relaunches.
	/// </summary>
	public void AssetSystemPanic(string err)
	{
		EnterStalledFlow();
		Helpers.QueueImportantPopup(GetLocalizationManager().T("tf_asset_system_panic_title"), GetLocalizationManager().T("tf_asset_system_panic_body"), GetLocalizationManager().T("tf_oos_button"), () =>
		{
			Relaunch();
		}, true);
	}

	#endregion
	#region controller accessors
	public HeroRankUpController GetHeroRankUpController(){return _heroRankUpController;}
	public HeroStatsUC GetHeroStatsController(){return _heroStatsController;}
	public HeroLevelUpUC GetHeroLevelUpController(){return _heroLevelUpController;}
	public HeroGearController GetHeroGearController(){return _heroGearController;}
	public MissionsUC GetMissionsController(){return _missionsController;}
	public LoadingScreenUC GetLoadingScreenController() {return _loadingScreenController;}
	public BattleUIController GetBattleUIController(){return _battleUIController;}
	public RateMeUIController GetRateMeController(){return _rateMeController;}
	public GachaPurchaseController GetGachaPurchaseController(){return _gachaPurchaseController;}
	public DailySpinUIController GetDailySpinUIController(){return _dailySpinUIController;}
	public HeroSkillTreeController GetSkillTreeController(){return _heroSkillTreeController;}
	public PvpUIController GetPvpUIController(){return _pvpUIController;}
	public HeroLibraryUIController GetHeroLibraryUIController(){return _heroLibraryUIController;}
	public VersusUIController GetVersusUIController(){return _versusUIController;}
	public WatchtowerV2Controller GetWatchtowerController(){return _watchtowerController;}
	public BatteryMonitor GetBatteryMonitor() { return _batteryMonitor; }
	#endregion

	#region battery monitoring methods
	/// <summary>
	/// Adds the usage tool to the proxy's game object only if none is attached yet, so a second
	/// call keeps the existing monitor.
	/// </summary>
	public void StartBatteryMonitoring()
	{
		var app = AppProxy.Instance;
		if (app.gameObject.GetComponent<BatteryUsageTool>() == null)
		{
			var batteryUsageTool = app.gameObject.AddComponent<BatteryUsageTool>();
			_batteryMonitor = new BatteryMonitor(batteryUsageTool);
		}
	}
	
	/// <summary>
	/// Unregisters the monitor from the tool and destroys the component if present; the monitor
	/// reference is cleared either way.
	/// </summary>
	public void StopBatteryMonitoring()
	{
		var app = AppProxy.Instance;
		var batteryUsageTool = app.gameObject.GetComponent<BatteryUsageTool>();
		if (batteryUsageTool != null)
		{
			batteryUsageTool.RemoveObserver(_batteryMonitor);
			UnityEngine.Object.DestroyObject(batteryUsageTool);
		}
		_batteryMonitor = null;
	}
	
	public bool IsMonitoringBattery()
	{
		return _batteryMonitor != null;
	}
	#endregion battery monitoring methods
}
