/*
 * Holds the local player's profile: it builds and tears down the per-feature managers, fills them
 * from profile JSON read from the server or from disk, works out currency balances with time-based
 * recharge, and sends player actions to the server. Setup must run before anything else, and
 * Teardown undoes it. Several Perform methods check their preconditions locally, build a
 * Json.Builder payload and hand it to SendProfileTransaction. That method stamps the asset version
 * on the payload and reloads the whole profile through Load whenever a response carries a user
 * object. It then calls the caller's callback. The DEBUG symbol defined here applies to this file
 * only.
 */
#define DEBUG

using System;
using System.Collections.Generic;
using UnityEngine;

public class Profile : IProfile, IProfileController
{
	/// <summary>
	/// Overwritten from Meta.Version on every Load of a non-null json; it is 0 until then.
	/// </summary>
	private int _version;
	/// <summary>
	/// Replaced only when the loaded JSON has a non-null id, so a later partial load without one
	/// keeps the earlier value.
	/// </summary>
	private string _id;
	private RalveRen _app;
	private LocalizationManager _localization;

	private ProfileData _profileData;

	/// <summary>
	/// Each manager below is created in Setup and filled from its own JSON section in Load.
	/// Teardown tears each one down and then nulls it.
	/// </summary>
	private ProfileDataController _dataController;
	private InventoryManager _inventoryManager;
	private OutpostManager _outpostManager;
	private CharacterManager _characterManager;
	private PvPNodeManager _pvpNodeManager;
	private SuperteamManager _superteamManager;
	private MessageManager _messageManager;
	private MissionManager _missionManager;
	private HarvestManager _harvestManager;
	private MapStateManager _mapStateManager;
	private LeaderboardManagerV2 _leaderboardManager;
	private DailyDripManager _dailyDripManager;
	private PvPMatchManager _pvpMatchManager;
	private BattleLogManager _battleLogManager;
	private BattlePreviewManager _battlePreviewManager;
	private ChatManager _chatManager;

	/// <summary>
	/// Event names this class passes to ObjectEvent when it queues events through the app's event
	/// manager.
	/// </summary>
	public static readonly string ProfileLoadedEventName = "ProfileLoaded";
	public static readonly string CurrencyChangedEventName = "CurrencyChanged";
	public static readonly string NumberOfCardsChangedEventName = "CardCountChanged";
	public static readonly string StaminaEnergyUpdatedEventName = "StaminaEnergyUpdated";
	public static readonly string TransactionSuccessfulEventName = "TransactionSuccessful";
	public static readonly string CharacterRankedUpEventName = "CharacterRankedUp";
	public static readonly string TalentsUpdatedEventName = "TalentsUpdated";

	/// <summary>
	/// Controller names passed as the first argument of SendProfileTransaction by the request
	/// methods below.
	/// </summary>
	public static readonly string ServerProfileController = "UserController";
	public static readonly string ServerDebugController = "DebugController";
	public static readonly string ServerWatchtowerController = "WatchtowerController";
	public static readonly string ServerDailySpinController = "DailySpinController";
	public static readonly string SurvivalModeController = "SurvivalModeController";
	public static readonly string ServerUserInit = "UserInit";

	/// <summary>
	/// Action names sent together with the controllers above. ServerTagWhoAmI appears here only in
	/// a log message.
	/// </summary>
	private static readonly string ServerResetProfile = "ResetProfile";
	private static readonly string ServerTagWhoAmI = "TagWhoAmI";
	private static readonly string ServerDORMEDORLogin = "DORMEDORLogin";
	private static readonly string ServerDORMEDORSignUp = "DORMEDORSignUp";
	private static readonly string ServerCustomerService = "CustomerService";

	private static readonly string ServerHarvestPveRewards = "HarvestPveRewards";
	private static readonly string ServerGetPveNodeState = "GetPveNodeState";
	private static readonly string ServerCreateDynamicExperiment = "CreateDynamicExperiment";

	private static readonly string ServerUnlockRoom = "UnlockRoom";
	private static readonly string ServerGetWatchtowerBadgingInfo = "GetWatchtowerBadgingInfo";
	private static readonly string ServerInspectProfile = "InspectProfile";

	private static readonly string ServerGetDailySpinInfo = "GetDailySpinInfo";
	private static readonly string ServerDailySpinRewards = "SpinRewards";

	private static readonly string SurvivalModeInfo = "GetSurvivalModeInfo";

	public int Version { get { return _version; } }
	public string ID { get { return _id; } }

	/// <summary>
	/// Gates SendProfileTransaction: while this is false, each request is logged and dropped, and
	/// neither callback runs. Nothing in this class sets it, so the owner must set it once the
	/// profile may talk to the server.
	/// </summary>
	public bool Ready { get; set; }
	/// <summary>
	/// Load sets this only when the JSON's levelUp entry is a boolean; otherwise the previous value
	/// stays.
	/// </summary>
	public bool LevelUp { get; set; }

	// Proxie varaibles for hiding MemberVar prefix
	public ProfileData ProfileData { get { return _profileData; } }
	public ProfileDataController ProfileDataController { get { return _dataController; } }
	public InventoryManager InventoryManager { get { return _inventoryManager; } }
	public OutpostManager OutpostManager { get { return _outpostManager; } }
	public CharacterManager CharacterManager { get { return _characterManager; } }
	public PvPNodeManager PvPNodeManager { get { return _pvpNodeManager; } }
	public SuperteamManager SuperteamManager { get { return _superteamManager; } }
	public MessageManager MessageManager { get { return _messageManager; } }
	public MissionManager MissionManager { get { return _missionManager; } }
	public HarvestManager HarvestManager { get { return _harvestManager; } }
	public MapStateManager MapStateManager { get { return _mapStateManager; } }
	public LeaderboardManagerV2 LeaderboardManager { get { return _leaderboardManager; } }
	public DailyDripManager DailyDripManager { get { return _dailyDripManager; } }
	public PvPMatchManager PvPMatchManager { get { return _pvpMatchManager; } }
	public BattleLogManager BattleLogManager { get { return _battleLogManager; } }
	public BattlePreviewManager BattlePreviewManager { get { return _battlePreviewManager; } }
	public ChatManager ChatManager { get { return _chatManager; } }
	public bool AllowLocalBundles { get { return _allowLocalBundles; } }

	/// <summary>
	/// Starts true. The end of every Load recomputes it from the JSON, the preload option and the
	/// quality settings, then pushes it to the asset manager.
	/// </summary>
	private bool _allowLocalBundles = true;

	//Clean up time test
	private int _cleanTimerTask = -1;

	/// <summary>
	/// Full path under Application.persistentDataPath, assigned in Setup; it is null before Setup
	/// runs.
	/// </summary>
	internal string LocalProfileFile { get; private set; }
	/// <summary>
	/// Resources path of the bundled profile, used while no local file exists yet.
	/// </summary>
	internal string DefaultProfileFile { get; private set; }
	/// <summary>
	/// True between Setup and Teardown. It does not show whether Load has run.
	/// </summary>
	public bool IsLoaded { get { return _isLoaded; } }
	private bool _isLoaded = false;

	/// <summary>
	/// Creates every manager against the given app and sets up the file paths.
	/// ProfileDataController is set up with this profile before ProfileData and the managers exist.
	/// Setup also registers the container and marks the profile as loaded. Load and
	/// SendProfileTransaction depend on the fields created here.
	/// </summary>
	public void Setup(RalveRen app)
	{
		_app = app;
		_localization = _app.GetLocalizationManager();
		_dataController = new ProfileDataController();
		_dataController.SetUp(this, app);
		_profileData = new ProfileData(app, this);
		// InventoryManager receives PreloadCharacterBundleByShardID as a callback that takes a
		// shard ID.
		_inventoryManager = new InventoryManager(app, PreloadCharacterBundleByShardID);
		_outpostManager = new OutpostManager(app, this);
		_characterManager = new CharacterManager(app);
		_superteamManager = new SuperteamManager(app, this);
		_messageManager = new MessageManager(app, this);
		_missionManager = new MissionManager(app);
		_harvestManager = new HarvestManager(app, this);
		_mapStateManager = new MapStateManager();
		_pvpNodeManager = new PvPNodeManager();
		_pvpNodeManager.Setup(_app.GetTrackingManager(), _app.GetProtoDB(), this, app.GetEventManager(), app.GetNetworkManager());

		_battlePreviewManager = new BattlePreviewManager(app, this);

		_leaderboardManager = new LeaderboardManagerV2();
		_leaderboardManager.Setup();
		_dailyDripManager = new DailyDripManager(this, _app.GetDailyDripStaticDataManager(), _app.GetLocalNofitQueue());

		_pvpMatchManager = new PvPMatchManager();
		_pvpMatchManager.Setup(app);

		_battleLogManager = new BattleLogManager();
		_battleLogManager.Setup(app);

		_chatManager = new ChatManager();
		_chatManager.Setup(app, this);

		LocalProfileFile = FileUtils.MakeFilePath(Application.persistentDataPath, Files.localProfileFilename);
		DefaultProfileFile = Files.defaultProfileFilename;

		// Paired with RemoveManagedContainer in Teardown.
		_app.AddManagedContainer<Profile>();
		_isLoaded = true;
	}

