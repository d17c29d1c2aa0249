/*
 * Central table of string constants: numeric format specifiers, prefab and data paths, data table
 * names, scene names and file names. Every member is static, so other code reads them by field
 * name without creating an instance.
 */
using UnityEngine;

public class Files
{
    /// <summary>
    /// "N0" is the .NET standard numeric format with group separators and no decimals:
    /// 1234567.ToString("N0") gives "1,234,567" under an English culture, and the separators follow
    /// the current culture.
    /// </summary>
    public static readonly string StandardNumberFormat = "N0";
    /// <summary>
    /// N1 keeps one rounded decimal, so 1234.56 gives "1,234.6"; N2 keeps two, so 1234.5 gives
    /// "1,234.50".
    /// </summary>
    public static readonly string SingleDecimalNumberFormat = "N1";
    public static readonly string TwoDecimalNumberFormat = "N2";

    /// <summary>
    /// Unlike the other fields this is a const, so its value is copied into each assembly that uses
    /// it at build time and those assemblies must be rebuilt when it changes. The static readonly
    /// fields are read at run time. A const can also be used in switch cases and attribute
    /// arguments.
    /// </summary>
    public const string GearFragment = "GearFragment";
 
    /// <summary>
    /// Values here come in three forms: slash-separated paths without an extension like this one,
    /// bare names such as AllianceEmblemNames, and names with an extension such as
    /// localProfileFilename. Keep each value's form when editing it.
    /// </summary>
    public static readonly string appProxyPrefab = "Prefabs/AppProxy";
    public static readonly string gamePhasesFile = "Data/GamePhases";
    public static readonly string uiPrefabPaths = "Data/UIPrefabPaths";
    public static readonly string talraTecFingerprintFile = "Data/SchemaFingerprints";
    public static readonly string ParatureIDs = "ParatureIDs";
    public static readonly string AllianceEmblemNames = "AllianceEmblemNames";
    public static readonly string uiRootPrefab = "Prefabs/UIRoot";
    public static readonly string androidBundlePreloadList = "Data/AndroidBundlesToPreload";
    public static readonly string bundlePreloadList = "Data/BundlesToPreload";
    /// <summary>
    /// localProfileFilename carries ".txt" while defaultProfileFilename is a "Data/" path without
    /// an extension, so the two are not the same name in two places.
    /// </summary>
    public static readonly string localProfileFilename = "LocalProfile.txt";
    public static readonly string defaultProfileFilename = "Data/DefaultProfile";
    public static readonly string buildNumberFile = "Data/BuildNumber";
    public static readonly string listOfBundlesPackagedWithBinary = "Data/BundlesToPackageWithBinary";
    public static readonly string staticBattleAssetsFile = "Data/StaticBattleAssets";
    /// <summary>
    /// These three folder values start at "Assets/", a different root from the "Prefabs/" paths
    /// above, and have no trailing slash.
    /// </summary>
    public static readonly string combatChoreographyPrefabFolder = "Assets/Prefabs/CombatChoreography";
    public static readonly string combatCameraPrefabFolder = "Assets/Prefabs/CombatCamera";
    public static readonly string abilityCameraPrefabFolder = "Assets/Prefabs/AbilityCamera";
    public static readonly string persistentHandleAssetList = "PersistentHandleAssets";
    public static readonly string experimentVariantDataSaveFile = "ExperimentData.json";
    public static readonly string creditsFile = "Data/Credits";
    public static readonly string textColorConfig = "Colors";
    public static readonly string textSurvivalModeRewards = "SurvivalModeRewardTiers";
    public static readonly string textSurvivalModeConfig = "SurvivalModeConf";
    public static readonly string characterAttributeIndex = "CharacterIndex";

    /// <summary>
    /// Holds a folder name with no trailing separator.
    /// </summary>
    public static readonly string localizationBinDir = "LocalizationBin";

