using UnityEngine;
using System.Collections.Generic;
using Json;
using System;

/// <summary>
/// This class should only be used for small flags to toggle various stuff.
/// </summary>
public class GlobalConfigManager
{
	public Dictionary<String, BadgeDefinition> badgeDefinitions;

	public EventSettings eventSettings;

	public InboxSettings inboxSettings;

	public bool useLocalAssets;
	public bool useLocalData;
	public int pveNumOutpostsInFindTargets;
	public int slowConnectionMs;
	public int superteamCount;
	public int superteamHealingDiscountPercent;
	public bool allowClickOutSideTooltipToClose;
	public float survivalModeVictoryHealthRegenFactor;
	public string androidCallbackClass;
	public int slotSignificanceTeamLeader;
	public bool showOOSPopupOnException;
	public string[] globalPostEncounterEffects;
	public AnimationAction rpgPlayerDeathAnimation;
	public bool debugAbilityAlwaysTriggerCamera = false;
	public bool debugAbilityNeverTriggerCamera = false;

	public CombatUtils.Matchup[] attackMatchups;
	public Dictionary<CombatUtils.AttackSeverity, float> matchupBonuses;

	public Dictionary<CombatUtils.AttackSeverity, AnimationAction> hitReactStates;
	public Dictionary<CombatUtils.AttackSeverity, CombatTextPlayer.CombatTextBehavior> hitSeverityTextBehavior;

	public IntRGBColor[] rarityPrimeColors;
	public IntRGBColor[] raritySubColors;
	public IntRGBColor[] abilityIconRankColors;
	public IntRGBColor healthBarDefenderColor;
	public IntRGBColor healthBarCapDefenderColor;
	public IntRGBColor healthBarAttackerColor;
	public IntRGBColor healthBarCapAttackerColor;

	public string assetBaseURL = string.Empty;
	public string dataBaseURL = string.Empty;
	public string overrideInfoServiceBaseUrl = string.Empty;
	string _assetProtocol = string.Empty;
	string _dataProtocol = string.Empty;
	public string assetEnvironment = string.Empty;
	public string debugLanguageOverride = string.Empty;
	public string gameServerEnv = string.Empty;
	public string localProfileFilename = string.Empty;
	public string launchScene = string.Empty;
	public string levelLoadScene = string.Empty;
	public long lengthOfDay = (long)(3600 * 28);
	public long lengthOfSlice = (long)(3600 * 4);
	public string splashScreenUI = string.Empty;
	public string buildServerAssetBaseURL = string.Empty;
	public long minimumGatewayCollectTime = 30; //seconds
	public int gatewayCollectRate = 1;
	public int secondsToPreventCollectAndAbandonAfterOutpostClaim = 3600;

	public bool pointDeviceToLocalhost = false;

	public string debugLaunchScreen = "debugLaunch";
	public bool enableQALanguage = false;
	public bool preventSceneLoad = false;
	public bool statsWriteToFile = false;
	public int findTargetsRefreshCooldown = 300;
	public int essenceHarvestCooldownSeconds = 300;
	public bool enableButtonRolloverBehavior = true;
	public float cardSlotCameraShake = 0.001f;
	public float cardExplodeCameraShake = 0.15f;
	public float inactiveTimeToAllowSleep = 300; // seconds in background before allowing sleep mode to engage
	public int survivalModeMaxTeamSize = 4;

	public string iOSPlatformAuthURL = "prefs://root=GameCenter";
	public float socialAuthTimeout = 2.0f;
	public string pvpMapProtoId = "proto_map_campaign1_map1_chapter2";
	public string pvpMatchFightCost = "pvp_start_battle_3";
	public string pvpMatchListRefreshCost = "pvp_start_battle_3";
	public string assetViewerUploadNamespace = "default";
	public string assetViewerUploadURL = "ftp://10.102.0.194:21/web/";
	public string assetViewerDownloadBaseURL = "http://10.102.0.194/AssetViewer/";
	public string languageOverride = string.Empty;
	public string androidCallbackPushNotificationsMethod = "PushNotificationsCallback";
	public int secondsInBackgroundReInitThreshold = 120;//seconds in background before force re-init at the next bootstrap


	//Tuning numbers
	public int battleDefaultLength = 90;//number of seconds (30 of setup and 60 of combat) all battles default to, if none are specified
	public int battleRandomSeed = 0;
	public int battleDefenderTeamDropTimeAssigned = 30;
	public int battleDefenderTeamDropTimePatrol = 45;

	public int coinFlipAttackerHealthRollMin = 3;
	public int coinFlipAttackerHealthRollMax = 10;
	public int coinFlipDefenderHealthRollMin = 5;
	public int coinFlipDefenderHealthRollMax = 10;

	public int superteamCentroidAggroRadius = 15;
	public int freePvELimit = 100;
	public int maxProfileNameLength = 16;
	public string knockIntoReactionPrototype = string.Empty;
	public bool endBattleOnDeath = true;
	public int leaderboardRefreshTime = 60;

	public int superteamCorruptionDecayConstant = 1000;

	public string strikerCounterTriggerEffect = string.Empty;
	public Dictionary<string, float> strikerCounterChances = new Dictionary<string, float>();

	public int universeToPercentValue = 1000;

	//Harvesting Formula
	public float harvestFormulaOutpostCorruptionDivisor = 28f;
	public float harvestFormulaSuperteamPowerDivisor = 7f;
	public float harvestFormulaAdditive = 10f;

	public Dictionary<string, string> dooberTypeToPrefabMap = new Dictionary<string, string>();
	public int superteamMaxHeroics=4;

	//This percent of an object's stamina is to be used in calculations for how much incoming damage they resist.
	//(you can always hit them, but every now and then they'll resist some dmg because of incoming dmg var)
	public float effectiveStaminaDefensePercent = 1f;

	public float loadingTipCycleTime = 15.0f;

	//number of seconds for the transactions server to complete, and how long it waits before timing out the request
	public long transactionRetryTimeoutS = 30;

	//Define the build environment, used by the Swrve analytics backend to decide on test or live data channel
	public string buildEnvironment = "Local";

	//Support email
	public string supportEmail = "mobilesupport@studio.example";
	public string supportSubject = "Mobile Game Support Ticket";

	//End user license agreement.
	public string eulaURL = "http://www.yahoo.com";
	public string faqURL = "http://support.studio.example";

	//CAMERA ANIMATIONS
	public string cameraAnimationVictory = "CameraAnimationVictory";
	public string cameraAnimationDefeat = "CameraAnimationDefeat";
	public string cameraAnimationEnemyIntro = "CameraAnimationDefeat";

	public CameraHealthModifier[] cameraHealthModifiers = new [] { new CameraHealthModifier(100, 0) };

	public float rpgTargetSelectHoldDurationToSpawnTooltip = 0.3f;
	public string rpgTargetSelectRingPrefab = "RPGAbilitySelectRing";

	// Base speed at which animations play
	public float combatAnimationSpeedNormal = 1f;
	public float combatAnimationSpeedFast = 2f;

	// Base speed at which combat text plays
	public float combatTextAnimationSpeedNormal = 1f;
	public float combatTextAnimationSpeedFast = 1.7f;

	public float[] rpgNodeAttackPointDistances = new float[] { 1f, 1.66f, 2.33f, 3f };

	public string rpgReviveVFX = string.Empty;
	public string watchtowerRoomUnlockVFX = string.Empty;

	public string TELNORENGameID = string.Empty;

	public float TextEffectDelay = 1.0f;