	/// <summary>
	/// Undoes Setup. It cancels the timer task and tears down each manager in turn. The app
	/// reference is dropped last because RemoveManagedContainer still needs it. It must follow
	/// Setup, and a second call would reach fields that are already null.
	/// </summary>
	public void Teardown()
	{
		_localization = null;

		_app.CancelTask(_cleanTimerTask);
		// Reset so a later Setup and Teardown cycle does not cancel an old task id.
		_cleanTimerTask = -1;

		_dataController.Teardown();
		_dataController = null;
		_profileData.Teardown();
		_profileData = null;
		_inventoryManager.Teardown();
		_inventoryManager = null;
		_outpostManager.Teardown();
		_outpostManager = null;
		_characterManager.Teardown();
		_characterManager = null;
		_superteamManager.Teardown();
		_superteamManager = null;
		_messageManager.Teardown();
		_messageManager = null;
		_missionManager.Teardown();
		_missionManager = null;
		_harvestManager.Teardown();
		_harvestManager = null;
		_mapStateManager.Teardown();
		_mapStateManager = null;
		_pvpNodeManager.Teardown();
		_pvpNodeManager = null;

		_battlePreviewManager.Teardown();
		_battlePreviewManager = null;

		_leaderboardManager.Teardown();
		_leaderboardManager = null;
		_dailyDripManager.Teardown();
		_dailyDripManager = null;

		_pvpMatchManager.Teardown();
		_pvpMatchManager = null;

		_battleLogManager.Teardown();
		_battleLogManager = null;

		_chatManager.Teardown();
		_chatManager = null;

		_app.RemoveManagedContainer<Profile>();
		_app = null;
		_isLoaded = false;
	}

	/// <summary>
	/// The body is empty, so shard IDs passed in by InventoryManager have no effect.
	/// </summary>
	void PreloadCharacterBundleByShardID(string shardID)
	{
	}

	/// <summary>
	/// File.Delete returns without error when the file is absent. Afterwards
	/// ReadLocalProfileFromDisk falls back to the bundled default.
	/// </summary>
	public void DeleteLocalProfile()
	{
		System.IO.File.Delete(LocalProfileFile);
	}

	/// <summary>
	/// Serializes the JSON and replaces LocalProfileFile's contents. An I/O or serialization
	/// exception is logged and reported as false instead of being thrown.
	/// </summary>
	private bool WriteLocalProfileToDisk(Json.Value profile)
	{
		bool success = true;
		try
		{
			System.IO.File.WriteAllText(LocalProfileFile, Json.Writer.Write(profile));
		}
		catch (Exception e)
		{
			LoggingManager.LogError("Failed to write local profile! " + e.Message + " " + e.StackTrace);
			success = false;
		}

		return success;
	}

	/// <summary>
	/// Returns the raw JSON text: the bundled default when no local file exists, otherwise the file
	/// contents. It returns null if reading the existing file throws.
	/// </summary>
	public string ReadLocalProfileFromDisk()
	{
		string localJSON = null;

		//only load the default profile the first time
		if (!System.IO.File.Exists(LocalProfileFile))
		{
			// Resources.Load takes the path without an extension and gives back an asset that is
			// cast to TextAsset.
			TextAsset defaultProfile = Resources.Load(DefaultProfileFile) as TextAsset;
			localJSON = defaultProfile.text;
		}
		else
		{
			try
			{
				localJSON =  System.IO.File.ReadAllText(LocalProfileFile);
			}
			catch (Exception e)
			{
				LoggingManager.LogError("Failed to read local profile! " + e.Message + " " + e.StackTrace);
			}
		}
		
		return localJSON;
	}

	/// <summary>
	/// Reads, parses and applies the local profile. It returns false for null or empty text and for
	/// any exception from the parser or from Load. An exception thrown partway through Load can
	/// leave earlier sections already applied.
	/// </summary>
	public bool LoadLocalProfileFromDisk()
	{
		bool success = true;
		string localJSON = ReadLocalProfileFromDisk();

		if(string.IsNullOrEmpty(localJSON))
		{
			success = false;
		}
		else
		{
			try
			{
				Json.Value localProfile = Json.Parser.Parse(localJSON);
				Load(localProfile);
			}
			catch (Exception e)
			{
				LoggingManager.LogError("Failed to parse local profile! " + e.Message + " " + e.StackTrace);
				success = false;
			}
		}

		return success;
	}


	/// <summary>
	/// Returns false in every case.
	/// </summary>
	public bool InWar()
	{
		return false;
	}

	/// <summary>
	/// Returns false in every case.
	/// </summary>
	public bool InLeague()
	{
		return false;
	}

	/// <summary>
	/// Returns true for any name.
	/// </summary>
	public bool IsValidSuperTeam(string superTeam)
	{
		return true;
	}

	/// <summary>
	/// Returns true for any equip type.
	/// </summary>
	public bool CanEquipDeployable(string equipType)
	{
		return true;

	}

	/// <summary>
	/// Empty body: no currency or item is deducted.
	/// </summary>
	public void DeductDeployableCost (string equipType)
	{ 
	}

	/// <summary>
	/// Looks up the superteam by index and returns its IconSprite value.
	/// </summary>
	public string GetSuperTeamImageByIndex(int id)
	{
		SuperteamInstance team = _superteamManager.GetSuperteamInstanceByIndex(id);

		return team.IconSprite;
	}

	/// <summary>
	/// Applies a full profile JSON. The raw balances are summed before and after loading, and
	/// CurrencyChanged is queued only when the two sums differ. Raw values leave out recharge. A
	/// gain in one currency offset by an equal loss in another keeps the sums equal, so no event is
	/// queued then. A null json skips every section but still recomputes local bundle permission,
	/// updates the asset manager and starts model downloads.
	/// </summary>
	public void Load(Json.Value json)
	{
		float startTime = Time.realtimeSinceStartup;

		long oldTotalCurrency = 0;
		// The names collected here are reused for the second sum at the end, so both totals cover
		// the same currencies.
		ProfileData.GetCurrencyNames(_tempCurrencyNames);
		for (int i = 0; i < _tempCurrencyNames.Count; i++)
		{
			oldTotalCurrency += ProfileData.GetCurrencyRaw(_tempCurrencyNames[i]);
		}

		if (!json.IsNull)
		{
			// A transaction response's user object without an id keeps the current id.
			if (!json["id"].IsNull)
			{
				_id = json["id"].AsString;
			}
			_profileData.Load(json["ProfileData"], _app.GetExperimentManager());
			// order matters
			_outpostManager.Load(json["OutpostData"]);
			_inventoryManager.Load(json["InventoryData"]);
			_characterManager.Load(json["CharacterData"]);
			_superteamManager.Load(json["SuperteamData"]);
			_missionManager.Load(json["MissionData"], json["MissionDataFinished"]);
			// The store reads the special offer section, then the same ProfileData section the
			// profile has just loaded.
			_app.GetStoreManagerV2().LoadSpecialOffer(json["SpecialOfferData"]);
			// Profile -> Store
			_app.GetStoreManagerV2().LoadProfileData(json["ProfileData"], _app.GetExperimentManager());

			// Battle instances are optional and need several static data sources to rebuild.
			if (!json["BattleInstances"].IsNull)
			{
				_outpostManager.LoadBattleInstances(
					json["BattleInstances"],
					_app.GetProgressionDataManager(),
					_app.GetAssetManager(),
					_app.GetProtoDB(),
					_app.GetGlobalConfig(),
					_app.GetCharacterAttributeIndex());
			}
			_messageManager.Load(json["MessageData"]);
			_harvestManager.Load(json["HarvestData"]);
			_mapStateManager.Load(json["MapStateData"]);
			_mapStateManager.LoadPveNodeData(json["PveNodeStateData"]);

			// The PvP node manager receives the whole JSON rather than a single section.
			_pvpNodeManager.Load(json);

			// Unlike id, Meta.Version is read without a null check.
			_version = json["Meta"]["Version"].AsInt;
			// The JSON value overrides the stored flag only when present. The preload option and
			// quality checks further down can still change it.
			_allowLocalBundles = json["AllowLocalBundles"].IsNull ? _allowLocalBundles : json["AllowLocalBundles"].AsBoolean;

			Json.Value levelUp = json["levelUp"];


			/** Leaderboard Profile Update **/
			if (!json["LeaderboardScores"].IsNull)
			{
				// Score deltas and expired claims are applied before the current leaderboard is
				// replaced.
				_leaderboardManager.UpdateLeaderboardDelta(json["LeaderboardScores"]);
			}
			if (!json["LeaderboardClaim"].IsNull)
			{
				_leaderboardManager.ClaimExpiredLeaderboards(json["LeaderboardClaim"]);
			}
			if (levelUp.IsBoolean)
			{
				LevelUp = levelUp.AsBoolean;
			}

			if (!json["CurrentLeaderboard"].IsNull)
			{
				_leaderboardManager.UpdateCurrentLeaderboard(json["CurrentLeaderboard"]);
			}


			// Passed with no null check, unlike the leaderboard sections above, so the inbox
			// manager also receives a missing section.
			_app.GetInboxManager().UpdateClaimableLeaderboards(json["ClaimableLeaderboards"]);

			// This section is tested with IsEmpty rather than IsNull, unlike the other optional
			// sections.
			if (!json["PvPMatchData"].IsEmpty)
			{
				_pvpMatchManager.Load(json["PvPMatchData"]);
			}

			if (!json["BattleLog"].IsNull)
			{
				_battleLogManager.Load(json["BattleLog"]);
			}

			_battlePreviewManager.Load(json["BattleStateData"]);
			_dailyDripManager.Load(json["DailyDrip"]);

			// Unlock All Eastereggv1
			MapStateManager.ForceUnlockAll = _profileData.Name == EENodeUnlockKey;
			_app.GetCampaignManager().ScheduleManager.ForceUnlockAll = _profileData.Name == EELiveEventUnlockKey;

			// Queued with this profile as the event object, before the login reward and chat
			// sections are applied.
			_app.GetEventManager().QueueEvent(new ObjectEvent(ProfileLoadedEventName, this));
			_app.GetLoginRewardManager().UpdateProfileData(json["DailyLogin"]);

			// chat blacklist must be loaded after chatManager initialized
			_chatManager.Load(json["Chat"]);
		}
		// A preload option above PreloadLevelTerminated lets the quality settings decide.
		// Otherwise local bundles are turned off, whatever the JSON said.
		int allowLocalOption = _app.GetOptionsManager().GetIntSlow(PhasePreloadManagerLoad.PreloadPhaseOptionsKey);
		if (allowLocalOption > PhasePreloadManagerLoad.PreloadLevelTerminated )
		{
			// GetExtra's out value replaces this default, and the flag changes only when the
			// quality settings define allowLocalBundles. For example, an extra of 0 gives false
			// and, the first time, shows the confirmation popup.
			int allowLocalFromQuality = 1;
			QualitySettingsManager qualityManager = _app.GetQualitySettingsManager();
			if (qualityManager.GetExtra("allowLocalBundles", out allowLocalFromQuality))
			{
				_allowLocalBundles = allowLocalFromQuality == 1;

				// HasSeen and TryMarkAsSeen keep the popup to a single showing per profile.
				if (!_allowLocalBundles && !ProfileData.HasSeen("allowLocalBundles"))
				{
					LocalizationManager localizationManager = _app.GetLocalizationManager();
					GenericConfirmController.ShowPopup(localizationManager.T("tf_disallow_local_assets_title"), localizationManager.T("tf_disallow_local_assets"), PopupManager.ClosePopup, localizationManager.T("tf_continue"), null, null, true, UILayerEnums.ConfirmationLayer);
					
					ProfileData.TryMarkAsSeen("allowLocalBundles", _app.GetTrackingManager());
				}
			}
		}
		else
		{
			_allowLocalBundles = false;
		}

		// The final value is sent to the asset manager on every Load, including loads of a null
		// json.
		_app.GetAssetManager().SetAllowLocalBundles(_allowLocalBundles);

		long newTotalCurrency = 0;
		for (int i = 0; i < _tempCurrencyNames.Count; i++)
		{
			newTotalCurrency += ProfileData.GetCurrencyRaw(_tempCurrencyNames[i]);
		}

		if (oldTotalCurrency != newTotalCurrency)
		{
			_app.GetEventManager().QueueEvent(new ObjectEvent(CurrencyChangedEventName));
		}

		// Runs at the end of every Load, so each server response that carries a user object starts
		// the prefetch loop again.
		DownloadUnlockableCharacterModels();

		float loadTime = Time.realtimeSinceStartup - startTime;
		LoggingManager.Log("Profile load took " + loadTime.ToString());
	}