    /// <summary>
    /// Holds a proto ID, not a file path.
    /// </summary>
    public static readonly string secondMapProtoID = "proto_map_campaign1_chapter2_normal";
    public static readonly string envConfigFile = "envConfig.json";
    public static readonly string LoadingScreenConfigFile = "LoadingScreens";
    public static readonly string InboxMessageDisplayFormatsFile = "InboxDisplayFormats";
    public static readonly string RateMeConfigFile = "RateMePopup";

    /// <summary>
    /// These are format strings with two placeholders: string.Format(assetManifestFile, "x", "y")
    /// gives "Assets.manifest.x.y.bin". Passing fewer than two arguments throws FormatException.
    /// </summary>
    public static readonly string assetManifestFile = "Assets.manifest.{0}.{1}.bin";
    /// <summary>
    /// Same two-placeholder layout as assetManifestFile, differing only in the leading "Data".
    /// </summary>
    public static readonly string dataManifestFile = "Data.manifest.{0}.{1}.bin";

    /// <summary>
    /// This value sits under "Data/", while the names from protoDBFile to costsFile are bare names
    /// with no folder.
    /// </summary>
    public static readonly string versionedFilesConfig = "Data/VersionedFiles";
    public static readonly string protoDBFile = "ProtoDB";
    public static readonly string protoDBMetaFile = "ProtoDBMetadata";
    public static readonly string upgradesFile = "Upgrades";
    public static readonly string currencyRechargeFile = "CurrencyRecharge";
    public static readonly string costsFile = "Costs";

    public static readonly string localNotifsFile = "LocalNotifs";

    public static readonly string combatAITuning = "CombatAITuning";
    public static readonly string dailyDripFile = "DailyDrip";

    public static readonly string localizedTextToLanguageMapping = "LocalizedTextToLanguageMapping";
    public static readonly string messageTemplatesFile = "MessageTemplates";
    public static readonly string iapCatalog_GooglePlayFile = "IAPCatalog_GooglePlay";
    public static readonly string iapCatalog_iTunesFile = "IAPCatalog_iTunes";
    public static readonly string watchtowerRoomsFile = "WatchtowerRooms";
    public static readonly string suggestionsFile = "ScreenSuggestions";
    public static readonly string animationStatesByContextFile = "AnimationStatesByContext";
    public static readonly string storeRefreshCostFile = "StoreRefreshes";
    public static readonly string qualitySettingsFile = "QualitySettings";
    public static readonly string uiSoundFile = "UISounds";
    public static readonly string ftueFile = "FTUE";

    /// <summary>
    /// deviceLoadingScene and launchScene hold scene names, not asset paths.
    /// </summary>
    public static readonly string deviceLoadingScene = "StartScene";
    public static readonly string launchScene = "WatchtowerV5_Scene";

    public static readonly string basePerformerPrefab = "Prefabs/BasePerformer";
    public static readonly string baseTacticalPerformerPrefab = "Prefabs/BaseTacticalPerformer";

    public static readonly string marketCardManagerPrefab = "Prefabs/MarketCardManager";
    /// <summary>
    /// affinityMatchDoinker further down holds this same path, so both fields name one prefab.
    /// </summary>
    public static readonly string targetSelectPrefab = "Prefabs/UI/RPGTargetSelect";
    public static readonly string blankCharacterPrefab = "Prefabs/Character_Loading_Idle_Orange";

    public static readonly string mapManagerPrefab = "Prefabs/MapManager";

    public static readonly string floatingCombatTextPrefabName = "Prefabs/UI/FloatingCombatText";

    public static readonly string androidSplashScreenPrefabName = "Prefabs/Android/AndroidSplashScreen";

    public static readonly string masteryIconPrefab = "Prefabs/UI/MasteryIcon";

    public static readonly string fadeToColorPrefab = "Prefabs/UI/FadeToColorUI";

    public static readonly string cardRoomCharacterProtoID = "proto_zatanna_c";