	//DAMAGE TEXT BEHAVIOR
	public CombatTextPlayer.CombatTextBehavior healTextBehavior = CombatTextPlayer.CombatTextBehavior.FloatUp;
	public CombatTextPlayer.CombatTextBehavior missTextBehavior = CombatTextPlayer.CombatTextBehavior.FloatUp;
	public CombatTextPlayer.CombatTextBehavior immuneTextBehavior = CombatTextPlayer.CombatTextBehavior.FloatUp;

	/// <summary>
	/// Which portion of the designed hp to heal by default
	/// </summary>
	public float targetHealPercentage = 1.0f;

	public Dictionary<string, IntRGBColor> damageTypeBgTints = new Dictionary<string, IntRGBColor>();
	public Dictionary<string, IntRGBColor> elementTints = new Dictionary<string, IntRGBColor>();
	public Dictionary<string, IntRGBColor> elementTopTints = new Dictionary<string, IntRGBColor>();
	// PERMISSIONS
	public int maxAsyncAssetDownloaders = 1;

	// ENCOUNTER PROTOIDS

	public string recallActionProtoID = "proto_combat_ability_recall";
	public string encounterBeamOutAbilityId = "proto_combat_ability_beam_out";
	public string encounterBeamInAbilityId = "proto_combat_ability_beam_in";
	public string recallActionLeaderProtoID = "proto_combat_ability_recall_leader";
	public string encounterBeamOutLeaderAbilityId = "proto_combat_ability_beam_out_leader";
	public string encounterBeamInLeaderAbilityId = "proto_combat_ability_beam_in_leader";

	public string menuBeamInEffectId = "proto_effect_set_vfx_teleport_in";
	public float menuBeamInDelay = 0.5f;
	public string menuBeamOutEffectId = "proto_effect_set_vfx_teleport_in";
	public float menuBeamOutDelay = 1.0f;

	public string heroLevelUpEffectId = "proto_effect_set_vfx_level_up";
	public string heroRankUpEffectId = "proto_effect_set_vfx_rank_up";
	public string heroFusionEffectId = "proto_effect_set_vfx_fusion_xp";

	public int minimumCombatAnimationFrames = 6; // combat actions and queued actions that play mid-combat need to play at least this many frames
	public bool alwaysIdleAt1xSpeed = true;

	public float cameraAbilityDistance = 2f;

	public float encounterCameraMoveTime = 1.0f;

	public int tiebreaker = 99;
	public int tiebreakerMultiplier = 100;

	public long pollTimeout = 60; //seconds

	public float animationRotateDuration = 0.2f;

	public string mapNodePvEAssetName = "MapNodePvE";
	public string mapNodePvPAssetName = "MapNodePvP";
	public string mapNodeEventAssetName = "MapNodeEvent";
	public string mapNodeBossAssetName = "MapNodeBoss";
	public float mapNodeScaleTime = 0.3f;
	public float mapNodeBossScale = 2.0f;
	public float mapNodeSelectionScale = 1.25f;

	public int maximumQueuedPopups = 10;

	public float touchHoldTime = 0.75f;

	//attack tuning
	public float strengthRateOfDecay = 1;
	public float agilityRateOfDecay = 1;
	public int minimumDamage = 1;
	public float combatMitigationBase = 4;
	public float combatMitigationNumeratorVariableMin = 1.0f;
	public float combatMitigationNumeratorVariableMax = 1.0f;
	public float healthBarColorTweenTime = 0.35f;
	public float healthBarValueTweenTime = 0.65f;
	public float healthBarSlideTweenTime = 0.4f;
	public float buttonGlowPulseMin = 0.5f;
	public float buttonGlowPulseSpeed = 3.0f;

	public Dictionary<string, int> hitReactFrames = new Dictionary<string, int>();

	public bool autoProtoDBImport = true;
	public float autoProtoDBInterval = 30.0f;

	public bool enableFTUE = true;

	//ANALYTICS
	public bool adjustTestMode = true;
	public string adjustId = string.Empty;

	public string facebookAppId = string.Empty;

	//hero power calculator
	public float strengthPowerScoreModifier = 1.0f;
	public float staminaPowerScoreModifier = 0.2857f;
	public float agilityPowerScoreModifier = 0.8f;

	public string talraTecURL = string.Empty;
	public int swrveAppId = -1;
	public string swrveApiKey = string.Empty;
	public string GCMSenderId = string.Empty;
	public string Base64PublicKey = string.Empty; //Billing public key

	public long missionExpirationWarningHours = 1L;

	public bool enableSocialPlatformAuth = true;

	public long freeDiskStorageError = 100 << 20;

	public bool enableFabricTools = true;

	//All in DevText
	public string endOfStoryTitle = "tf_EndOfStory_Title";
	public string endOfStoryDescription = "tf_EndOfStory_Description";
	public string endOfChapterTitle = "tf_EndOfChapter_Title";
	public string endOfChapterDescription = "tf_EndOfChapter_Description";

	//Thirty Days, default for now, will be specific to builds
	public int bundleCacheExpiration = 60 * 60 * 24 * 30;

	public float speedThreshold = 600f;

	public long specialOfferExpireNotificationTime = 0x0E10L;
	public long specialOfferExpireGracePeriod = 0x000FL;

	public Dictionary<string, string> urls = new Dictionary<string, string>();
	public int maximumHeroicRank = 5;

	public string arenaDebugOverrideScene = string.Empty;
	public string arenaDebugLayoutIndex = "-1";
	public string arenaDebugAttacker1 = string.Empty;
	public string arenaDebugAttacker2 = string.Empty;
	public string arenaDebugAttacker3 = string.Empty;
	public string arenaDebugAttacker4 = string.Empty;
	public string arenaDebugDefender1 = string.Empty;
	public string arenaDebugDefender2 = string.Empty;
	public string arenaDebugDefender3 = string.Empty;
	public string arenaDebugDefender4 = string.Empty;
	public Json.Value experimentData = Factory.Null;

	public float FindDropRateRare = 0.05f;
	public float FindDropRateLow = 0.30f;
	public float FindDropRateMed = 0.65f;
	public float FindDropRateHigh = 0.99f;
	public float FindDropRateGuaranteed = 1.00f;

	public int StoreSocialTabRollOver = 4;

	public Dictionary<string, bool> showRateMeBools = new Dictionary<string, bool>();
	public int rateMePopupDelay = 1000;
	public string appleStoreReviewURL = string.Empty;
	public string androidStoreReviewURL = string.Empty;
	public int bondsActivationRank = 3;

	public bool enableNativeShare = true;

	public class CameraHealthModifier
	{
		public int health;
		public int modifier;

		public CameraHealthModifier() { }

		public CameraHealthModifier(int health, int modifier)
		{
			this.health = health;
			this.modifier = modifier;
		}
	}

	public class EventSettings
	{
		public int subsequentDaysToView = 0;

		public int eventLimitTotal = -1;
		public int eventLimitPerSchedule = -1;
		public int eventLimitPerMap = -1;
		public int eventLimitPerDay = -1;

		public static EventSettings Parse(Value v)
		{
			return new EventSettings()
			{
				subsequentDaysToView = Converter.AsInt(v["subsequentDaysToView"], 0),
				eventLimitTotal = Converter.AsInt(v["eventLimitTotal"], -1),
				eventLimitPerSchedule = Converter.AsInt(v["eventLimitPerSchedule"], -1),
				eventLimitPerMap = Converter.AsInt(v["eventLimitPerMap"], -1),
				eventLimitPerDay = Converter.AsInt(v["eventLimitPerDay"], -1),
			};
		}
	}