	/// <summary>
	/// Walks the ownable character prototype ids and picks each one the player does not own but
	/// could unlock. For each, it builds a throwaway instance with an empty id only to resolve its
	/// model prefab's bundle name. It then starts downloading that bundle with no completion
	/// callback.
	/// </summary>
	private void DownloadUnlockableCharacterModels()
	{
		string[] _unlockableCharacters = _app.GetCharacterAttributeIndex().GetOwnableCharacterProtoIDs();
		HeroRankUpController rankUpController = _app.GetHeroRankUpController();
		HeroLibraryUIController libraryUIController = _app.GetHeroLibraryUIController();

		// Prefetch all unlockable character models
		for (int i = 0; i < _unlockableCharacters.Length; i++)
		{
			string curCharacterProtoID = _unlockableCharacters[i];
			
			if (!CharacterManager.OwnsCharacter(curCharacterProtoID) && rankUpController.CanUnlockCharacter(curCharacterProtoID, libraryUIController.CurrentProfileInspecting))
			{
				CharacterInstance curInstance = Helpers.GenerateCharacterInstance(_app, string.Empty, curCharacterProtoID, 0);
				uint bundleVersion = 0;
				int level = 0;

				// The bundle version and level outputs are discarded; only the bundle name is
				// used.
				string bundle = _app.GetAssetManifest().GetBundleName(curInstance.ViewEntry.ModelPrefabAsset, out bundleVersion, out level);
				_app.GetAssetManager().DownloadAsset(bundle, null);
			}
		}
	}

	#region API calls

	/// <summary>
	/// Central path for server calls. When _app is null or Ready is false, it only logs and
	/// returns, so neither callback runs. It adds assetVersion to the caller's data object,
	/// modifying it. If the network manager refuses to send, HandleLoadingError runs instead of the
	/// failure callback.
	/// </summary>
	public void SendProfileTransaction(string controller, string action, Json.Value data, Action<Json.Value> successCallback, Action<Json.Value> failureCallback = null, bool blocking = false)
	{
		if (_app == null)
		{
			LoggingManager.LogError("Trying to send profile transaction without app setup");
			return;
		}
		if (!Ready)
		{
			LoggingManager.LogError("Trying to send profile transaction before profile is ready");
			return;
		}

		data["assetVersion"] = Json.Factory.CreateInt(AssetVersion.globalAssetVersion);

		// Runs for any HTTP response. The profile reload, mission alerts and global config update
		// all happen before the status check, so they take effect even when the status is not OK.
		Action<AlvitiaHTTPCode, string, Json.Value> onSuccess = (statusCode, error, response) =>
		{
			Json.Value json = response;
			Json.Value user = json["user"];
			if (user.Type != Json.ValueType.Null)
			{
				// _dataController is null after Teardown, so a response arriving after Teardown
				// skips the reload.
				if (_dataController != null)
				{
					Load(user);
					_dataController.UpdateData();
				}
			}

			Json.Value missionAlerts = json["missionAlerts"];
			if (missionAlerts.Type != Json.ValueType.Null)
			{
				if (_missionManager != null)
				{
					_missionManager.HandleAlertJson(missionAlerts);
				}
			}

			Json.Value result = json["result"];

			Json.Value configData = result["globalConfigs"];

			if (configData.Type != Json.ValueType.Null)
			{
				if (configData.IsString)
				{
					// globalConfigs may arrive as a JSON string, which is parsed a second time, or
					// as an object used as it is. Any other type is ignored.
					Json.Value parsedConfigs = Json.Parser.Parse(configData.AsString);
					_app.SetupGlobalConfig(parsedConfigs);
				}
				else if (configData.IsObject)
				{
					_app.SetupGlobalConfig(configData);
				}
			}

			// On OK, GateCheck runs only when a success callback exists. That callback receives
			// only the result object, not the full response. TransactionSuccessful is queued
			// whether or not a callback exists.
			if (statusCode == AlvitiaHTTPCode.OK)
			{
				if (successCallback != null)
				{
					_app.GateCheck(json["extra"]);
					successCallback(result);
				}

				_app.GetEventManager().QueueEvent(new ObjectEvent(TransactionSuccessfulEventName));
			}
			else
			{
				// A non-OK status parses the error string as JSON for the failure callback. An
				// empty error gives the callback a Json null value.
				if (failureCallback != null)
				{
					Json.Value parsedError = Json.Factory.Null;
					if (!string.IsNullOrEmpty(error))
					{
						parsedError = Json.Parser.Parse(error);
					}
					failureCallback(parsedError);

				}
				else
				{
					LoggingManager.LogError("Got an HTTP Failure but no failure callback to process.");
				}
			}
		};

		// Runs when the request itself fails. It parses the error the same way as the non-OK
		// branch, but nothing is loaded because there is no response.
		Action<AlvitiaHTTPCode, string> onError = (statusCode, error) =>
		{
			if (failureCallback != null)
			{
				Json.Value parsedError = Json.Factory.Null;
				if (!string.IsNullOrEmpty(error))
				{
					parsedError = Json.Parser.Parse(error);
				}

				failureCallback(parsedError);
			}
			else
			{
				LoggingManager.LogError("We received a failure, but no failure callback was specified");
			}
		};

		if (!_app.GetNetworkManager().SendTransaction(controller, action, data, onSuccess, onError, blocking))
		{
			_app.HandleLoadingError("Error Sending Profile Transaction");
		}
	}

	/// <summary>
	/// Prefers the message field and falls back to error when message is null. It then logs the
	/// text and passes it to Helpers.ShowOOSPopup.
	/// </summary>
	private void HandleTransactionFailure(Json.Value error)
	{
		string errorString = error["message"].IsNull ? error["error"].AsString : error["message"].AsString;
		LoggingManager.LogWarning("Unhandled server error: " + errorString);
		Helpers.ShowOOSPopup(errorString);
	}
	#endregion