    /// <summary>
    /// The five card prefab fields run from suffix 0 to 4, matching Card01 to Card05 in the values,
    /// from Common at 0 up to UltraRare at 4.
    /// </summary>
    public static readonly string prefabCardRarity0 = "Card01_Common_prfb";
    public static readonly string prefabCardRarity1 = "Card02_Uncommon_prfb";
    public static readonly string prefabCardRarity2 = "Card03_Rare_prfb";
    public static readonly string prefabCardRarity3 = "Card04_VeryRare_prfb";
    public static readonly string prefabCardRarity4 = "Card05_UltraRare_prfb";

    /// <summary>
    /// These element names have no folder, unlike the "Prefabs/UI/" paths below.
    /// </summary>
    public static readonly string prefabElementGem = "GemAssemblerPrefab";
    public static readonly string prefabNameElementGear = "GearElementV2";
    public static readonly string prefabNameElementRecipe = "RecipeElementV2";
    public static readonly string prefabNameElementXP = "XPElementV2";
    public static readonly string prefabShardPortrait = "PortraitFrame";


    public static readonly string nodeTimer = "Prefabs/UI/NodeTimerUI";
    public static readonly string healthBar = "Prefabs/UI/HealthBar";    
    public static readonly string speedBar = "Prefabs/UI/SpeedBar";
    public static readonly string statusEffect = "Prefabs/UI/CharacterStatusEffect";  
    /// <summary>
    /// Repeats targetSelectPrefab's value; editing one field does not change the other.
    /// </summary>
    public static readonly string affinityMatchDoinker = "Prefabs/UI/RPGTargetSelect";
    public static readonly string shieldbar = "Prefabs/UI/ShieldBar";    
    public static readonly string combatText = "Prefabs/UI/CombatText";
    public static readonly string combatantTargetRing = "Prefabs/Fx/RPGAbilitySelectRing";

    public static readonly string emblemPrefab = "Prefabs/UI/AllianceEmblem";
    public static readonly string abilityPrefab_95 = "Prefabs/UI/Ability_95";
    public static readonly string gearPrefab_95 = "Prefabs/UI/ItemGear_95";
    public static readonly string gearPrefab_200 = "Prefabs/UI/ItemGear_200";
    public static readonly string heroShardPrefab_52 = "Prefabs/UI/HeroShard_52";
    public static readonly string heroShardPrefab_95 = "Prefabs/UI/HeroShard_95";
    public static readonly string xpPrefab_95 = "Prefabs/UI/Xp_95";
    public static readonly string matPrefab_95 = "Prefabs/UI/Mat_95";
    public static readonly string matPrefab_200 = "Prefabs/UI/Mat_200";
    public static readonly string currencyPrefab_95 = "Prefabs/UI/Currency_95";
    public static readonly string heroPrefab_70 = "Prefabs/UI/HeroPickerFragment_70";
    public static readonly string heroPrefab_95 = "Prefabs/UI/HeroPickerFragment_95";
    public static readonly string heroPrefab_125 = "Prefabs/UI/HeroPickerFragment_125";
    public static readonly string heroPrefab_200 = "Prefabs/UI/HeroPickerFragment_172";
    public static readonly string heroCharacterPrefab_95 = "Prefabs/UI/HeroCharacter_95";
    public static readonly string ascensionPrefab_95 = "Prefabs/UI/AscensionPoint_95";

    public static readonly string prefabLeaderboardItem = "Prefabs/UI/LeaderboardItem";
    public static readonly string prefabLeaderboardRulesItem = "Prefabs/UI/LeaderboardRulesItem";
    public static readonly string prefabLeaderboardRulesItemCurrency = "Prefabs/UI/LeaderboardRulesItemCurrency";
    public static readonly string prefabLeaderboardRulesItemHero = "Prefabs/UI/LeaderboardRulesItemHero";
    public static readonly string prefabLeaderboardItemDefault = "Prefabs/UI/LeaderboardItemDefault";