	public class InboxSettings
	{
		public enum ItemCategory
		{
			Mail,
			News,
		}

		public class MessageFields
		{
			public string from;
			public string localizedFrom;
			public string buttonLabel;
			public int priority;

			public string GetFrom(LocalizationManager loc)
			{
				if (!string.IsNullOrEmpty(localizedFrom))
				{
					return loc.T(localizedFrom);
				}
				return from;
			}

			public static MessageFields Parse(Value v)
			{
				return new MessageFields()
				{
					from = Converter.AsString(v["from"]),
					localizedFrom = Converter.AsString(v["localizedFrom"]),
					buttonLabel = Converter.AsString(v["buttonLabel"]),
					priority = Converter.AsInt(v["priority"])
				};
			}
		}

		public MessageFields injectedEventMessages;
		public MessageFields injectedLoginBonusMessages;
		public MessageFields injectedLeaderboardClaimMessages;
		public bool injectLeaderboardClaims;
		public bool injectCurrentLoginBonuses;
		public bool injectUpcomingLoginBonuses;
		public bool injectCurrentEvents;
		public bool injectUpcomingEvents;
		public int daysNoticeOfUpcomingLoginBonuses;
		public bool autoSelectFirstItemOnOpen;
		public int messageLoadLimit;
		public float expirationTimerDangerZone;
		public float expirationTimerColorFadeDuration;

		public Dictionary<string, List<InboxMessage.MessageType>> categorization;

		public List<InboxForumItem> forumItems;

		public InboxSettings() { }

		public HashSet<InboxMessage.MessageType> GetMessageTypesForCategories(params ItemCategory[] categories)
		{
			var r = new HashSet<InboxMessage.MessageType>();
			for (int i = 0; i < categories.Length; ++i)
			{
				List<InboxMessage.MessageType> l;
				if (categorization.TryGetValue(categories[i].ToString(), out l))
				{
					for (int ii = 0; ii < l.Count; ++ii)
					{
						r.Add(l[ii]);
					}
				}
			}
			return r;
		}

		public static InboxSettings Parse(Value v)
		{
			return new InboxSettings()
			{
				injectedEventMessages = v["injectedEventMessages"].AsObject(MessageFields.Parse),
				injectedLoginBonusMessages = v["injectedLoginBonusMessages"].AsObject(MessageFields.Parse),
				injectedLeaderboardClaimMessages = v["injectedLeaderboardClaimMessages"].AsObject(MessageFields.Parse),
				injectLeaderboardClaims = Converter.AsBoolean(v["injectLeaderboardClaims"]),
				injectCurrentLoginBonuses = Converter.AsBoolean(v["injectCurrentLoginBonuses"]),
				injectUpcomingLoginBonuses = Converter.AsBoolean(v["injectUpcomingLoginBonuses"]),
				injectCurrentEvents = Converter.AsBoolean(v["injectCurrentEvents"]),
				injectUpcomingEvents = Converter.AsBoolean(v["injectUpcomingEvents"]),
				daysNoticeOfUpcomingLoginBonuses = Converter.AsInt(v["daysNoticeOfUpcomingLoginBonuses"]),
				autoSelectFirstItemOnOpen = Converter.AsBoolean(v["autoSelectFirstItemOnOpen"]),
				messageLoadLimit = Converter.AsInt(v["messageLoadLimit"]),
				expirationTimerDangerZone = Converter.AsFloat(v["expirationTimerDangerZone"]),
				expirationTimerColorFadeDuration = Converter.AsFloat(v["expirationTimerColorFadeDuration"]),
				categorization = v["categorization"].AsObjectDictionary((json) => json.AsEnumList<InboxMessage.MessageType>()),
				forumItems = v["forumItems"].AsObjectList(InboxForumItem.Parse)
			};
		}
	}

	public class BadgeDefinition
	{
		public bool enabled = true;
		public List<Input> inputs;
		public OutputFormat outputFormat;
		public Range outputValueRange;
		public Range enabledRange;

		public class Range
		{
			public int min;
			public int max;

			public static Range Parse(Value v)
			{
				return new Range()
				{
					min = Converter.AsInt(v["min"], Int32.MinValue),
					max = Converter.AsInt(v["max"], Int32.MaxValue)
				};
			}
		}

		public class Input
		{
			public BadgeInputType type;
			public Value args;
		}

		public static BadgeDefinition Parse(Value v)
		{
			var i = v["inputs"].AsObjectDictionary(x => x);
			var inputs = new List<Input>(i.Count);
			foreach (var kv in i)
			{
				inputs.Add(new Input()
				{
					type = Factory.CreateString(kv.Key).AsEnum<BadgeInputType>(),
					args = kv.Value
				});
			}
			
			return new BadgeDefinition()
			{
				inputs = inputs,
				enabled = Converter.AsBoolean(v["enabled"], true),
				outputFormat = v["outputFormat"].AsObject(OutputFormat.Parse),
				outputValueRange = v["outputValueRange"].AsObject(Range.Parse),
				enabledRange = v["enabledRange"].AsObject(Range.Parse)
			};
		}

		public class OutputFormat
		{
			public string lowCap = "tf_badge_lowCap";
			public string inRange = "tf_badge_inRange";
			public string highCap = "tf_badge_highCap";

			public static OutputFormat Parse(Value v)
			{
				var of = new OutputFormat();
				of.lowCap = Converter.AsString(v["lowCap"], of.lowCap);
				of.inRange = Converter.AsString(v["inRange"], of.inRange);
				of.highCap = Converter.AsString(v["highCap"], of.highCap);
				return of;
			}
		}
	}

	private OptionsManager _optionsManager;
	private static string ENV_OVERRIDE_KEY = "AssetEnv";

	public void SetDownloadProtocols(string assetProtocol, string dataProtocol)
	{
		_assetProtocol = assetProtocol;
		_dataProtocol = dataProtocol;
		return;
	}

	public static string StreamingAssetsPresentFileName = "aaaaaa_StreamingAssetsExist.txt";

	private static string BakedIPPath()
	{
		return StreamingAssetsLoader.GetFilePath(Files.pointDeviceToLocalhostSettingFile);
	}

	public static bool BakedServerIPExists()
	{
		string path = BakedIPPath();
		return System.IO.File.Exists(path);
	}

	public static void SetBakedServerIP(string ip)
	{
		if (BakedServerIPExists())
		{
			System.IO.File.Delete(BakedIPPath());
		}

		if(!string.IsNullOrEmpty(ip))
		{ 
			Json.Value o = Json.Factory.CreateObject();
			o["ip"] = Json.Factory.CreateString(ip);

			string s = Json.Writer.Write(o, true, "    ", 1024);
			System.IO.File.WriteAllText(BakedIPPath(), s);

			RewriteEnvConfig(ip);
		} else
		{
			RewriteEnvConfig("127.0.0.1");
		}
	}

	public static string GetBakedServerIP()
	{
		string ip = null;
		if (BakedServerIPExists())
		{
			string s = System.IO.File.ReadAllText(BakedIPPath());
			Json.Value jv = Json.Parser.Parse(s);

			ip = jv["ip"].AsString;
		}

		return ip;
	}

	private static void RewriteEnvConfig(string ip)
	{
		string path = FileUtils.MakeFilePath(Application.streamingAssetsPath, Files.envConfigFile);
		string s = System.IO.File.ReadAllText(path);
		Json.Value jv = Json.Parser.Parse(s);

		jv["localhost"]["defaultUrl"] = Json.Factory.CreateString("http://" + ip);
		FileUtils.MakeWritable(path);
		System.IO.File.WriteAllText(path, Json.Writer.Write(jv, true, "    ", 1024));
	}