	#region Costs and Currencies
	/// <summary>
	/// Clears outCosts first, so the list ends empty for an unknown id. For each currency in
	/// Currency.AllCurrencies with a cost of zero or more, it adds the base cost plus a tax share
	/// of the player's current balance. For example, base 100, tax 5 and balance 2000 give 100 +
	/// floor(2000 * 0.05) = 200. Negative cost values leave that currency out.
	/// </summary>
	public bool GetCost(string id, List<Currency> outCosts)
	{
		outCosts.Clear();
		CostManager.Cost cost;
		bool found = _app.GetCostManager().GetCost(id, out cost);
		if (found)
		{
			outCosts.Capacity = Currency.AllCurrencies.Length;
			foreach (string currency in Currency.AllCurrencies)
			{
				int value = cost[currency];

				if (value >= 0)
				{
					float tax;
					if (cost.Tax != null && cost.Tax.TryGetValue(currency, out tax))
					{
						// GetCurrency includes recharge, and the long balance is cast to int
						// before the tax is applied.
						int currentAmount = (int)GetCurrency(currency);
						value += Mathf.FloorToInt(currentAmount * (tax / 100.0f));
					}

					outCosts.Add(new Currency(currency, value));
				}
			}
		}
		return found;
	}

	public int GetMaxHeroLevel()
	{
		ProgressionDataManager pdm = _app.GetProgressionDataManager();
		// Looks up the cap for the profile's current player level in the hero level cost table.
		HeroLevelCostData.PlayerLevel curPLevel = pdm.HeroLevelCostData.GetPlayerLevelData(_profileData.Level);

		return curPLevel.MaxHeroLevel;
	}

	/// <summary>
	/// Picks the cost id from the Antimatter balance. Below freePvELimit, PvE uses
	/// pve_start_free_battle; otherwise it uses pve_start_battle. PvP always uses pvp_start_battle.
	/// It returns true even when GetCost finds no entry, in which case outCosts is empty.
	/// </summary>
	public bool GetStartBattleCost(bool pvp, List<Currency> outCosts)
	{
		if (GetCurrency(Currency.Antimatter) < RalveRen.Instance.GetGlobalConfig().freePvELimit)
		{
			GetCost(pvp ? "pvp_start_battle" : "pve_start_free_battle", outCosts);
		}
		else
		{
			GetCost(pvp ? "pvp_start_battle" : "pve_start_battle", outCosts);
		}

		return true;
	}

	/// <summary>
	/// A currency missing from ProfileData.Currencies counts as 0, with a warning, so the check
	/// passes only for amounts of 0 or less. A present currency is read through GetCurrency, so
	/// recharge accrued since the last update counts.
	/// </summary>
	public bool HasEnoughCurrency(string currency, long amount)
	{
		bool success = false;
		long value = 0;

		if(!_profileData.Currencies.TryGetValue(currency, out value))
		{
			LoggingManager.LogWarning("No currency exists in profile named: " + currency);
		}
		else
		{
			value = GetCurrency(currency);
		}

		success = value >= amount;
		return success;
	}

	public bool HasEnoughCurrency(Currency currency)
	{
		return HasEnoughCurrency(currency.Type, currency.Value);
	}

	/// <summary>
	/// Stops at the first currency that falls short. An empty list counts as affordable.
	/// </summary>
	public bool HasEnoughCurrencies(List<Currency> currencies)
	{
		bool isAffordable = true;
		foreach (Currency cost in currencies)
		{
			if (!HasEnoughCurrency(cost))
			{
				isAffordable = false;
				break;
			}
		}

		return isAffordable;
	}

	/// <summary>
	/// Returns the stored amount plus recharge accrued since CurrenciesLastUpdate, without storing
	/// the result. Recharge applies only while the stored amount is below the soft max; at or above
	/// it the stored amount comes back unchanged. For example, with soft max 100, stored 90 and a
	/// rate of 0.5 per second, the currency is full 20 seconds after the last update. After 8
	/// seconds the result is floor(90 + 4) = 94; after 25 seconds it is 100.
	/// </summary>
	public long GetCurrency(string type)
	{
		long amount = 0;
		if (_profileData != null)
		{
			amount = _profileData.GetCurrencyRaw(type);

			// get recharge
			long amountMax = GetCurrencySoftMax(type);
			// GetCurrencySoftMax returns -1 for an out-of-range level, which makes amountOver
			// negative and skips recharge.
			long amountOver = amountMax - amount;
			CurrencyRechargeManager.CurrencyRecharge recharge = null;
			if (amountOver > 0 && _app != null && _app.GetCurrencyRechargeManager().TryGetRecharge(type, out recharge))
			{
				float rate = recharge.RechargeAmount/recharge.RechargeTick;

				// maxTS is the server time at which recharge reaches the soft max.
				long maxTS = _profileData.CurrenciesLastUpdate[type] + Mathf.FloorToInt(amountOver/rate);
				if (ServerTime.Now > maxTS)
				{
					amount = amountMax;
				}
				else
				{
					long tickedSecondsWorthOfIncrement =
						Mathf.FloorToInt(ServerTime.Now - _profileData.CurrenciesLastUpdate[type]);
					float totalIncrement = rate*tickedSecondsWorthOfIncrement;

					amount = Mathf.FloorToInt(amount + totalIncrement);

					// These clamps keep the result between 0 and the soft max. A server clock
					// behind the last update would otherwise give a negative increment.
					var newAmountMin = 0;
					if (amount < newAmountMin)
					{
						amount = newAmountMin;
					}

					if (amount > amountMax)
					{
						amount = amountMax;
					}
				}
			}
		}

		return amount;
	}

	/// <summary>
	/// Returns the seconds until the next whole unit of recharge. With one unit per 300 seconds,
	/// rateToTicks is 300; 1000 seconds after the last update, 1000 % 300 = 100, so 200 is
	/// returned. A value is returned even when the currency is already at its soft max. The result
	/// is 0 when the type has no recharge or the app is missing.
	/// </summary>
	public int GetCurrencyRechargeSeconds(string type)
	{
		CurrencyRechargeManager.CurrencyRecharge recharge = null;
		if (_app != null)
		{
			CurrencyRechargeManager cur = _app.GetCurrencyRechargeManager();
			if (cur != null && cur.TryGetRecharge(type, out recharge))
			{
				float rate = recharge.RechargeAmount/recharge.RechargeTick;

				DebugUtils.Assert(_profileData != null, "Profile (GetCurrencyRechargeSeconds): _profileData is null");
				int tickedSeconds = Mathf.FloorToInt(ServerTime.Now - _profileData.CurrenciesLastUpdate[type]);
				int rateToTicks = Mathf.CeilToInt(1/rate);
				int mod = tickedSeconds%rateToTicks;
				return rateToTicks - mod;
			}
		}

		return 0;
	}

	public long GetCurrencySoftMax(string type)
	{
		return GetCurrencySoftMax(type, 0);
	}

	/// <summary>
	/// Returns the soft cap at the player level plus levelOffset. It returns -1 when that level is
	/// 0 or below or above PlayerMaxLevel. Types other than Stamina and Energy get the large
	/// default, which acts as no cap.
	/// </summary>
	public long GetCurrencySoftMax(string type, int levelOffset)
	{
		// if we have an error, just return a ridiculous value
		long value = 999999999999999;

		int level = _profileData.Level + levelOffset;

		ProgressionDataManager pdm = _app.GetProgressionDataManager();

		if(level <= 0 || level > pdm.HeroLevelCostData.PlayerMaxLevel)
		{
			return -1;
		}

		HeroLevelCostData.PlayerLevel curPLevel = pdm.HeroLevelCostData.GetPlayerLevelData(level);

		if(type == Currency.Stamina)
		{
			value = curPLevel.PvPEnergySoft;
		}
		else if(type == Currency.Energy)
		{
			value = curPLevel.PvEEnergySoft;
		}

		return value;
	}

	/// <summary>
	/// Same table lookup as the soft max but at the current level and without a range check.
	/// TryAddCurrency uses it as its upper limit.
	/// </summary>
	public long GetCurrencyHardMax(string type)
	{
		// if we have an error, just return a ridiculous value
		long value = 999999999999999;

		int level = _profileData.Level;

		ProgressionDataManager pdm = _app.GetProgressionDataManager();

		HeroLevelCostData.PlayerLevel curPLevel = pdm.HeroLevelCostData.GetPlayerLevelData(level);

		if(type == Currency.Stamina)
		{
			value = curPLevel.PvPEnergyHard;
		}
		else if(type == Currency.Energy)
		{
			value = curPLevel.PvEEnergyHard;
		}

		return value;
	}

	/// <summary>
	/// Same result as HasEnoughCurrencies: it fails at the first cost that is not covered, and an
	/// empty list passes.
	/// </summary>
	public bool CanAfford(List<Currency> costs)
	{
		for (int i = 0, iMax = costs.Count; i < iMax; i++)
		{
			if (!HasEnoughCurrency(costs[i]))
			{
				return false;
			}
		}
		return true;
	}

	public bool TryAddCurrency(Currency cost, out long newValue, string analyticsSt1, string analyticsSt2, Json.Value analyticsExtra, bool clamp = false)
	{
		return TryAddCurrency(cost.Type, cost.Value, out newValue, analyticsSt1, analyticsSt2, analyticsExtra, clamp);
	}

