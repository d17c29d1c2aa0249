/*
 * Drives a scripted smoke test of the game UI. A caller opens a script with BeginCommanding,
 * queues steps through the command methods, and calls EndAndExecute. The next Update then starts a
 * coroutine that runs the steps in order, once or repeatedly, against whichever state object is
 * current. There is one state instance per type, created in Start, and states switch the bot
 * through SetState. When the run ends, profiler records and hardware readings are written to a CSV
 * file and sent over NFC, and a pass or fail flag is written to a result file.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SmokeToolProfiling;
using Json;


public class SmokeTool : MonoBehaviour  {
	/// <summary>
	/// This is the pause in seconds between polls of a step, between steps, and between runs.
	/// </summary>
	private const float SMOKE_DELAY = 4f;

//Nested Helper Classes
	private class BotCommand {
		/// <summary>
		/// The deferred call is evaluated only when Run is invoked. Its result tells the runner
		/// whether the step finished, is still in progress, or failed.
		/// </summary>
		private Func<ISmokeToolState.TransitionStatus> _f;
		/// <summary>
		/// The description is used in failure messages and as the app event label recorded with
		/// hardware stats.
		/// </summary>
		private string _desc;

		public BotCommand(Func<ISmokeToolState.TransitionStatus> function, string description) {
			_f = function;
			_desc = description;
		}

		public string Description {
			get { return _desc; }
		}

		public ISmokeToolState.TransitionStatus Run() {
			return _f();
		}
	}

//State
	private ISmokeToolState _state;

	/// <summary>
	/// The key is each state type's FullName, and each key holds one shared instance. A lookup for
	/// a key that was never added makes the Dictionary indexer throw KeyNotFoundException.
	/// </summary>
	private Dictionary<string, ISmokeToolState> _states;

	/// <summary>
	/// EndAndExecute sets this flag and Update consumes it, so a single EndAndExecute starts
	/// exactly one coroutine.
	/// </summary>
	private bool _readyToRun;
	/// <summary>
	/// When set, the runner repeats the whole step list. Halt mode clears it on failure so the run
	/// stops.
	/// </summary>
	private bool _looping = true;

	private List<ProfilerData> _profilerData;
	private HardwareStatsTool _hwstats;

	public enum ExecutionType {
		SingleShot,
		Continuous
	}

	public enum ErrorHandlingMode {
		Continue,
		Halt
	}

	public enum SmokeResult {
		Success,
		Failure
	}

	private List<BotCommand> _commandsToPerform;
	/// <summary>
	/// This is the index of the step being run. CaptureHardwareStats reads it to label readings.
	/// </summary>
	private int _currentCmdIndx;
	private ErrorHandlingMode _errorMode;
	/// <summary>
	/// The run count only grows and is used in the log line at the start of each run.
	/// </summary>
	private int _runCount;
	/// <summary>
	/// This is static so the output directory can be set before any SmokeTool exists.
	/// </summary>
	private static string _profilerDataDir;

	/// <summary>
	/// States are created here, so State and State&lt;T&gt; fail with a null dictionary if called
	/// before Start.
	/// </summary>
	void Start() {
		CreateStates();
		_profilerData = new List<ProfilerData>();
	}

	private void CreateStates() {
		_states = new Dictionary<string, ISmokeToolState>();

		_states.Add(typeof(WatchtowerSmokeState).FullName, new WatchtowerSmokeState(this));
		_states.Add(typeof(CampaignMapSmokeState).FullName, new CampaignMapSmokeState(this));
		_states.Add(typeof(SuperTeamSmokeState).FullName, new SuperTeamSmokeState(this));
		_states.Add(typeof(WaitForBattleStartSmokeState).FullName, new WaitForBattleStartSmokeState(this));
		_states.Add(typeof(BattleSmokeState).FullName, new BattleSmokeState(this));
		_states.Add(typeof(WaitForBattleEndSmokeState).FullName, new WaitForBattleEndSmokeState(this));
		_states.Add(typeof(BattleRewardsSmokeState).FullName, new BattleRewardsSmokeState(this));

		_states.Add(typeof(YearbookSmokeState).FullName, new YearbookSmokeState(this));
		_states.Add(typeof(HeroProfileSmokeState).FullName, new HeroProfileSmokeState(this));
		_states.Add(typeof(StoreSmokeState).FullName, new StoreSmokeState(this));
		_states.Add(typeof(MissionsSmokeState).FullName, new MissionsSmokeState(this));

		_states.Add(typeof(WaitForWatchtowerLoadSmokeState).FullName, new WaitForWatchtowerLoadSmokeState(this));
		_states.Add(typeof(ChoreographyToolSmokeState).FullName, new ChoreographyToolSmokeState(this));
		_states.Add(typeof(UnknownSmokeState).FullName, new UnknownSmokeState(this));

		_states.Add(typeof(HeroChallengeSmokeState).FullName, new HeroChallengeSmokeState(this));
		_states.Add(typeof(PvPSmokeState).FullName, new PvPSmokeState(this));
		_states.Add(typeof(ChatSmokeState).FullName, new ChatSmokeState(this));
	}

	/// <summary>
	/// The state is looked up by T's FullName, the same key used in CreateStates.
	/// </summary>
	public ISmokeToolState State<T>() {
		return _states[typeof(T).FullName];
	}

	public ISmokeToolState State(String typename) {
		return _states[typename];
	}

	/// <summary>
	/// States call this to move the bot. A queued step acts on whatever state is current at the
	/// moment it runs, not when it was queued.
	/// </summary>
	public void SetState(ISmokeToolState state) {
		_state = state;
	}

	public void AddProfilingInstrument(HardwareStatsTool.Instrument instrument) {
		// The tool is created on first use, so _hwstats stays null when no instrument was added,
		// and the hardware sections are then skipped on export.
		if( _hwstats == null ) {
			_hwstats = new HardwareStatsTool();
		}

		_hwstats.AddInstrument(instrument);
	}

	public void CaptureHardwareStats() {
		if( _hwstats != null ) {
			// The index is clamped to the last step once the loop has passed the end. For example,
			// with 5 steps and _currentCmdIndx at 5, the label comes from step 4.
			int index = _currentCmdIndx >= _commandsToPerform.Count ? _commandsToPerform.Count-1 : _currentCmdIndx;
			_hwstats.RecordAppEvent(_commandsToPerform[index].Description);
			_hwstats.RunInstrumentsOnce();
		}
	}

	public void AddProfilerData(ProfilerData profilerData) {
		_profilerData.Add(profilerData);
	}
	
	void Update () {
		if( _readyToRun ) {
			// The flag is cleared in the same frame, so later Updates do not start a second
			// coroutine.
			StartCoroutine(RunInstructions());
			_readyToRun = false;
		}
	}

    /// <summary>
    /// This must be called before any command method, because it creates the list they append to.
    /// Calling it again discards earlier steps.
    /// </summary>
    public void BeginCommanding(ExecutionType execType, ErrorHandlingMode errorMode = ErrorHandlingMode.Continue) {
		// Continuous repeats the list until a Halt failure; SingleShot runs it once.
		_looping = execType == ExecutionType.Continuous ? true : false;
		_errorMode = errorMode;

		_commandsToPerform = new List<BotCommand>();
	}

	public void EndAndExecute() {
		_readyToRun = true;
	}

	/// <summary>
	/// Runs the queued steps, waiting SMOKE_DELAY seconds between polls. At the end it saves
	/// profiling data and writes the result.
	/// </summary>
	IEnumerator RunInstructions() {
		bool success = true;
		string errorMessage = string.Empty;

		do {
			_runCount++;
			LoggingManager.Log("SmokeTool starting run: " + _runCount);

			// Every run restarts at step 0 from WaitForWatchtowerLoadSmokeState, whatever state
			// the previous run ended in.
			_currentCmdIndx = 0;
			SetState(this.State<WaitForWatchtowerLoadSmokeState>());
			while( _currentCmdIndx < _commandsToPerform.Count ) {

				AssetManager assetManager = RalveRen.Instance.GetAssetManager();
				// Steps are held back while the asset manager is set up and still downloading. If
				// it is not set up, there is no wait.
				while( assetManager.IsSetup && assetManager.Downloading ) {
					yield return TimeCache.WaitForSeconds(SMOKE_DELAY);
				}

				BotCommand cmd = _commandsToPerform[_currentCmdIndx];

				ISmokeToolState.TransitionStatus status;
				// The same function is called again on every poll while it reports InProgress, so
				// a state's method must tolerate repeated calls.
				while( (status = cmd.Run()) == ISmokeToolState.TransitionStatus.InProgress) {
					yield return TimeCache.WaitForSeconds(SMOKE_DELAY);
				}

				// In Continue mode the failure is logged and the next step runs. In Halt mode it
				// is logged as an error, the run is marked failed, looping stops, and the inner
				// loop breaks, so the outer do-while then exits.
				if( status == ISmokeToolState.TransitionStatus.Failed ) {
					// The failure text names the current state, which may be a different state
					// from the one in which the step was queued.
					errorMessage = "SmokeTool: Transition failed: cannot \"" + cmd.Description + " \" from state: " + _state.GetType().FullName;

					if( _errorMode == ErrorHandlingMode.Continue ) {
						LoggingManager.Log(errorMessage);
					} else if ( _errorMode == ErrorHandlingMode.Halt ) {
						LoggingManager.LogError(errorMessage);
						success = false;
						_looping = false;
						break;
					}
				}

				yield return TimeCache.WaitForSeconds(SMOKE_DELAY);
				_currentCmdIndx++;
			}

			// The pause is taken even after a Halt break, before the loop condition is checked.
			yield return TimeCache.WaitForSeconds(SMOKE_DELAY);
		} while( _looping );

		// These steps run once, after the last run, whether it succeeded or halted. errorMessage
		// holds the latest failure text, including one logged in Continue mode.
		PersistProfilerData();
		SignalSmokeEnd(success ? SmokeResult.Success : SmokeResult.Failure, errorMessage);

		// The ChoreographyEditorEnabled player pref is reset to 0 at the end of every smoke
		// session.
		PlayerPrefs.SetInt("ChoreographyEditorEnabled", 0);
	}

	public static void SetDataOutputDirectory(string path) {
		// Null is ignored, so an already chosen directory is kept.
		if( path != null ) {
			_profilerDataDir = path;
		}
	}

	public static string DataOutputDirectory() {
		// Falls back lazily to Application.persistentDataPath when no directory was set.
		if( _profilerDataDir == null ) {
			_profilerDataDir = Application.persistentDataPath;
		}
		return _profilerDataDir;
	}

	public static string ProfilerDataFilePath() {
		// For example, if the directory is /data, the result is /data/smokeprofile.csv.
		return DataOutputDirectory() + "/smokeprofile.csv";
	}

	/// <summary>
	/// One CSV converter is filled with a Content section, then one section per hardware instrument
	/// named by its type's FullName, then the App Event section. The same converter is exported
	/// twice: once to the CSV file, and once through the NFC exporter.
	/// </summary>
	void PersistProfilerData() {
		string exportPath = ProfilerDataFilePath();

		IProfilerDataConverter converter = new CSVProfilerDataConverter();
		converter.AddData("Content", _profilerData);

		if( _hwstats != null ) {
			for( int i = 0; i < _hwstats.Instruments.Count; ++i ) {
				converter.AddData(_hwstats.Instruments[i].GetType().FullName, _hwstats.Instruments[i].Measurements);
			}

			converter.AddData("App Event", _hwstats.RecordedEvents);
		}

		IProfilerDataExporter exporter = new PlainTextProfilerDataExporter(exportPath);
		exporter.AddData(converter);
		exporter.Export();

		LoggingManager.Log("Wrote Smoke Test profiler data to: " + exportPath);

		IProfilerDataExporter nfcSend = new NFCProfilerDataExporter();
		nfcSend.AddData(converter);
		nfcSend.Export();

		LoggingManager.Log("Sent file over NFC: " + exportPath);
	}


	const string smokeResultFilePath = "/sdcard/smoke_results.txt";

	void SignalSmokeEnd(SmokeResult result, string message = "") {
		// The result file holds the single character 1 for success or 0 for failure, overwriting
		// any earlier contents.
		System.IO.File.WriteAllText(smokeResultFilePath, result == SmokeResult.Success ? "1" : "0");
	}

//Commands
	public void GoToCampaignMap() {
		// Each command method only appends a step. The lambda reads _state when it runs, not when
		// it is queued.
		_commandsToPerform.Add(new BotCommand(() => _state.GoToCampaignMap(), "go to campaign map"));
	}

	public void GoToSuperTeamScreen() {
		_commandsToPerform.Add(new BotCommand(() => _state.GoToSuperTeamScreen(), "go to superteam screen"));
	}

	public void BuildRandomSuperteam() {
		_commandsToPerform.Add(new BotCommand(() => _state.BuildRandomSuperteam(), "build random superteam"));
	}

	public void GoToBattle() {
		_commandsToPerform.Add(new BotCommand(() => _state.GoToBattle(), "go to battle"));
	}

	public void WaitForBattleToLoad() {
		// The step waits with a null argument to WaitForObjectCreation. The same call appears in
		// other wait steps, so the outcome depends on the state that is current.
		_commandsToPerform.Add(new BotCommand(() => _state.WaitForObjectCreation(null), "wait for battle to load"));
	}

	public void WaitForBeamIn(float timeoutSecs) {
		_commandsToPerform.Add(new BotCommand(() => _state.WaitForBeamIn(timeoutSecs), "wait for beam in"));
	}

	public void SetBattleAutoMode(bool autoOn) {
		_commandsToPerform.Add(new BotCommand(() => _state.SetAutoMode(autoOn), "set battle auto mode"));
	}

	public void WaitForBattleToEnd() {
		// Two steps are queued: the first moves into the waiting state, and the second polls that
		// state until it reports completion.
		_commandsToPerform.Add(new BotCommand(() => _state.WaitForBattleToEnd(), "wait for battle to end (transition to wait state)"));
		_commandsToPerform.Add(new BotCommand(() => _state.WaitForObjectCreation(null), "wait for battle to end (waiting)"));
	}

	public void ReplayBattle() {
		_commandsToPerform.Add(new BotCommand(() => _state.ReplayBattle(), "replay battle"));
	}

	public void GoHome() {
		_commandsToPerform.Add(new BotCommand(() => _state.GoToHome(), "go home"));
	}

	public void GoToHeroesScreen() {
		_commandsToPerform.Add(new BotCommand(() => _state.GoToHeroesScreen(), "go to heroes screen"));
	}

	public void GoToHeroProfile() {
		_commandsToPerform.Add(new BotCommand(() => _state.GoToHeroProfile(), "go to hero profile"));
	}

	public void GoToStore() {
		_commandsToPerform.Add(new BotCommand(() => _state.GoToStore(), "go to store"));
	}

	public void PurchaseEnergy() {
		_commandsToPerform.Add(new BotCommand(() => _state.PurchaseEnergy(), "purchase energy"));
	}

	public void GoToRandomStoreTab() {
		_commandsToPerform.Add(new BotCommand(() => _state.GoToRandomStoreTab(), "go to random store tab"));
	}

	public void GoToMissionsScreen() {
		_commandsToPerform.Add(new BotCommand(() => _state.GoToMissionsScreen(), "go to missions screen"));
	}

	public void SaveScreenshot() {
		_commandsToPerform.Add(new BotCommand(() => _state.CaptureScreenshot(), "save screenshot"));
	}

	public void GoToHeroProfileForId(string characterId) {
		_commandsToPerform.Add(new BotCommand(() => _state.GoToHeroProfileForId(characterId), "go to hero profile for hero " + characterId));
	}

	public void DebugUnlockCharacters() {
		_commandsToPerform.Add(new BotCommand(() => _state.DebugUnlockCharacters(), "cheat unlock characters"));
	}

	public void DebugMaxOutCharacters() {
		_commandsToPerform.Add(new BotCommand(() => _state.DebugMaxOutCharacters(), "cheat max out characters"));
	}

	public void WaitForWatchtowerLoad() {
		_commandsToPerform.Add(new BotCommand(() => _state.WaitForObjectCreation(null), "wait for watchtower to load"));
	}

	public void DebugGrantCurrency() {
		_commandsToPerform.Add(new BotCommand(() => _state.DebugGrantCurrency(), "cheat grant currency"));
	}

	public void DebugGrantShards() {
		_commandsToPerform.Add(new BotCommand(() => _state.DebugGrantShards(), "cheat grant shards"));
	}

	public void DebugGiveMaterials() {
		_commandsToPerform.Add(new BotCommand(() => _state.DebugGiveMaterials(), "cheat grant materials"));
	}

	public void DebugGiveXPItems() {
		_commandsToPerform.Add(new BotCommand(() => _state.DebugGiveXPItems(), "cheat grant XPItems"));
	}

	public void DebugLevelUpSkills() {
		_commandsToPerform.Add(new BotCommand(() => _state.DebugLevelUpSkills(), "cheat max out abilities for all heroes"));
	}

	public void DebugKillWave() {
		_commandsToPerform.Add(new BotCommand(() => _state.DebugKillWave(), "kills wave"));
	}

	public void WaitForSeconds(float seconds) {
		_commandsToPerform.Add(new BotCommand(() => _state.WaitForSeconds(seconds), "wait for seconds: " + seconds));
	}

	public void TriggerObjectAtPath(string path, string triggerMessage, string nextState) {
		// The description quotes the path, the message and the target state so that a failure log
		// shows every argument.
		string description = "trigger an object at path: \"" + path + "\" with message: \"" + triggerMessage + "\"\" transitioning to state: \"" + nextState + "\"";
		_commandsToPerform.Add(new BotCommand(() => _state.TriggerObjectByPath(path, triggerMessage, nextState), description));
	}

	public void TriggerButtonAtPath(string path, string nextState) {
		// Forwards to TriggerObjectAtPath with the OnClick message.
		TriggerObjectAtPath(path, "OnClick", nextState);
	}

	public void TriggerButtonAtPath(string path) {
		// Without a target state, the literal name UnknownSmokeState is passed as the next state.
		TriggerObjectAtPath(path, "OnClick", "UnknownSmokeState");
	}

	public void TriggerObject(string objectType, string objectName, int index, string triggerMessage, string nextState) {
		string description = "trigger an object of type: \"" + objectType + "\" named: \"" + objectName + "\" with message: \"" + triggerMessage + "\" transitioning to state: \"" + nextState + "\"";
		_commandsToPerform.Add(new BotCommand(() => _state.TriggerObject(objectType, objectName, index, triggerMessage, nextState), description));
	}

	public void TriggerButton(string buttonName, string nextState, int index = 0) {
		// Button steps always target objects of type UIButton with the OnClick message. Index
		// picks among objects with the same name.
		TriggerObject("UIButton", buttonName, index, "OnClick", nextState);
	}

	public void TriggerButton(string buttonName, int index = 0) {
		// Like TriggerButtonAtPath without a target state, this passes UnknownSmokeState as the
		// next state.
		TriggerObject("UIButton", buttonName, index, "OnClick", "UnknownSmokeState");
	}

	public void ProfileCharacter() {
		_commandsToPerform.Add(new BotCommand(() => _state.ProfileCharacter(), "profile character"));
	}

	public void ProfileEnvironment(HashSet<string> layers) {
		_commandsToPerform.Add(new BotCommand(() => _state.ProfileEnvironment(layers), "profile environment"));
	}

	public void GoToChoreographyTool() {
		_commandsToPerform.Add(new BotCommand(() => _state.GoToChoreographyTool(), "go to choreography tool"));
	}

	public void LoadScene(string sceneID, string encounterName) {
		_commandsToPerform.Add(new BotCommand(() => _state.LoadScene(sceneID, encounterName), "load scene: " + sceneID));
	}

	public void LoadCharacter(string characterProtoID, bool legendary) {
		_commandsToPerform.Add(new BotCommand(() => _state.LoadCharacter(characterProtoID, legendary), "profile moves for character: " + characterProtoID));
	}

	public void ProfileMove(int moveIndex) {
		_commandsToPerform.Add(new BotCommand(() => _state.ProfileMove(moveIndex), "profile move: " + moveIndex));
	}

	public void ProfileHardware() {
		_commandsToPerform.Add(new BotCommand(() => _state.ProfileHardwareStats(), "profile hardware"));
	}

	public void GoToHeroChallenges() {
		_commandsToPerform.Add(new BotCommand(() => _state.GoToHeroChallenges(), "go to hero challenges"));
	}

	public void GoToUpgradeEvents() {
		_commandsToPerform.Add(new BotCommand(() => _state.GoToUpgradeEvents(), "go to upgrade events"));
	}

	public void GoToLiveChallenge(string cardName) {
		_commandsToPerform.Add(new BotCommand(() => _state.GoToLiveChallenge(cardName), "go to hero challenge for card named: " + cardName));
	}

	public void GoToPvP() {
		_commandsToPerform.Add(new BotCommand(() => _state.GoToPvP(), "go to pvp"));
	}

	public void GoToChat() {
		_commandsToPerform.Add(new BotCommand(() => _state.GoToChat(), "go to chat"));
	}

	public void SendChatMessage(string message) {
		_commandsToPerform.Add(new BotCommand(() => _state.SendChat(message), "send chat message: " + message));
	}

	public void BuildSuperteamForIDs(string[] characterProtoIDs, int superTeam = 0) {
		// superTeam defaults to 0. The description does not include the IDs.
		_commandsToPerform.Add(new BotCommand(() => _state.BuildSuperteamForIDs(characterProtoIDs, superTeam), "add heroes from the list"));
	}

	public void ForceSmokeState(string state) {
		_commandsToPerform.Add(new BotCommand(() => _state.ForceSmokeState(state), "force smoke state to: " + state));
	}
}