	private void HandleURLProtocal(string url, List<KeyValuePair<string, string>> args, out bool shouldSwallowURL)
	{
		var i = args.FindIndex(x => x.Key == "name");
		if (i >= 0)
		{
			var v = args[i].Value;
			string biggerUrl;
			if (urls.TryGetValue(v, out biggerUrl))
			{
				Application.OpenURL(biggerUrl);
			}
		}
		shouldSwallowURL = true;
	}

	URLHandler _urlHandler;
	public void Setup(OptionsManager options, URLHandler urlHandler, string androidCallbackClassName)
	{
		_optionsManager = options;
		_urlHandler = urlHandler;
		androidCallbackClass = androidCallbackClassName;
		_handler = urlHandler.AddURLConfig("galtero", "url", HandleURLProtocal);
	}

	public void Teardown()
	{
		if (_urlHandler != null)
		{
			_urlHandler.RemoveURLConfig(_handler);
			_urlHandler = null;
		}
		_handler = null;

		_optionsManager = null;
		strikerCounterChances.Clear();
		dooberTypeToPrefabMap.Clear();
		if (matchupBonuses != null) matchupBonuses.Clear();
		if (hitReactStates != null) hitReactStates.Clear();
		if (hitSeverityTextBehavior != null) hitSeverityTextBehavior.Clear();
		hitReactFrames.Clear();
		showRateMeBools.Clear();
	}

	URLHandler.URLConfigHandle _handler;

	public void SetAssetEnvironment(string s)
	{
		_optionsManager.SetStringSlow(ENV_OVERRIDE_KEY, s);
	}

	public string GetAssetHost()
	{
		string host = null;
		if (BakedServerIPExists())
		{
			host = "http://" + GetBakedServerIP() + ":8080";
		}
		else if (useLocalAssets)
		{
			string path = UnityEngine.Application.dataPath;
			if (path.StartsWith("/"))
			{
				path = path.Substring(1);
			}

			host = FileUtils.MakeFilePath("file:///", path, "..", RalveRen.bundlesDir);
		}
		else if (gameServerEnv == "localhost")
		{
			host = FileUtils.MakeFilePath("http://" + UnityEngine.Network.player.ipAddress + ":8080");
		}
		else
		{
			host = FileUtils.MakeFilePath(_assetProtocol + "://" + assetBaseURL, "Assets");
		}

		return host;
	}

	public string GetDataHost()
	{
		string host = null;
		if (BakedServerIPExists())
		{
			host = "http://" + GetBakedServerIP() + ":8080";
		}
		else if (useLocalData)
		{
			string path = UnityEngine.Application.dataPath;
			if (path.StartsWith("/"))
			{
				path = path.Substring(1);
			}

			host = FileUtils.MakeFilePath("file:///", path, "..", RalveRen.bundlesDir);
		}
		else if (gameServerEnv == "localhost")
		{
			host = FileUtils.MakeFilePath("http://" + UnityEngine.Network.player.ipAddress + ":8080");
		}
		else
		{
			host = FileUtils.MakeFilePath(_dataProtocol + "://" + dataBaseURL, "Data");
		}

		return host;
	}

	public string GetAssetBundleURL(string playerType)
	{
		string assetHost = GetAssetHost();
		string url = null;

		if (!BakedServerIPExists()
		    && !useLocalAssets
		    && gameServerEnv != "localhost")
		{
			url = FileUtils.MakeFilePath(assetHost, "Bundles");
		}

		if (string.IsNullOrEmpty(url))
		{
			url = FileUtils.MakeFilePath(assetHost, AssetVersion.globalAssetVersion.ToString(), playerType);
		}
		return url;
	}

	public string GetDataBundleURL()
	{
		string dataHost = GetDataHost();
		string url = null;

		if (!BakedServerIPExists()
		    && !useLocalData
		    && gameServerEnv != "localhost")
		{
			url = FileUtils.MakeFilePath(dataHost, "GameData", AssetVersion.globalAssetVersion.ToString());
		}

		if (string.IsNullOrEmpty(url))
		{
			url = FileUtils.MakeFilePath(dataHost, AssetVersion.globalAssetVersion.ToString(), "GameData", RalveRen.Instance.GetPlatformName());
		}
		return url;
	}

	public string GetAssetURL(string playerType)
	{
		string assetHost = GetAssetHost();

		string url = null;

		if (!BakedServerIPExists()
		    && !useLocalAssets
		    && gameServerEnv != "localhost")
		{
			url = FileUtils.MakeFilePath(assetHost, playerType, AssetVersion.globalAssetVersion.ToString());
		}

		if (string.IsNullOrEmpty(url))
		{
			url = FileUtils.MakeFilePath(assetHost, AssetVersion.globalAssetVersion.ToString());
		}
		return url;
	}

	public string GetDataURL()
	{
		string dataHost = GetDataHost();

		string url = null;

		if (!BakedServerIPExists()
		    && !useLocalData
		    && gameServerEnv != "localhost")
		{
			url = FileUtils.MakeFilePath(dataHost, "Manifest", AssetVersion.globalAssetVersion.ToString());
		}

		if (string.IsNullOrEmpty(url))
		{
			url = FileUtils.MakeFilePath(dataHost, AssetVersion.globalAssetVersion.ToString());
		}

		return url;
	}

	public bool UseHashedBundleNames()
	{
		return !BakedServerIPExists() && gameServerEnv != "localhost";
	}

	protected string GetString(Json.Value v, string varName, string _default)
	{
		Json.Value varValue = v[varName];
		return varValue.IsEmpty ? _default : varValue.AsString;
	}

	protected int GetInt(Json.Value v, string varName, int _default)
	{
		Json.Value varValue = v[varName];
		return varValue.IsEmpty ? _default : varValue.AsInt;
	}

	protected float GetFloat(Json.Value v, string varName, float _default)
	{
		Json.Value varValue = v[varName];
		return varValue.IsEmpty ? _default : varValue.AsFloat;
	}

	protected bool GetBool(Json.Value v, string varName, bool _default)
	{
		Json.Value varValue = v[varName];
		return varValue.IsEmpty ? _default : varValue.AsBoolean;
	}

	protected long GetLong(Json.Value v, string varName, long _default)
	{
		Json.Value varValue = v[varName];
		return varValue.IsEmpty ? _default : varValue.AsLong;
	}

	protected IntRGBColor GetIntRGBColor(Json.Value v, string varName, IntRGBColor _default)
	{
		Json.Value varValue = v[varName];
		return varValue.IsEmpty ? _default : IntRGBColor.JsonToIntRGBColor(varValue);
	}

	protected void ParseIntoStringDict(Json.Value v, string varName, Dictionary<string, string> target)
	{
		Json.Value varValue = v[varName];
		if (target != null && !varValue.IsEmpty)
		{
			target.Clear();
			varValue.ForeachObject((key, value) => {
				target.Add(key, value.AsString);
			});
		}
	}

	protected void ParseIntoActionIntDict(Json.Value v, string varName, Dictionary<string, int> target)
	{
		Json.Value varValue = v[varName];
		if (target != null && !varValue.IsEmpty)
		{
			target.Clear();
			varValue.ForeachObject((key, value) => {
				target.Add(key, value.AsInt);
			});
		}
	}

	protected void ParseIntoBoolDict(Json.Value v, string varName, Dictionary<string, bool> target)
	{
		Json.Value varValue = v[varName];
		if (target != null && !varValue.IsEmpty)
		{
			target.Clear();
			varValue.ForeachObject(
				(key, value) =>
				{
					target.Add(key, value.AsBoolean);
				}
			);
		}
	}