	/// <summary>
	/// Negative amounts are handed to TryDeductCurrency with the sign flipped. Otherwise the
	/// recharge-inclusive balance plus the amount is compared with the hard max. Above the max,
	/// clamp stores the max; without clamp nothing changes and false is returned. For example,
	/// balance 95, hard max 100 and an add of 10 give 105: clamp stores 100, and no clamp fails.
	/// </summary>
	public bool TryAddCurrency(string type, long amount, out long newValue, string analyticsSt1, string analyticsSt2, Json.Value analyticsExtra, bool clamp = false)
	{
		bool success = true;

		if (amount < 0)
		{
			success = TryDeductCurrency(type, -amount, out newValue, clamp);
		}
		else
		{
			long oldValue = GetCurrency(type);
			long max = GetCurrencyHardMax(type);

			newValue = oldValue + amount;
			if (newValue > max)
			{
				if (clamp)
				{
					newValue = max;
				}
				else
				{
					success = false;
				}
			}

			if (success)
			{
				// Analytics are recorded before the balance is stored. System.Convert.ToInt32
				// throws OverflowException for an amount outside the int range, and the balance
				// then stays unchanged.
				_app.GetTrackingManager().AddCurrency(type, analyticsSt1, analyticsSt2, analyticsExtra, System.Convert.ToInt32(amount));
				_profileData.Currencies[type] = newValue;
				_app.GetEventManager().QueueEvent(new ObjectEvent(CurrencyChangedEventName, type));
			}
		}
		return success;
	}
		