    /// <summary>
    /// The two build configuration files keep their ".txt" extension and sit under "Assets/Config".
    /// </summary>
    public static readonly string assetBundleDirectoriesFile = "Assets/Config/AssetBundleBuildConfig.txt";
    public static readonly string dataBundleDirectoriesFile = "Assets/Config/DataBundleBuildConfig.txt";
    public static readonly string dataInAssetsDir = "Assets/Data";

    /// <summary>
    /// Source and staging share the "Data/" root. Being relative, they resolve against whatever
    /// base directory they are combined with.
    /// </summary>
    public static readonly string dataSourceDir = "Data/Source";
    public static readonly string dataStagingDir = "Data/Staging";

    public static readonly string heroFile = "Heroes";
    public static readonly string heroStatsFile = "HeroStats";
    public static readonly string masteryFile = "Mastery";
    public static readonly string classStatsFile = "ClassStats";
    public static readonly string statsConfigFile = "StatConfig";
    public static readonly string aiProfileFile = "CharacterAIProfiles";

    public static readonly string heroLevelCost = "HeroLevelCost";
    public static readonly string gearLevelFile = "GearLevel";
    public static readonly string characterGearFile = "CharacterGear";
    public static readonly string characterViewfile = "CharacterView";
    public static readonly string moveDataFile = "Moves";
    public static readonly string bondFile = "Bonds";

    /// <summary>
    /// storePath starts with "../", so it points one directory above the base it is resolved
    /// against and then into Data/Source/Server.
    /// </summary>
    public static readonly string storePath = "../Data/Source/Server";
    public static readonly string statusEffectDetailsFile = "StatusEffectDetails";
    public static readonly string achievementDataFile = "AndroidAchievements";
    public static readonly string findDataTableFile = "FindTableData";
    public static readonly string battleShardDataFile = "BattleShardData";
    public static readonly string battleRefreshCostDataFile = "BattleRefreshCosts";
    public static readonly string battleSpecialConditionsDataFile = "BattleSpecialConditions";
    public static readonly string unlockableObjectsDataFile = "UnlockableObjects";
    public static readonly string loginRewardDataFile = "LoginRewards";
    public static readonly string pvpLadderDataFile = "ArenaLadder";
    public static readonly string rollingLeaderboardDataFile = "RollingLeaderboard";
    public static readonly string cutscenesFile = "CutsceneToc";
    public static readonly string audioConfigFile = "AudioConfig";

    public static readonly string chatConfigFile = "ChatConfig";

    public static readonly string ktPlayConfigFile = "KTPlayConfig";

    public static readonly string allianceConfigFile = "AllianceConfig";

    /// <summary>
    /// The string file names keep ".txt". englishStringsFile and englishStringsNonCompiledFile hold
    /// the same value; only the latter has a matching folder field,
    /// englishStringsNonCompiledFolder.
    /// </summary>
    public static readonly string defaultStringsFile = "Strings_Default.txt";
    public static readonly string englishStringsFile = "Strings_EN.txt";

    /// <summary>
    /// The compiled English strings use a ".bytes" file inside a folder with the same base name.
    /// </summary>
    public static readonly string englishStringsCompiledFolder = "Strings_EN";
    public static readonly string englishStringsCompiledFile = "Strings_EN.bytes";

    public static readonly string englishStringsNonCompiledFolder = "Localization";
    public static readonly string englishStringsNonCompiledFile = "Strings_EN.txt";

    /// <summary>
    /// This is a JSON file name that keeps its extension, like envConfigFile and
    /// experimentVariantDataSaveFile.
    /// </summary>
    public static readonly string pointDeviceToLocalhostSettingFile = "DeviceBuildUseThisMachine.json";
    /// <summary>
    /// The value equals its field name exactly, unlike most entries here.
    /// </summary>
    public static readonly string backgroundMusicAssetWatchtower = "backgroundMusicAssetWatchtower";
    public static readonly string storeCatalogFile = "StoreCatalog";
    public static readonly string prefabDrawerEventFragment = "Prefabs/UI/DrawerEventFragment";
    public static readonly string prefabDrawerDotFragment = "Prefabs/UI/DrawerDotFragment";
}