	protected CombatUtils.AttackSeverity StringToSeverity(string sev)
	{
		CombatUtils.AttackSeverity effMatchup = CombatUtils.AttackSeverity.Normal;
		if (String.Compare(sev, "strong", true) == 0)
		{
			effMatchup = CombatUtils.AttackSeverity.Strong;
		}
		else if (String.Compare(sev, "weak", true) == 0)
		{
			effMatchup = CombatUtils.AttackSeverity.Weak;
		}
		return effMatchup;
	}

	protected BattleManager.DamageType StringToDamageType(string damageType)
	{
		return (BattleManager.DamageType) Enum.Parse(typeof(BattleManager.DamageType), damageType);
	}

	public void ParseFromJson(Json.Value v)
	{
		if (v == null || v.IsEmpty)
		{
			return;
		}

		overrideInfoServiceBaseUrl = GetString(v, "overrideInfoServiceBaseUrl", overrideInfoServiceBaseUrl);
		assetBaseURL = GetString(v, "assetBaseURL", assetBaseURL);
		dataBaseURL = GetString(v, "dataBaseURL", dataBaseURL);
		assetEnvironment = GetString(v, "assetEnvironment", assetEnvironment);
		gameServerEnv = GetString(v, "gameServerEnv", gameServerEnv);
		if (BakedServerIPExists())
		{
			gameServerEnv = "localhost";
		}
		debugLanguageOverride = GetString(v, "debugLanguageOverride", debugLanguageOverride);
		localProfileFilename = GetString(v, "localProfileFilename", localProfileFilename);
		launchScene = GetString(v, "launchScene", launchScene);
		levelLoadScene = GetString(v, "levelLoadScene", levelLoadScene);
		splashScreenUI = GetString(v, "splashScreenUI", splashScreenUI);
		buildServerAssetBaseURL = GetString(v, "buildServerAssetBaseURL", buildServerAssetBaseURL);
		debugLaunchScreen = GetString(v, "debugLaunchScreen", debugLaunchScreen);
		assetViewerUploadNamespace = GetString(v, "assetViewerUploadNamespace", assetViewerUploadNamespace);
		assetViewerUploadURL = GetString(v, "assetViewerUploadURL", assetViewerUploadURL);
		assetViewerDownloadBaseURL = GetString(v, "assetViewerDownloadBaseURL", assetViewerDownloadBaseURL);
		languageOverride = GetString(v, "languageOverride", languageOverride);
		androidCallbackClass = GetString(v, "androidCallbackClass", androidCallbackClass);
		androidCallbackPushNotificationsMethod = GetString(v, "androidCallbackPushNotificationsMethod", androidCallbackPushNotificationsMethod);
		knockIntoReactionPrototype = GetString(v, "knockIntoReactionPrototype", knockIntoReactionPrototype);
		strikerCounterTriggerEffect = GetString(v, "strikerCounterTriggerEffect", strikerCounterTriggerEffect);
		buildEnvironment = GetString(v, "buildEnvironment", buildEnvironment);
		supportEmail = GetString(v, "supportEmail", supportEmail);
		supportSubject = GetString(v, "supportSubject", supportSubject);
		eulaURL = GetString(v, "eulaURL", eulaURL);
		faqURL = GetString(v, "faqURL", faqURL);
		cameraAnimationVictory = GetString(v, "cameraAnimationVictory", cameraAnimationVictory);
		cameraAnimationDefeat = GetString(v, "cameraAnimationDefeat", cameraAnimationDefeat);
		cameraAnimationEnemyIntro = GetString(v, "cameraAnimationEnemyIntro", cameraAnimationEnemyIntro);
		rpgTargetSelectRingPrefab = GetString(v, "rpgTargetSelectRingPrefab", rpgTargetSelectRingPrefab);
		rpgReviveVFX = GetString(v, "rpgReviveVFX", rpgReviveVFX);
		watchtowerRoomUnlockVFX = GetString(v, "watchtowerRoomUnlockVFX", watchtowerRoomUnlockVFX);
		TELNORENGameID = GetString(v, "TELNORENGameID", TELNORENGameID);

		recallActionProtoID = GetString(v, "recallActionProtoID", recallActionProtoID);
		encounterBeamOutAbilityId = GetString(v, "encounterBeamOutAbilityId", encounterBeamOutAbilityId);
		encounterBeamInAbilityId = GetString(v, "encounterBeamInAbilityId", encounterBeamInAbilityId);
		recallActionLeaderProtoID = GetString(v, "recallActionLeaderProtoID", recallActionLeaderProtoID);
		encounterBeamOutLeaderAbilityId = GetString(v, "encounterBeamOutLeaderAbilityId", encounterBeamOutLeaderAbilityId);
		encounterBeamInLeaderAbilityId = GetString(v, "encounterBeamInLeaderAbilityId", encounterBeamInLeaderAbilityId);

		mapNodePvEAssetName = GetString(v, "mapNodePvEAssetName", mapNodePvEAssetName);
		mapNodePvPAssetName = GetString(v, "mapNodePvPAssetName", mapNodePvPAssetName);
		mapNodeEventAssetName = GetString(v, "mapNodeEventAssetName", mapNodeEventAssetName);
		mapNodeBossAssetName = GetString(v, "mapNodeBossAssetName", mapNodeBossAssetName);
		StreamingAssetsPresentFileName = GetString(v, "StreamingAssetsPresentFileName", StreamingAssetsPresentFileName);

		menuBeamInEffectId = GetString(v, "menuBeamInEffectId", menuBeamInEffectId);
		menuBeamOutEffectId = GetString(v, "menuBeamOutEffectId", menuBeamOutEffectId);

		heroLevelUpEffectId = GetString(v, "heroLevelUpEffectId", heroLevelUpEffectId);
		heroRankUpEffectId = GetString(v, "heroRankUpEffectId", heroRankUpEffectId);
		heroFusionEffectId = GetString(v, "heroFusionEffectId", heroFusionEffectId);

		autoProtoDBImport = GetBool(v, "autoProtoDBImport", autoProtoDBImport);
		autoProtoDBInterval = GetFloat(v, "autoProtoDBInterval", autoProtoDBInterval);

		pvpMapProtoId = GetString(v, "pvpMapProtoId", pvpMapProtoId);
		pvpMatchFightCost = GetString(v, "PvPMatchFightCost", pvpMatchFightCost);
		pvpMatchListRefreshCost = GetString(v, "PvPMatchListRefreshCost", pvpMatchListRefreshCost);
		pveNumOutpostsInFindTargets = GetInt(v, "pveNumOutpostsInFindTargets", pveNumOutpostsInFindTargets);
		slowConnectionMs = GetInt(v, "slowConnectionMs", slowConnectionMs);
		superteamCount = GetInt(v, "superteamCount", superteamCount);
		gatewayCollectRate = GetInt(v, "gatewayCollectRate", gatewayCollectRate);
		secondsToPreventCollectAndAbandonAfterOutpostClaim = GetInt(v, "secondsToPreventCollectAndAbandonAfterOutpostClaim", secondsToPreventCollectAndAbandonAfterOutpostClaim);
		superteamHealingDiscountPercent = GetInt(v, "superteamHealingDiscountPercent", superteamHealingDiscountPercent);
		findTargetsRefreshCooldown = GetInt(v, "findTargetsRefreshCooldown", findTargetsRefreshCooldown);
		essenceHarvestCooldownSeconds = GetInt(v, "essenceHarvestCooldownSeconds", essenceHarvestCooldownSeconds);
		secondsInBackgroundReInitThreshold = GetInt(v, "secondsInBackgroundReInitThreshold", secondsInBackgroundReInitThreshold);
		battleDefaultLength = GetInt(v, "battleDefaultLength", battleDefaultLength);
		battleDefenderTeamDropTimeAssigned = GetInt(v, "battleDefenderTeamDropTimeAssigned", battleDefenderTeamDropTimeAssigned);
		battleDefenderTeamDropTimePatrol = GetInt(v, "battleDefenderTeamDropTimePatrol", battleDefenderTeamDropTimePatrol);
		coinFlipAttackerHealthRollMin = GetInt(v, "coinFlipAttackerHealthRollMin", coinFlipAttackerHealthRollMin);
		coinFlipAttackerHealthRollMax = GetInt(v, "coinFlipAttackerHealthRollMax", coinFlipAttackerHealthRollMax);
		coinFlipDefenderHealthRollMin = GetInt(v, "coinFlipDefenderHealthRollMin", coinFlipDefenderHealthRollMin);
		coinFlipDefenderHealthRollMax = GetInt(v, "coinFlipDefenderHealthRollMax", coinFlipDefenderHealthRollMax);
		superteamCentroidAggroRadius = GetInt(v, "superteamCentroidAggroRadius", superteamCentroidAggroRadius);
		freePvELimit = GetInt(v, "freePvELimit", freePvELimit);
		maxProfileNameLength = GetInt(v, "maxProfileNameLength", maxProfileNameLength);
		leaderboardRefreshTime = GetInt(v, "leaderboardRefreshTime", leaderboardRefreshTime);
		superteamCorruptionDecayConstant = GetInt(v, "superteamCorruptionDecayConstant", superteamCorruptionDecayConstant);
		universeToPercentValue = GetInt(v, "universeToPercentValue", universeToPercentValue);
		slotSignificanceTeamLeader = GetInt(v, "slotSignificanceTeamLeader", slotSignificanceTeamLeader);
		superteamMaxHeroics = GetInt(v, "superteamMaxHeroics", superteamMaxHeroics);
		maxAsyncAssetDownloaders = GetInt(v, "maxAsyncAssetDownloaders", maxAsyncAssetDownloaders);

		minimumCombatAnimationFrames = GetInt(v, "minimumCombatAnimationFrames", minimumCombatAnimationFrames);
		tiebreaker = GetInt(v, "tiebreaker", tiebreaker);
		tiebreakerMultiplier = GetInt(v, "tiebreakerMultiplier", tiebreakerMultiplier);

		maximumQueuedPopups = GetInt(v, "maximumQueuedPopups", maximumQueuedPopups);
		cardSlotCameraShake = GetFloat(v, "cardSlotCameraShake", cardSlotCameraShake);
		cardExplodeCameraShake = GetFloat(v, "cardExplodeCameraShake", cardExplodeCameraShake);
		inactiveTimeToAllowSleep = GetFloat(v, "inactiveTimeToAllowSleep", inactiveTimeToAllowSleep);

		survivalModeVictoryHealthRegenFactor = GetFloat(v, "survivalModeVictoryHealthRegenFactor", survivalModeVictoryHealthRegenFactor);
		survivalModeMaxTeamSize = GetInt(v, "survivalModeMaxTeamSize", survivalModeMaxTeamSize);
		harvestFormulaOutpostCorruptionDivisor = GetFloat(v, "harvestFormulaOutpostCorruptionDivisor", harvestFormulaOutpostCorruptionDivisor);
		harvestFormulaSuperteamPowerDivisor = GetFloat(v, "harvestFormulaSuperteamPowerDivisor", harvestFormulaSuperteamPowerDivisor);
		harvestFormulaAdditive = GetFloat(v, "harvestFormulaAdditive", harvestFormulaAdditive);

		effectiveStaminaDefensePercent = GetFloat(v, "effectiveStaminaDefensePercent", effectiveStaminaDefensePercent);

		loadingTipCycleTime = GetFloat(v, "loadingTipCycleTime", loadingTipCycleTime);

		rpgTargetSelectHoldDurationToSpawnTooltip = GetFloat(v, "rpgTargetSelectHoldDurationToSpawnTooltip", rpgTargetSelectHoldDurationToSpawnTooltip);

		animationRotateDuration = GetFloat(v, "animationRotateDuration", animationRotateDuration);
		mapNodeScaleTime = GetFloat(v, "mapNodeScaleTime", mapNodeScaleTime);

		mapNodeBossScale = GetFloat(v, "mapNodeBossScale", mapNodeBossScale);
		mapNodeSelectionScale = GetFloat(v, "mapNodeSelectionScale", mapNodeSelectionScale);

		cameraAbilityDistance = GetFloat(v, "cameraAbilityDistance", cameraAbilityDistance);

		encounterCameraMoveTime = GetFloat(v, "encounterCameraMoveTime", encounterCameraMoveTime);
		targetHealPercentage = GetFloat(v, "targetHealPercentage", targetHealPercentage);

		touchHoldTime = GetFloat(v, "touchHoldTime", touchHoldTime);

		pointDeviceToLocalhost = GetBool(v, "pointDeviceToLocalhost", pointDeviceToLocalhost);
		enableQALanguage = GetBool(v, "enableQALanguage", enableQALanguage);
		useLocalAssets = GetBool(v, "useLocalAssets", useLocalAssets);
		useLocalData = GetBool(v, "useLocalData", useLocalData);
		enableButtonRolloverBehavior = GetBool(v, "enableButtonRolloverBehavior", enableButtonRolloverBehavior);
		allowClickOutSideTooltipToClose = GetBool(v, "allowClickOutSideTooltipToClose", allowClickOutSideTooltipToClose);
		endBattleOnDeath = GetBool(v, "endBattleOnDeath", endBattleOnDeath);
		showOOSPopupOnException = GetBool(v, "showOOSPopupOnException", showOOSPopupOnException);

		debugAbilityAlwaysTriggerCamera = GetBool(v, "debugAbilityAlwaysTriggerCamera", debugAbilityAlwaysTriggerCamera);
		debugAbilityNeverTriggerCamera = GetBool(v, "debugAbilityNeverTriggerCamera", debugAbilityNeverTriggerCamera);

		alwaysIdleAt1xSpeed = GetBool(v, "alwaysIdleAt1xSpeed", alwaysIdleAt1xSpeed);

		socialAuthTimeout = GetFloat(v, "socialAuthTimeout", socialAuthTimeout);
		iOSPlatformAuthURL = GetString(v, "iOSPlatformAuthURL", iOSPlatformAuthURL);

		rateMePopupDelay = GetInt(v, "rateMePopupDelay", rateMePopupDelay);
		appleStoreReviewURL = GetString(v, "appleStoreReviewURL", appleStoreReviewURL);
		androidStoreReviewURL = GetString(v, "androidStoreReviewURL", androidStoreReviewURL);

		lengthOfDay = GetLong(v, "lengthOfDay", lengthOfDay);
		lengthOfSlice = GetLong(v, "lengthOfSlice", lengthOfSlice);
		minimumGatewayCollectTime = GetLong(v, "minimumGatewayCollectTime", minimumGatewayCollectTime);
		transactionRetryTimeoutS = GetLong(v, "transactionRetryTimeoutS", transactionRetryTimeoutS);
		pollTimeout = GetLong(v, "pollTimeout", pollTimeout);
		menuBeamInDelay = GetFloat(v, "menuBeamInDelay", menuBeamInDelay);
		menuBeamOutDelay = GetFloat(v, "menuBeamOutDelay", menuBeamOutDelay);

		strengthPowerScoreModifier = GetFloat(v, "strengthPowerScoreModifier", strengthPowerScoreModifier);
		agilityPowerScoreModifier = GetFloat(v, "agilityPowerScoreModifier", agilityPowerScoreModifier);
		staminaPowerScoreModifier = GetFloat(v, "staminaPowerScoreModifier", staminaPowerScoreModifier);

		specialOfferExpireNotificationTime = GetLong(v, "specialOfferExpireNotificationTime", specialOfferExpireNotificationTime);
		specialOfferExpireGracePeriod = GetLong(v, "specialOfferExpireGracePeriod", specialOfferExpireGracePeriod);

		Json.Value strikerCounterChancesValue = v["strikerCounterChances"];
		if (!strikerCounterChancesValue.IsEmpty)
		{
			strikerCounterChances = strikerCounterChancesValue.AsObjectDictionary(Converter.AsFloat);
		}

		Json.Value dooberTypeToPrefabMapValue = v["dooberTypeToPrefabMap"];
		if (!dooberTypeToPrefabMapValue.IsEmpty)
		{
			dooberTypeToPrefabMap = dooberTypeToPrefabMapValue.AsObjectDictionary(Converter.AsString);
		}

		Json.Value hitReactStatesValue = v["hitReactStates"];
		if (!hitReactStatesValue.IsEmpty)
		{
			missTextBehavior = v["missTextBehavior"].AsEnum(missTextBehavior);
			hitReactStates = new Dictionary<CombatUtils.AttackSeverity, AnimationAction>();
			hitReactStatesValue.ForeachObject(
					(key, value) =>
					{
						CombatUtils.AttackSeverity effMatchup = StringToSeverity(key);
						AnimationAction action = value.AsEnum(AnimationAction.None);
						hitReactStates.Add(effMatchup, action);
					}
				);
		}

		healTextBehavior = v["healTextBehavior"].AsEnum(healTextBehavior);
		missTextBehavior = v["missTextBehavior"].AsEnum(missTextBehavior);
		immuneTextBehavior = v["immuneTextBehavior"].AsEnum(immuneTextBehavior);
		rpgPlayerDeathAnimation = v["rpgPlayerDeathAnimation"].AsEnum(rpgPlayerDeathAnimation);

		Json.Value hitSeverityTextBehaviorValue = v["hitSeverityTextBehavior"];
		if (!hitSeverityTextBehaviorValue.IsEmpty)
		{
			hitSeverityTextBehavior = new Dictionary<CombatUtils.AttackSeverity, CombatTextPlayer.CombatTextBehavior>();
			hitSeverityTextBehaviorValue.ForeachObject(
					(key, value) =>
					{
						CombatUtils.AttackSeverity effMatchup = StringToSeverity(key);
						CombatTextPlayer.CombatTextBehavior behavior = value.AsEnum(CombatTextPlayer.CombatTextBehavior.None);
						hitSeverityTextBehavior.Add(effMatchup, behavior);
					}
				);
		}

		healthBarDefenderColor = GetIntRGBColor(v, "healthBarDefenderColor", healthBarDefenderColor);
		healthBarCapDefenderColor = GetIntRGBColor(v, "healthBarCapDefenderColor", healthBarCapDefenderColor);
		healthBarAttackerColor = GetIntRGBColor(v, "healthBarAttackerColor", healthBarAttackerColor);
		healthBarCapAttackerColor = GetIntRGBColor(v, "healthBarCapAttackerColor", healthBarCapAttackerColor);

		Json.Value rarityPrimeColorsValue = v["rarityPrimeColors"];
		if (!rarityPrimeColorsValue.IsEmpty)
		{
			rarityPrimeColors = rarityPrimeColorsValue.AsObjectArray(IntRGBColor.JsonToIntRGBColor);
		}

		Json.Value raritySubColorsValue = v["raritySubColors"];
		if (!raritySubColorsValue.IsEmpty)
		{
			raritySubColors = raritySubColorsValue.AsObjectArray(IntRGBColor.JsonToIntRGBColor);
		}

		Json.Value abilityIconRankColorsValue = v["abilityIconRankColors"];
		if (!abilityIconRankColorsValue.IsEmpty)
		{
			abilityIconRankColors = abilityIconRankColorsValue.AsObjectArray(IntRGBColor.JsonToIntRGBColor);
		}

		Json.Value globalPostEncounterEffectsValue = v["globalPostEncounterEffects"];
		if (!globalPostEncounterEffectsValue.IsEmpty)
		{
			globalPostEncounterEffects = globalPostEncounterEffectsValue.AsStringArray(globalPostEncounterEffects);
		}
		combatAnimationSpeedNormal = GetFloat(v, "combatAnimationSpeedNormal", combatAnimationSpeedNormal);
		combatAnimationSpeedFast = GetFloat(v, "combatAnimationSpeedFast", combatAnimationSpeedFast);

		combatTextAnimationSpeedNormal = GetFloat(v, "combatTextAnimationSpeedNormal", combatTextAnimationSpeedNormal);
		combatTextAnimationSpeedFast = GetFloat(v, "combatTextAnimationSpeedFast", combatTextAnimationSpeedFast);

		Json.Value cameraHealthModifiersValue = v["cameraHealthModifiers"];
		if (!cameraHealthModifiersValue.IsEmpty)
		{
			cameraHealthModifiers = cameraHealthModifiersValue.AsObjectArray(camValue => new CameraHealthModifier(camValue["health"].AsInt, camValue["modifier"].AsInt));
		}

		Json.Value attackMatchupsValue = v["attackMatchups"];
		if (!attackMatchupsValue.IsEmpty)
		{
			attackMatchups = attackMatchupsValue.AsObjectArray(matchupValue =>
				{
					CombatUtils.Matchup newMatchup = new CombatUtils.Matchup();
					newMatchup.attacker = matchupValue["attacker"].AsEnum(newMatchup.attacker);
					Json.Value severityValue = matchupValue["severity"];
					if (!severityValue.IsEmpty)
					{
						newMatchup.severity.Clear();
						severityValue.ForeachObject((_k, _v) => {
							CombatUtils.AttackSeverity effMatchup = StringToSeverity(_v.AsString);
							BattleManager.DamageType damageType = StringToDamageType(_k);
							newMatchup.severity.Add(damageType, effMatchup);
						});
					}
					return newMatchup;
				});
		}

		Json.Value matchupBonusesValue = v["matchupBonuses"];
		if (!matchupBonusesValue.IsEmpty)
		{
			matchupBonuses = new Dictionary<CombatUtils.AttackSeverity, float>();
			matchupBonusesValue.ForeachObject((k, value) => {
				CombatUtils.AttackSeverity effMatchup = StringToSeverity(k);
				matchupBonuses.Add(effMatchup, value.AsFloat);
			});
		}

		strengthRateOfDecay = GetFloat(v, "strengthRateOfDecay", strengthRateOfDecay);
		agilityRateOfDecay = GetFloat(v, "agilityRateOfDecay", agilityRateOfDecay);
		minimumDamage = GetInt(v, "minimumDamage", minimumDamage);
		combatMitigationBase = GetFloat(v, "combatMitigationBase", combatMitigationBase);
		combatMitigationNumeratorVariableMin = GetFloat(v, "combatMitigationNumeratorVariableMin", combatMitigationNumeratorVariableMin);
		combatMitigationNumeratorVariableMax = GetFloat(v, "combatMitigationNumeratorVariableMax", combatMitigationNumeratorVariableMax);
		healthBarColorTweenTime = GetFloat(v, "healthBarSlideTweenTime", healthBarColorTweenTime);
		healthBarValueTweenTime = GetFloat(v, "healthBarValueTweenTime", healthBarValueTweenTime);
		healthBarSlideTweenTime = GetFloat(v, "healthBarSlideTweenTime", healthBarSlideTweenTime);

		Json.Value damageTypeBgTintsValue = v["damageTypeBgTints"];
		if (!damageTypeBgTintsValue.IsEmpty)
		{
			damageTypeBgTints = damageTypeBgTintsValue.AsObjectDictionary(IntRGBColor.JsonToIntRGBColor);
		}

		Json.Value elementTintsValue = v["elementTints"];
		if (!elementTintsValue.IsEmpty)
		{
			elementTints = elementTintsValue.AsObjectDictionary(IntRGBColor.JsonToIntRGBColor);
		}

		Json.Value elementTopTintsValue = v["elementTopTints"];
		if (!elementTopTintsValue.IsEmpty)
		{
			elementTopTints = elementTopTintsValue.AsObjectDictionary(IntRGBColor.JsonToIntRGBColor);
		}

		ParseIntoActionIntDict(v, "hitReactFrames", hitReactFrames);
		ParseIntoBoolDict(v, "showRateMeBools", showRateMeBools);
		
		buttonGlowPulseMin = GetFloat(v, "buttonGlowPulseMin", buttonGlowPulseMin);
		buttonGlowPulseSpeed = GetFloat(v, "buttonGlowPulseSpeed", buttonGlowPulseSpeed);

		enableFTUE = GetBool(v, "enableFTUE", enableFTUE);

		enableFabricTools = GetBool(v, "enableFabricTools", enableFabricTools);

		statsWriteToFile = GetBool(v, "statsWriteToFile", statsWriteToFile);

		string plTmp = String.Empty;
#if UNITY_WP8
		plTmp = "winphone";
#elif UNITY_ANDROID
		plTmp = "android";
#elif UNITY_WINRT
		plTmp = "winstore";
#else
		plTmp = "ios";
#endif
		string sTmp = Helpers.ValidDebugEnvironment(buildEnvironment) ? "development" : "production";

		sTmp = "production";

		Json.Value swrveVal = v["swrve"];
		if (!swrveVal.IsEmpty)
		{
			Json.Value swrveDataVal = swrveVal[plTmp][sTmp];
			swrveAppId = swrveDataVal["AppId"].AsInt;
			swrveApiKey = swrveDataVal["ApiKey"].AsString;
			GCMSenderId = swrveDataVal["GCMSenderId"].AsString;
		}

		Json.Value wbaVal = v["wba"];
		if (!wbaVal.IsEmpty)
		{
			talraTecURL = wbaVal[sTmp].AsString;
		}


		Json.Value inappVal = v["inappBilling"];
		if (!inappVal.IsEmpty)
		{
			Base64PublicKey = inappVal[plTmp][sTmp]["Base64PublicKey"].AsString;
		}

		Json.Value adjustVal = v["adjust"];
		if (!adjustVal.IsEmpty)
		{
			Json.Value adjustDataVal = adjustVal[plTmp][sTmp];
			adjustId = adjustDataVal["AdjustID"].AsString;
			adjustTestMode = adjustDataVal["TestMode"].AsBoolean;
		}

		Json.Value facebookVal = v["facebook"];
		if (!facebookVal.IsEmpty)
		{
			facebookAppId = v["facebook"][plTmp][sTmp]["AppID"].AsString;
		}


		missionExpirationWarningHours = GetLong(v, "missionExpirationWarningHours", missionExpirationWarningHours);
		enableSocialPlatformAuth = GetBool(v, "enableSocialPlatformAuth", true);
		freeDiskStorageError = GetLong(v, "freeDiskStorageError", 100 << 20);

		Json.Value experimentsValue = v["Experiments"];
		if (!experimentsValue.IsNull)
		{
			experimentData = Factory.Clone(experimentsValue);
		}

		badgeDefinitions = v["badges"].AsObjectDictionary(BadgeDefinition.Parse);

		if (!v["eventSettings"].IsEmpty)
		{
			eventSettings = v["eventSettings"].AsObject(EventSettings.Parse);
		}

		if (!v["inboxSettings"].IsEmpty)
		{
			inboxSettings = v["inboxSettings"].AsObject(InboxSettings.Parse);
		}

		endOfStoryTitle = GetString(v, "endOfStoryTitle", endOfStoryTitle);
		endOfStoryDescription = GetString(v, "endOfStoryDescription", endOfStoryDescription);
		endOfChapterTitle = GetString(v, "endOfChapterTitle", endOfChapterTitle);
		endOfChapterDescription = GetString(v, "endOfChapterDescription", endOfChapterDescription);
		battleRandomSeed = GetInt(v, "battleRandomSeed", battleRandomSeed);
		speedThreshold = GetFloat(v, "speedThreshold", speedThreshold);
		bundleCacheExpiration = GetInt(v, "bundleCacheExpiration", bundleCacheExpiration);
		TextEffectDelay = GetFloat(v, "TextEffectDelay", TextEffectDelay);

		ParseIntoStringDict(v, "urls", urls);

		maximumHeroicRank = GetInt(v, "maximumHeroicRank", maximumHeroicRank);

		Json.Value arenaOverrideScene = v["arenaDebugOverrideScene"];
		if (!arenaOverrideScene.IsEmpty)
		{
			arenaDebugOverrideScene = arenaOverrideScene.AsString;
		}
		arenaDebugLayoutIndex = GetString(v, "arenaDebugLayoutIndex", arenaDebugLayoutIndex);
		arenaDebugAttacker1 = GetString(v, "arenaDebugAttacker1", arenaDebugAttacker1);
		arenaDebugAttacker2 = GetString(v, "arenaDebugAttacker2", arenaDebugAttacker2);
		arenaDebugAttacker3 = GetString(v, "arenaDebugAttacker3", arenaDebugAttacker3);
		arenaDebugAttacker4 = GetString(v, "arenaDebugAttacker4", arenaDebugAttacker4);
		arenaDebugDefender1 = GetString(v, "arenaDebugDefender1", arenaDebugDefender1);
		arenaDebugDefender2 = GetString(v, "arenaDebugDefender2", arenaDebugDefender2);
		arenaDebugDefender3 = GetString(v, "arenaDebugDefender3", arenaDebugDefender3);
		arenaDebugDefender4 = GetString(v, "arenaDebugDefender4", arenaDebugDefender4);

		bondsActivationRank = GetInt(v, "bondsActivationRank", bondsActivationRank);

		FindDropRateRare = GetFloat(v, "FindDropRateRare", FindDropRateRare);
		FindDropRateLow = GetFloat(v, "FindDropRateLow", FindDropRateLow);
		FindDropRateMed = GetFloat(v, "FindDropRateMed", FindDropRateMed);
		FindDropRateHigh = GetFloat(v, "FindDropRateHigh", FindDropRateHigh);
		FindDropRateGuaranteed = GetFloat(v, "FindDropRateGuaranteed", FindDropRateGuaranteed);

		enableNativeShare = GetBool(v, "enableNativeShare", true);
		StoreSocialTabRollOver = GetInt(v, "StoreSocialTabRollOver", StoreSocialTabRollOver);

		enableHPFix = GetBool(v, "enableHPFix", enableHPFix);
	}

	public bool enableHPFix = false;
}