	/// <summary>
	/// Adds each cost in order and stops at the first failure. Currencies added before that failure
	/// stay added.
	/// </summary>
	public bool AddCurrencies(List<Currency> costs, string analyticsSt1, string analyticsSt2, Json.Value analyticsExtra, bool clamp = false)
	{
		long newValue;
		for (int i = 0, iMax = costs.Count; i < iMax; i++)
		{
			if (!TryAddCurrency(costs[i], out newValue, analyticsSt1, analyticsSt2, analyticsExtra))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Deducts each cost in order and stops at the first failure. Deductions made before that
	/// failure stay in place.
	/// </summary>
	public bool DeductCurrencies(List<Currency> costs, bool clamp = false)
	{
		long newValue;
		for (int i = 0, iMax = costs.Count; i < iMax; i++)
		{
			if (!TryDeductCurrency(costs[i], out newValue))
			{
				return false;
			}
		}
		return true;
	}

	public bool TryDeductCurrency (Currency cost, out long newValue, bool clamp = false)
	{
		return TryDeductCurrency(cost.Type, cost.Value, out newValue, clamp);
	}

	/// <summary>
	/// A negative amount becomes an add tagged "deduct" for analytics. Otherwise a balance that
	/// would drop below zero either clamps to 0 or fails with no change. Unlike adding, this path
	/// makes no analytics call.
	/// </summary>
	public bool TryDeductCurrency(string type, long amount, out long newValue, bool clamp = false)
	{
		bool success = true;

		if ( amount < 0 )
		{
			success = TryAddCurrency(type, -amount, out newValue, "deduct", string.Empty, null, clamp);
		}
		else
		{
			long oldValue = GetCurrency(type);
			newValue = oldValue - amount;
			if ( newValue < 0 )
			{
				if ( clamp )
				{
					newValue = 0;
				}
				else
				{
					success = false;
				}
			}

			if ( success )
			{
				_profileData.Currencies[type] = newValue;
				_app.GetEventManager().QueueEvent(new ObjectEvent(CurrencyChangedEventName, type));
			}
		}
		return success;
	}

	#endregion

	#region Upgrades

	/// <summary>
	/// Returns a snapshot array of the upgrade ids, so callers can iterate while the timers change.
	/// </summary>
	public string[] GetActiveUpgradeIds()
	{
		List<string> ids = new List<string>();
		foreach (string upgradeId in _profileData.UpgradeTimers.Keys)
		{
			ids.Add(upgradeId);
		}

		return ids.ToArray();
	}

	public int GetNumActiveUpgrades()
	{
		return _profileData.UpgradeTimers.Count;
	}

	public bool IsBeingUpgraded(string upgradeName)
	{
		return _profileData.UpgradeTimers.ContainsKey(upgradeName);
	}

	/// <summary>
	/// Returns the end time stored in UpgradeTimers, or 0 when the upgrade is not running.
	/// </summary>
	public long GetUpgradeEndTime(string upgradeName)
	{
		long value;
		bool found = _profileData.UpgradeTimers.TryGetValue(upgradeName, out value);
		return found ? value : 0;
	}

	/// <summary>
	/// Never negative: finished or unknown upgrades give 0.
	/// </summary>
	public long GetUpgradeTimeRemaining(string upgradeName)
	{
		long serverNow = ServerTime.Now;
		long resultTime = GetUpgradeEndTime(upgradeName);
		return System.Math.Max(0, resultTime - serverNow);
	}

	//used for upgrade structures
	public string GetUpgradeTimeRemainingString(string upgradeName)
	{
		long timeRemaining = GetUpgradeTimeRemaining(upgradeName);
		return GetTimeRemainingString(timeRemaining);
	}

	/// <summary>
	/// Formats seconds as hours:minutes:seconds with two-digit fields, and hours do not wrap at a
	/// day. For example, 3725 gives 01:02:05 and 90000 gives 25:00:00.
	/// </summary>
	public static string GetTimeRemainingString(long timeRemaining)
	{
		long hours = timeRemaining / DateTimeSpanUtils.SecondsInHour;
		long minutes = (timeRemaining % DateTimeSpanUtils.SecondsInHour) / DateTimeSpanUtils.SecondsInMinute;
		long seconds = (timeRemaining % DateTimeSpanUtils.SecondsInHour) % DateTimeSpanUtils.SecondsInMinute;
		return string.Format("{0:00}:{1:00}:{2:00}", hours, minutes, seconds);
	}

	#endregion

	#region HeroRankUp
	/// <summary>
	/// Reads the rank-up cost for the character's current rank. The currency type name comes from
	/// the currency prototype named in the stats entry. costs is cleared and receives exactly one
	/// entry.
	/// </summary>
	public void GetCostToRankUpHero(CharacterInstance character, List<Currency> costs)
	{
		HeroStatsData.HeroStatsEntry heroStatsEntry = _app.GetProgressionDataManager().HeroStatsData.GetHeroStats(character.ProtoID, character.Rank);
		CurrencyPrototype currencyProto = _app.GetProtoDB().GetPrototype<CurrencyPrototype>(heroStatsEntry.RankUpCurrency);

		costs.Clear();
		costs.Add(new Currency(currencyProto.TypeName, heroStatsEntry.RankUpCost));
	}

	/// <summary>
	/// Evaluates the shard, currency and max-rank checks and logs each one that fails. On success
	/// it sends the request and then, without waiting for the response, updates local state: it
	/// deducts currencies, reduces shards, ranks the character up and queues TalentsUpdated.
	/// CharacterRankedUp is queued only from the server's success response. The return value
	/// reflects only the local checks.
	/// </summary>
	public bool PerformHeroRankUp(CharacterInstance character, Action<Json.Value> successCallback, Action<Json.Value> failureCallback = null)
	{
		DebugUtils.Assert(character != null, "Profile::PerforHeroRankUp Was Passed a Null Character Instance");
		ProgressionDataManager pdm = _app.GetProgressionDataManager();

		List<Currency> costs = new List<Currency>();

		GetCostToRankUpHero(character, costs);

		HeroStatsData.HeroStatsEntry heroStatsEntry = pdm.HeroStatsData.GetHeroStats(character.ProtoID, character.Rank);
		string shardNeeded = heroStatsEntry.RankUpItem;
		int shardCost = heroStatsEntry.RankUpItemQty;
		int numShards = InventoryManager.ShardInventoryData.GetItemStackCount(shardNeeded);

		bool success = true;

		if (numShards < shardCost)
		{
			success = false;
			LoggingManager.Log("PerformHeroRankUp: You require additional " + shardNeeded + " shards");
		}

		if (!CanAfford(costs))
		{
			success = false;
			LoggingManager.Log("PerformHeroRankUp: Cannot afford to rank up " + character.ID);
		}

		if (character.IsMaxRank(_app.GetGlobalConfig(), pdm))
		{
			success = false;
			LoggingManager.Log("PerformHeroRankUp: " + character.ID + " is already max rank.");
		}

		if (success)
		{
			Json.Builder data = new Json.Builder();
			data["CharacterProtoId"] = character.ProtoID;
			foreach (Currency cost in costs)
			{
				data["Cost"][cost.Type] = cost.Value;
			}
			SendProfileTransaction(CharacterInstance.ServerCharacterController, "RankUp", data,
									response =>
									{
										RalveRen.Instance.GetEventManager().QueueEvent(new ObjectEvent(CharacterRankedUpEventName, character.ProtoID));
										if (successCallback != null)
										{
											successCallback(response);
										}
									}, failureCallback, true);

			// Tracking receives the shard count left after the rank-up.
			RalveRen.Instance.GetTrackingManager().CharacterRankUp(character, costs, numShards - shardCost);
			DeductCurrencies(costs, false);
			InventoryManager.ShardInventoryData.SetItemStackCount(shardNeeded, numShards - shardCost);
			character.RankUp(_app.GetGlobalConfig(), _app.GetProgressionDataManager());
			_app.GetEventManager().QueueEvent(new ObjectEvent(TalentsUpdatedEventName, character.ID));

			// NTS Trigger
			if(character.GetRank() > 1)
			{
				// The presence key joins the prototype id and the new rank.
				string presenceString = character.GetPrototype().ProtoID + character.GetRank();
				RateMeUIHub.flagForShow("showRateMeRankUp", "characterRankUp", presenceString);
			}
		}
		return success;
	}
	#endregion

	#region MissionRewards
	/// <summary>
	/// Sends the request only when the mission is Collectable, and records tracking before sending.
	/// The return value tells whether the request was sent, not whether the server accepted it.
	/// </summary>
	public bool PerformCollectMission(string missionId, Action<Json.Value> successCallback, Action<Json.Value> failureCallback = null)
	{
		MissionInstance mission = this.MissionManager.GetMissionByProtoID(missionId);

		bool success = mission.State == MissionInstance.MissionState.Collectable;

		if(success)
		{
			_app.GetTrackingManager().TrackMissionCompletedRewardsCollected(mission);

			Json.Builder data = new Json.Builder();
			data["id"] = missionId;
			SendProfileTransaction(MissionManager.ServerAchievementController, "CollectMission", data, successCallback, failureCallback, true);
		}
		return success;
	}
	#endregion

	#region Developer Things
	/// <summary>
	/// Sends an empty object. Each failure shows a retry popup whose action calls this method
	/// again.
	/// </summary>
	public void ResetProfileOnServer()
	{
		Json.Value data = Json.Factory.CreateObject(null);
		
		// The error value passed in is ignored; the popup always shows the same localized key.
		Action<Json.Value> errorCallback = ( v => Helpers.ShowRetryErrorPopup("tf_cant_reset_profile", ResetProfileOnServer) );

		SendProfileTransaction(ServerProfileController, ServerResetProfile, data, ResetProfileCallback, errorCallback);
	}

	private void ResetProfileCallback(Json.Value jsonValue)
	{
		// The server's result is not read; AppProxy handles the rest of the reset.
		AppProxy.Instance.OnResetProfile();
	}

	/// <summary>
	/// Returns an empty string in every case.
	/// </summary>
	public static string WhoAmI()
	{
		return string.Empty;
	}

	/// <summary>
	/// Only logs; no request is sent.
	/// </summary>
	public void TagWhoAmI()
	{
		LoggingManager.Log("TagWhoAmI not valid on current OS: " + ServerTagWhoAmI);
	}

	private void WhoAmICallback(Json.Value jsonValue)
	{
	}
	#endregion

	/// <summary>
	/// Sends a single stub ID, and the caller chooses blocking. The multi-stub call below always
	/// blocks.
	/// </summary>
	public void RedeemCardStub(string cardStubID, Action<Json.Value> successCallback, Action<Json.Value> failureCallback, bool blocking)
	{
		Json.Builder data = new Json.Builder();
		data["StubID"] = cardStubID;
		SendProfileTransaction("InventoryController", "RedeemCardStub", data, successCallback, failureCallback, blocking);
	}

	public void RedeemMultipleCardStubs(List<string> stubIDs, Action<Json.Value> successCallback, Action<Json.Value> failureCallback)
	{
		Json.Builder data = new Json.Builder();
		// The list is converted into a JSON array of strings.
		data["StubIDList"] = Json.Builder.Build<string>(stubIDs, Json.Factory.CreateString);
		SendProfileTransaction("InventoryController", "RedeemMultipleCardStubs", data, successCallback, failureCallback, true);
	}

	/// <summary>
	/// Success is decided by whether the result's error field is null, not by the HTTP status. No
	/// transport failure callback is passed, so network failures and non-OK responses never reach
	/// failureCallback; SendProfileTransaction logs them instead.
	/// </summary>
	public void PerformDORMEDORLogin(DORMEDORLoginInfo info, Action successCallback, Action failureCallback)
	{
		Json.Builder jb = new Json.Builder();
		jb["email"] = info.email;
		jb["password"] = info.password;
		jb["optIn"] = info.optIn;
		jb["ageIn"] = info.ageIn;

		Action<Json.Value> onDORMEDORLoginResponse = (resp) =>
		{
			if (resp["error"].IsNull)
			{
				if (successCallback != null)
				{
					successCallback();
				}
			}
			else
			{
				if (failureCallback != null)
				{
					failureCallback();
				}
			}
		};

		SendProfileTransaction(ServerProfileController, ServerDORMEDORLogin, jb, onDORMEDORLoginResponse, null, true);
	}
	/// <summary>
	/// Same flow as login, but it sends age instead of ageIn and passes the server's error string
	/// to the failure callback.
	/// </summary>
	public void PerformDORMEDORSignUp(DORMEDORSignUpInfo info, Action successCallback, Action<string> failureCallback)
	{
		Json.Builder jb = new Json.Builder();
		jb["email"] = info.email;
		jb["password"] = info.password;
		jb["optIn"] = info.optIn;
		jb["age"] = info.age;

		Action<Json.Value> onDORMEDORLoginResponse = (resp) =>
		{
			if (resp["error"].IsNull)
			{
				if (successCallback != null)
				{
					successCallback();
				}
			}
			else
			{
				if (failureCallback != null)
				{
					failureCallback(resp["error"].AsString);
				}
			}
		};

		SendProfileTransaction(ServerProfileController, ServerDORMEDORSignUp, jb, onDORMEDORLoginResponse, null, true);
	}

	/// <summary>
	/// Occurrences of Environment.NewLine are removed from the issue text. The OS version comes
	/// from SystemInfo.operatingSystem rather than from the parameters.
	/// </summary>
	public void CustomerService(string language, string deviceType, string deviceSpecificTypeID, string deviceVariant, string continent, string issueType, string subject, string issue, string email, string userID, Action<Json.Value> successCallback, Action<Json.Value> failureCallback)
	{
		Json.Builder jb = new Json.Builder();
		jb["email"] = email;
		jb["language"] = language;
		jb["deviceType"] = deviceType;
		jb["deviceSpecific"] = deviceSpecificTypeID;
		jb["deviceVariant"] = deviceVariant;
		jb["osversion"] = SystemInfo.operatingSystem;
		jb["accountID"] = userID;
		jb["subject"] = subject;
		jb["issue"] = issue.Replace(System.Environment.NewLine, string.Empty);
		jb["issueType"] = issueType;
		jb["continent"] = continent;

		// The payload is logged in its final form just before it is sent.
		LoggingManager.Log("CustomerService: " + Json.Writer.Write(jb, true));
		SendProfileTransaction(ServerProfileController, ServerCustomerService, jb, successCallback, failureCallback, true);
	}

	/// <summary>
	/// Sends the battle, node and map ids to the battle controller with no local checks.
	/// </summary>
	public void PerformHarvestPveNode(string battleId, string nodeId, string mapId, string userID, Action<Json.Value> successCallback, Action<Json.Value> failureCallback)
	{
		Json.Builder jb = new Json.Builder();
		jb["battleId"] = battleId;
		jb["nodeId"] = nodeId;
		jb["mapId"] = mapId;

		SendProfileTransaction(OutpostManager.ServerBattleController, ServerHarvestPveRewards, jb, successCallback, failureCallback, true);
	}

	/// <summary>
	/// Same payload as the harvest call, sent under the node-state action.
	/// </summary>
	public void PerformGetPveNodeState(string battleId, string nodeId, string mapId, string userID, Action<Json.Value> successCallback, Action<Json.Value> failureCallback)
	{
		Json.Builder jb = new Json.Builder();
		jb["battleId"] = battleId;
		jb["nodeId"] = nodeId;
		jb["mapId"] = mapId;

		SendProfileTransaction(OutpostManager.ServerBattleController, ServerGetPveNodeState, jb, successCallback, failureCallback, true);
	}

	/// <summary>
	/// Asks the experiment controller to create an experiment with the given number of variants.
	/// </summary>
	public void PerformCreateDynamicExperiment(string experimentId, int variantCount, Action<Json.Value> successCallback, Action<Json.Value> failureCallback)
	{
		Json.Builder jb = new Json.Builder();
		jb["experimentId"] = experimentId;
		jb["variantCount"] = variantCount;

		SendProfileTransaction(ExperimentManager.ServerExperimentController, ServerCreateDynamicExperiment, jb, successCallback, failureCallback, true);
	}

	/// <summary>
	/// First checks that each requested XP item stack covers its ShoppingCartCount, stopping at the
	/// first shortfall. It then checks ownership, affordability and whether the character can still
	/// gain XP, and the first failing check supplies the reason given to failureCallback. Nothing
	/// changes locally: the server's result, routed through the wrapper, decides success.
	/// </summary>
	public void PerformApplyXPItemsToHero(string characterID, Dictionary<string, XpItemData> xpItemsToApply, List<Currency> costs, Action<Json.Value> successCallback, Action<string> failureCallback = null)
	{
		CharacterInstance character = CharacterManager.GetCharacterById(characterID);
		Inventory xpItems = _inventoryManager.XPItems;
		Dictionary<string, XPItemPrototype> xpItemPrototypes = new Dictionary<string, XPItemPrototype>();

		bool hasEnoughToLevelup = true;
		foreach (string protoId in xpItemsToApply.Keys)
		{
			XPItemPrototype proto = _app.GetProtoDB().GetPrototype<XPItemPrototype>(protoId);
			int numItemsInInv = xpItems.GetItemStackCount(protoId);
			int numItemsForLevelup = xpItemsToApply[protoId].ShoppingCartCount;

			hasEnoughToLevelup = hasEnoughToLevelup && (numItemsInInv >= numItemsForLevelup);

			if (!hasEnoughToLevelup)
			{
				break;
			}

			xpItemPrototypes[protoId] = proto;
		}

		bool success = true;
		string failureReason = string.Empty;
		if (character == null || !_characterManager.OwnsCharacter(character.ProtoID))
		{
			success = false;
			failureReason = "Don't actually own this character";
		}
		else if (!hasEnoughToLevelup)
		{
			success = false;
			failureReason = "Don't actually have required items to level up.";
		}
		else if (!CanAfford(costs))
		{
			success = false;
			failureReason = "Cannot afford to level up";
		}
		else if (!character.CanGainXP(_app.GetProgressionDataManager(), this))
		{
			success = false;
			failureReason = "Cannot add more XP to character";
		}

		if (success)
		{
			Json.Builder data = new Json.Builder();

			data["CharacterId"] = character.ID;
			// XPItems maps each prototype id to its ShoppingCartCount.
			data["XPItems"] = Json.Builder.Build<XpItemData>(xpItemsToApply, delegate(XpItemData xpItem)
			{
				return Json.Factory.CreateInt(xpItem.ShoppingCartCount);
			});
			foreach (Currency cost in costs)
			{
				data["Cost"][cost.Type] = cost.Value;
			}

			RalveRen.Instance.GetTrackingManager().CharacterLevelUp(character, costs);
			Action<Json.Value> successCallbackWrapper = CreateSuccessWrapperCallback(successCallback, failureCallback);
			SendProfileTransaction("InventoryController", "ApplyXPItemsToHero", data, successCallbackWrapper, null, true);
		}
		else
		{
			LoggingManager.Log("PerformApplyXPItemsToHero: " + failureReason);
			if (failureCallback != null)
			{
				failureCallback(failureReason);
			}
		}
	}
	#region Gear Upgrades
	/// <summary>
	/// Raises the character's overall gear level by one. The character must meet the next gear
	/// level's level and rank requirements, have every gear piece already at that next level, and
	/// afford the HeroPoints cost. For example, at gear level 2 all pieces must first reach 3
	/// through PerformCharacterGearPieceLevelUp. An empty gear list passes the piece check.
	/// </summary>
	public void PerformCharacterGearLevelUp(string characterID, Action<Json.Value> successCallback, Action<string> failureCallback = null)
	{
		GearLevelData gearLevelData = _app.GetProgressionDataManager().GearLevelData;
		CharacterInstance character = CharacterManager.GetCharacterById(characterID);
		List<Currency> costs = new List<Currency>();

		int maxGearLevel = gearLevelData.GetGearMaxLevel();
		bool success = true;
		string failureReason = string.Empty;
		if (character == null || !_characterManager.OwnsCharacter(character.ProtoID))
		{
			success = false;
			failureReason = "Don't actually own this character";
		}
		else if (character.GearLevel == maxGearLevel)
		{
			success = false;
			failureReason = "Character is at max gear level";
		}
		else
		{
			int nextGearLevel = character.GearLevel + 1;
			int cost = gearLevelData.GetUpgradeCost(nextGearLevel);
			int requiredLevel = gearLevelData.GetCharacterLevelReq(nextGearLevel);
			int requiredRank = gearLevelData.GetCharacterRankReq(nextGearLevel);
			List<string> gear = character.Gear;
			costs.Add(new Currency(Currency.HeroPoints, cost));

			if (character.Level < requiredLevel)
			{
				success = false;
				failureReason = "Character level does not meet the new gear level requirement";
			}
			else if (character.Rank < requiredRank)
			{
				success = false;
				failureReason = "Character rank does not meet the new gear level requirement";
			}
			else if (gear.Exists(delegate(string gearProtoId) { return character.GetPieceOfGearLevel(gearProtoId) != nextGearLevel; }))
			{
				success = false;
				failureReason = "Not all the character gear pieces are at the level required";
			}
			else if (!CanAfford(costs))
			{
				success = false;
				failureReason = "Cannot afford to level up gear";
			}
		}

		if (success)
		{
			Json.Builder data = new Json.Builder();
			data["CharacterId"] = character.ID;
			foreach (Currency cost in costs)
			{
				data["Cost"][cost.Type] = cost.Value;
			}

			RalveRen.Instance.GetTrackingManager().GearRankUp(character, costs);
			Action<Json.Value> successCallbackWrapper = CreateSuccessWrapperCallback(successCallback, failureCallback);
			SendProfileTransaction(CharacterInstance.ServerCharacterController, "LevelUpGear", data, successCallbackWrapper, null, true);
		}
		else
		{
			LoggingManager.Log("PerformCharcterGearLevelUp: " + failureReason);
			if (failureCallback != null)
			{
				failureCallback(failureReason);
			}
		}
	}

	/// <summary>
	/// Raises one gear piece by one level. The piece must sit at exactly the character's current
	/// gear level, so pieces can be at most one level ahead of the character gear level. The recipe
	/// items and the HeroPoints cost from the piece's rank data for the next level are also
	/// required.
	/// </summary>
	public void PerformCharacterGearPieceLevelUp(string characterID, string gearProtoId, Action<Json.Value> successCallback, Action<string> failureCallback = null)
	{
		CharacterInstance character = CharacterManager.GetCharacterById(characterID);
		GearLevelData gearLevelData = _app.GetProgressionDataManager().GearLevelData;
		int maxGearPieceLevel = gearLevelData.GetGearMaxLevel();
		List<Currency> costs = new List<Currency>();

		bool success = true;
		string failureReason = string.Empty;
		if (character == null || !_characterManager.OwnsCharacter(character.ProtoID))
		{
			success = false;
			failureReason = "Don't actually own this character";
		}
		else if (!character.Gear.Contains(gearProtoId))
		{
			success = false;
			failureReason = "Character does not own the piece of gear";
		}
		else
		{
			int charGearLevel = character.GearLevel;
			int gearPieceLevel = character.GetPieceOfGearLevel(gearProtoId);
			int nextGearLevel = gearPieceLevel + 1;
			if (gearPieceLevel == maxGearPieceLevel)
			{
				success = false;
				failureReason = "Gear piece is at max level";
			}
			else
			{
				GearPrototype gear = _app.GetProtoDB().GetPrototype<GearPrototype>(gearProtoId);
				GearRankData rankData = gear.GetGearRankData(nextGearLevel);
				int cost = rankData.UpgradeCost;

				costs.Add(new Currency(Currency.HeroPoints, cost));

				if (gearPieceLevel != charGearLevel)
				{
					success = false;
					failureReason = "Gear piece cannot be level up until character gear is level up";
				}
				else if (!InventoryManager.CanFulfillGearRecipe(gearProtoId, nextGearLevel))
				{
					success = false;
					failureReason = "Don't actually have required items to level up the piece of gear";
				}
				else if (!CanAfford(costs))
				{
					success = false;
					failureReason = "Cannot afford to level up gear piece";
				}
			}
		}

		if (success)
		{
			Json.Builder data = new Json.Builder();
			data["CharacterId"] = character.ID;
			data["GearProtoId"] = gearProtoId;
			foreach (Currency cost in costs)
			{
				data["Cost"][cost.Type] = cost.Value;
			}

			RalveRen.Instance.GetTrackingManager().GearLevelUp(character, gearProtoId, costs);
			Action<Json.Value> successCallbackWrapper = CreateSuccessWrapperCallback(successCallback, failureCallback);
			SendProfileTransaction(CharacterInstance.ServerCharacterController, "LevelUpGearPiece", data, successCallbackWrapper, null, true);
		}
		else
		{
			LoggingManager.Log("PerformCharacterGearPieceLevelUp: " + failureReason);
			if (failureCallback != null)
			{
				failureCallback(failureReason);
			}
		}
	}
	#endregion

	#region Move Upgrades
	/// <summary>
	/// Builds the costs from the move upgrade's currency list, then checks in order: ownership,
	/// level, gear level, rank, ascended talent points, material recipe and currency. The first
	/// failure sets the reason passed to failureCallback.
	/// </summary>
	public void PerformCharacterMoveUpgrade(string characterID, string moveId, int upgradeLevel, bool isAscensionUpgrade,
											Action<Json.Value> successCallback, Action<string> failureCallback = null)
	{
		CharacterInstance character = CharacterManager.GetCharacterById(characterID);
		MoveData moveData = _app.GetProgressionDataManager().MoveData;

		MoveUpgrade moveUpgrade = moveData.GetMoveUpgradeDetails(moveId, upgradeLevel, isAscensionUpgrade);
		List<Currency> costs = new List<Currency>();
		for (int i = 0; i < moveUpgrade.CurrencyCosts.Count; i++)
		{
			MoveUpgradeCost moveUpgradeCost = moveUpgrade.CurrencyCosts[i];
			Currency currencyCost = new Currency(moveUpgradeCost.Id, moveUpgradeCost.Amount);
			costs.Add(currencyCost);
		}

		bool success = true;
		string failureReason = string.Empty;
		if (character == null || !_characterManager.OwnsCharacter(character.ProtoID))
		{
			success = false;
			failureReason = "Don't actually own this character";
		}
		else if (character.Level < moveUpgrade.LevelReq)
		{
			success = false;
			failureReason = "Character does not have the required level to upgrade move";
		}
		else if (character.GearLevel < moveUpgrade.GearReq)
		{
			success = false;
			failureReason = "Character does not have the required gear level to upgrade move";
		}
		else if (character.Rank < moveUpgrade.RankReq)
		{
			success = false;
			failureReason = "Character does not have the required rank to upgrade move";
		}
		else if (character.AscendedTalentPoints < moveUpgrade.AscendedPointsCost)
		{
			success = false;
			failureReason = "Character does not have enough ascended talent points to upgrade move";
		}
		else if (!InventoryManager.CanFulfillMoveUpgradeRecipe(moveUpgrade.MaterialCosts))
		{
			success = false;
			failureReason = "Don't actually have all the required items to upgrade move";
		}
		else if (!CanAfford(costs))
		{
			success = false;
			failureReason = "Cannot afford the move upgrade";
		}

		if (success)
		{
			Json.Builder data = new Json.Builder();
			data["CharacterId"] = character.ID;
			data["MoveId"] = moveId;
			data["UpgradeLevel"] = upgradeLevel;
			data["IsAscensionUpgrade"] = isAscensionUpgrade;
			// Cost starts as an empty object, so the payload carries a Cost entry even when the
			// upgrade has no currency costs.
			data["Cost"] = new Json.Builder(Json.Factory.CreateObject(null));
			foreach (Currency cost in costs)
			{
				data["Cost"][cost.Type] = cost.Value;
			}

			Action<Json.Value> successCallbackWrapper = CreateSuccessWrapperCallback(successCallback, failureCallback);
			SendProfileTransaction(CharacterInstance.ServerCharacterController, "UpgradeMove", data, successCallbackWrapper, null, true);
		}
		else
		{
			LoggingManager.Log("PerformCharacterMoveUpgrade: " + failureReason);
			if (failureCallback != null)
			{
				failureCallback(failureReason);
			}
		}
	}

	#endregion

	#region Watchtower Rooms And Badging
	/// <summary>
	/// Cost is added only when there are costs. No local affordability check is made; the server's
	/// result decides.
	/// </summary>
	public void UnlockWatchtowerRoom(string roomName, List<Currency> costs, Action<Json.Value> successCallback, Action<string> failureCallback = null)
	{
		Json.Builder data = new Json.Builder();
		data["RoomName"] = roomName;
		if (costs != null && costs.Count > 0)
		{
			for (int i = 0, iMax = costs.Count; i < iMax; i++)
			{
				Currency curCost = costs[i];
				data["Cost"][curCost.Type] = curCost.Value;
			}
		}

		Action<Json.Value> successCallbackWrapper = CreateSuccessWrapperCallback(successCallback, failureCallback);
		SendProfileTransaction(ServerWatchtowerController, ServerUnlockRoom, data, successCallbackWrapper, null, true);
	}

	public void GetWatchtowerBadgingInfo()
	{
		Json.Value data = Json.Factory.CreateObject(null);
		SendProfileTransaction(ServerWatchtowerController, ServerGetWatchtowerBadgingInfo, data, OnGetWatchtowerBadgingInfo, null, true);
	}

	/// <summary>
	/// Runs only on HTTP OK, with the result object. numRequests defaults to 0 when it is missing
	/// or not an integer. The alliance mission controller and the alliance cache receive the whole
	/// result before the two badge events are queued.
	/// </summary>
	private void OnGetWatchtowerBadgingInfo(Json.Value result)
	{
		if (result["success"].AsBoolean)
		{
			int requests = 0;
			if (result["numRequests"].IsInteger)
			{
				requests = result["numRequests"].AsInt;
			}

			_app.GetAllianceMissionController().OnRequestAllianceMissionInfo(result);
			ObjectEvent allianceRequestEvent = new ObjectEvent("UpdateAllianceRequestValue", requests);
			ObjectEvent allianceBadgeEvent =
				new ObjectEvent("UpdateAllianceMissionBadgeValue");

			_app.GetAllianceController().GetAllianceCacheProfile().UpdateData(_app.GetEventManager(), result);
			_app.GetEventManager().QueueEvent(allianceRequestEvent);
			_app.GetEventManager().QueueEvent(allianceBadgeEvent);
		}
		else
		{
			string error = result["error"].AsString;
			LoggingManager.LogError("Unable to Get WatchtowerBadgingInfo: " + error);
		}

	}
	#endregion

	#region HelperFunctions
	/// <summary>
	/// Turns an error field in a result into a string failure: a result with one goes to
	/// failureCallback as a string, and any other result goes to successCallback. In this class it
	/// is always paired with a null transport failure callback, so HTTP-level failures only produce
	/// a log entry.
	/// </summary>
	private Action<Json.Value> CreateSuccessWrapperCallback(Action<Json.Value> successCallback, Action<string> failureCallback)
	{
		return delegate(Json.Value result)
		{
			Json.Value resultError = result["error"];
			if (!resultError.IsNull)
			{
				if (failureCallback != null)
				{
					failureCallback(resultError.AsString);
				}
			}
			else
			{
				if (successCallback != null)
				{
					successCallback(result);
				}
			}
		};
	}
	#endregion

	#region InspectProfile
	/// <summary>
	/// A string error field counts as failure, and the whole result goes to onError; onError also
	/// serves as the transport failure callback. On success a new RemoteProfile is set up and
	/// loaded from the result with the other user's id, but only when onSuccess is given.
	/// </summary>
	public void PerformInspectProfile(string otherUserId, Action<IProfile> onSuccess, Action<Json.Value> onError = null)
	{
		Json.Builder data = new Json.Builder();
		data["OtherUserID"] = otherUserId;
		Action<Json.Value> inspectProfileCallback = delegate(Json.Value result)
		{
			if (result["error"].IsString)
			{
				if(onError != null)
				{
					onError(result);
				}
			}
			else
			{
				if(onSuccess != null)
				{
					RemoteProfile newRemoteProfile = new RemoteProfile();
					newRemoteProfile.Setup(_app);
					newRemoteProfile.Load(result, otherUserId);
					onSuccess(newRemoteProfile);
				}
			}
		};
		SendProfileTransaction(ServerProfileController, ServerInspectProfile, data, inspectProfileCallback, onError, true);
	}
	#endregion

	#region Daily Spin

	public void GetDailySpinRewards(CostManager.Cost cost, Action<Json.Value> successCallback, Action<string> failureCallback = null)
	{
		// The cost's entries are copied into the payload's Cost object as ints.
		List<Currency> costs = cost.AsList();

		Json.Value data = Json.Factory.CreateObject(null); 
		data["Cost"] = Json.Factory.CreateObject(null);

		for (int i = 0, iMax = costs.Count; i < iMax; ++i)
		{
			Currency currency = costs[i];
			data["Cost"][currency.Type] = Json.Factory.CreateInt(currency.Value);
		}

		Action<Json.Value> successCallbackWrapper = CreateSuccessWrapperCallback(successCallback, failureCallback);
		SendProfileTransaction(ServerDailySpinController, ServerDailySpinRewards, data, successCallbackWrapper, null, true);
	}

	/// <summary>
	/// Sends an empty request. Any error field in the result is routed to failureCallback.
	/// </summary>
	public void GetDailySpinInfo(Action<Json.Value> successCallback, Action<string> failureCallback = null)
	{
		Json.Value data = Json.Factory.CreateObject(null);
		Action<Json.Value> successCallbackWrapper = CreateSuccessWrapperCallback(successCallback, failureCallback);
		SendProfileTransaction(ServerDailySpinController, ServerGetDailySpinInfo, data, successCallbackWrapper, null, true);
	}

	#endregion

	#region Survival Mode

	/// <summary>
	/// Same request shape as GetDailySpinInfo, sent to the survival mode controller.
	/// </summary>
	public void GetSurvivalModeInfo(Action<Json.Value> successCallback, Action<string> failureCallback = null)
	{
		Json.Value data = Json.Factory.CreateObject(null);
		Action<Json.Value> successCallbackWrapper = CreateSuccessWrapperCallback(successCallback, failureCallback);
		SendProfileTransaction(SurvivalModeController, SurvivalModeInfo, data, successCallbackWrapper, null, true);
	}

	#endregion

	/// <summary>
	/// Same value as the ID property.
	/// </summary>
	public string GetID()
	{
		return _id;
	}

	/// <summary>
	/// Compared with the profile name in Load to set the two force-unlock flags.
	/// </summary>
	private static readonly string EELiveEventUnlockKey  = "nosioP yvI";
	private static readonly string EENodeUnlockKey = "arabraB nodroG";

	/// <summary>
	/// Scratch list for Load's before and after currency sums, kept across loads.
	/// </summary>
	private List<string> _tempCurrencyNames = new List<string>();
}
