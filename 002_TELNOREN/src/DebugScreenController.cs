/*
 * Defines the debug menu screen: inspector-assigned labels, toggles and inputs, string constants
 * naming server-side debug commands and option keys, and click handlers for menu buttons. The
 * environment profiling handler gathers mesh statistics for the loaded scene, leaving out the
 * combatant layer. It writes those figures and any warnings to the log and then closes the menu
 * through the same handler the close button uses. A separate coroutine waits five seconds and then
 * throws an exception. The matchmaking option key is also read by the map frame when it opens.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DebugScreenController : UIElement
{
	public static bool auto = false;
 
	public UILabel fpsLabel;
	public UILabel matchmakingDebugState;
	public UILabel assetLoadingDebugState;
	public UILabel buildNumberLabel;
	public UILabel arenaPrototype;
	public UILabel environmentLabel;
 	public UILabel infoServiceLabel;
	public UILabel platformLabel;
	public UILabel transactionLabel;
	public UILabel uuidLabel;
	public UILabel nextOpponentLabel;
	public UILabel cameraLabel;
	public UILabel protoDBLabel;
	public UILabel screenAspectRatioLabel;
	public UILabel assetServerLabel;
	public UILabel buildIdLabel;
	public UIToggle forceSeenAllToggle;
	public UIInput uuidChangeInput;
	public UIInput targetID;
	public UIInput cutsceneSort;

	// cutscene testing UI
	public UIWidget templateButton;
	public UITable cutsceneSelectorGrid;
	public UIPanel cutsceneOverlay;

	// smoke profiling UI
	public UIPanel smokeConfigOverlay;
	public UILabel smokeToolStatus;

	public UIPanel cutsceneButtonContainer;

	// Global Options
	public UIToggle turnOrderToggle;
	public UIToggle turnPointerToggle;
	public UIToggle damageUIToggle;
	public UIToggle battleUIToggle;

	/// <summary>
	/// Public, unlike most of the command names below it, so code outside this class can refer to
	/// the same controller name.
	/// </summary>
	public static readonly string ServerDebugController = "DebugController";
	private static readonly string ServerUnlockCharacters = "UnlockCharacters";
	private static readonly string ServerGiveCharacterShards = "GiveCharacterShards";
	private static readonly string ServerGiveCurrency = "GiveCurrency";
	private static readonly string ServerGiveSpecificCurrency = "GiveSpecificCurrency";
	private static readonly string ServerLockOutposts = "LockOutposts";
	private static readonly string ServerGiveMaterials = "GiveMaterials";
	private static readonly string ServerGiveXPItems = "GiveXPItems";
	private static readonly string ServerUnlockOutposts = "UnlockOutposts";
	private static readonly string ServerClearSeenFlags = "ClearSeenFlags";
	
	private static readonly string ServerMaxCharacters = "MaxCharacters";
	private static readonly string ServerMaxCharactersLevel = "MaxCharactersLevel";
	private static readonly string ServerMaxCharactersRank = "MaxCharactersRank";
	private static readonly string ServerMaxCharactersGear = "MaxCharactersGear";
	private static readonly string ServerAllBattlesComplete = "AllBattlesComplete";
	private static readonly string ServerDebugPushNotif = "TestPushNotif";
	private static readonly string ServerGetServerSideFTUEFlags = "GetServerSideFTUEFlags";
	private static readonly string ServerLevelUpSkills = "LevelUpSkills";

	/// <summary>
	/// Options key read in MapFrameUIController.OnEnter through GetBoolSlow with a default of
	/// false. When it is true, the map frame appends the matchmaking debug overlay to the debug
	/// layer.
	/// </summary>
	public static readonly string MatchmakingDebugToggle = "MatchmakingDebug";
	public static readonly string AssetLoadingDebugToggle = "AssetLoadingDebug";
	public static readonly string debugToggleBattleUI = "ToggleBattleUI";
	
	private static readonly string UIKey = "debugMenu";

	private float _lastTime;
	private int _frames;
	private CombatCamera _combatCamera = null;

	public void OnTestCutscenes()
	{
	}

	public void OnCutsceneSort()
	{
	}

	public void OnSmokeConfigButtonPressed()
	{
	}

	public void OnKillTopmostPopup()
	{
	}

	public static void Show()
	{
	}
	protected override void OnEnter(int direction, object param)
	{
		
	}

	private void Update()
	{
	}

	public void OnResetUserClick()
	{
	}

	public void OnAssetViewerClick()
	{
	}

	public void OnCombatAbilityViewerClick()
	{
	}

	public void OnCloseClick()
	{
	}

	public void OnDebugLocLabels()
	{
	}

	public void OnNukeCombatants()
	{
	}

	public void OnDebugCharacterTextures()
	{
	}

	public void OnToggleMatchmakingDebug()
	{
	}

	public void UpdateMatchmakingDebugState()
	{
	}

	public void OnToggleAssetLoadingDebug()
	{
	}

	public void UpdateAssetLoadingDebugState()
	{
	}

	public void OnRPGReplay()
	{
	}

	public void OnHeadlessMode()
	{
	}

	private void SetBuildNumber()
	{
    }

	private void SetBuildId()
	{
	}

	public void UnlockCharacters(string[] Characters)
	{
	}

	public void LockUserOutposts(string uuid)
	{
	}

	public void UnlockUserOutposts(string uuid)
	{
	}

	public void OnDebugPushNotif()
	{
	}
	private List<string> GetUnownedChars()
	{
		return new List<string>();
	}
	private List<string> GetAllCharacters()
	{
		return new List<string>();
	}

	public void OnUnlockCharacters()
	{
	}

	public void ToggleDamageUI()
    {
    }

	public void ToggleBattleUI()
	{
	}

    public void ToggleSpeedBar()
    {
    }

	public void OnGiveCurrency()
	{
	}

	public void OnGiveMaterials()
	{
	}

	public void OnGiveXPItems()
	{
	}

	public void OnMaxCharacters()
	{
	}

	public void OnMaxCharactersLevel() { 
	}

	public void OnMaxCharactersRank()
	{
	}

	public void OnMaxCharactersGear()
	{
	}

	public void OnAllBattlesComplete() {
	}

	public void OnControllerSwitch()
	{
	}

	public void OnSendTestMessageClicked()
	{
	}

	private void OnFTUEFileLoaded(AssetHandle<TextAsset> assetHandle, object param)
	{
	}

	public void OnSkipFTUE()
	{
	}

	public void OnForceSeenAllFlagsChanged()
	{
	}

	public void OnClearSeenFlagsClicked()
	{
	}

	public void OnSendEvent()
	{
	}

	public void OnEnterFreeRoamCamera()
	{
	}

	public void ProfileWithStrategy(ISmokeStrategy strategy)
	{
	}

	public void OnStartSmokeProfile()
	{
	}

	public void OnProfileEnvironment() 
	{
		// Starts from every user layer name and removes "Combatants", so characters present in the
		// scene do not count toward the environment totals. HashSet.Remove simply returns false if
		// that layer is absent, so a scene without it still profiles.
		HashSet<string> filter = Profiling.GetUserLayers();
		filter.Remove("Combatants");

		Profiling.EnvironmentProfile environment = Profiling.ProfileEnvironment(filter, null);
		LoggingManager.Log("Level Profile: " + environment.name);
		LoggingManager.Log("Level Profile: Triangles: " + environment.triangleCount);
		LoggingManager.Log("Level Profile: Vertices: "  + environment.vertexCount);
		// The number of meshes is logged as the draw call count, which counts one draw call per
		// mesh.
		LoggingManager.Log("Level Profile: Meshes (Draw Calls): " + environment.meshes.Length);
		// Each warning the profiler collected is logged separately at warning level, after the
		// summary lines, so the figures come first in the log.
		for (int i = 0; i < environment.warnings.Count; i++)
		{
			LoggingManager.LogWarning("Level Profile: " + environment.warnings[i]);
		}
		// Closes the debug menu once logging is finished, so the profile is taken with the menu
		// still open but the player returns to the game afterwards.
		OnCloseClick();
	}
	

	private void RemoveOverdrawTool()
	{
	}

	public void OnToggleBatteryLogTool()
	{

	}

	public void OnTooglePlayerView()
	{
		
	}

	public void OnUUIDChangeSubmit()
	{
	}

	public void KillWave()
	{
	}

    public void OnRestart()
    {
	}

	public void ThrowException()
	{
	}

	/// <summary>
	/// A coroutine must be started with StartCoroutine to run. WaitForSeconds counts scaled game
	/// time, so a time scale of 0 delays the throw indefinitely. Unity logs an exception thrown
	/// inside a coroutine and ends only that coroutine, so the code that started it is not unwound.
	/// </summary>
	private IEnumerator ThrowExceptionCR()
	{
		yield return new WaitForSeconds(5);
		throw new UnityException("OMG EXCEPTION OH NOES");
	}

	public void OnReplayIntroCam()
	{
	}

	public void OnGiveEssence()
	{
	}

	public void OnGiveTempus()
	{
	}

	public void OnGivePveEnergy()
	{
	}

	public void OnGivePvpStamina()
	{
	}

	public void OnGivePvpEssence()
	{
	}

	public void OnGiveAscensionPoints()
	{ 
	}

	public void OnGiveSpeedForce()
	{
	}

	public void OnGiveCharacterShards()
	{
    }

	public void OnGiveMaxCharacterShards()
	{
    }
    public void OnLevelUpSkills() {

    }
}
