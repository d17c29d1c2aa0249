/*
 * A Unity component that runs a tool for previewing choreography on a headless battle. It keeps
 * four attacker and four defender prototype slots, legendary flags, one active attacker index and
 * eight target toggles, and persists most of these in PlayerPrefs. Setup creates the sequencer,
 * registers listeners, loads the slots and calls ReloadCharacters. ReloadCharacters despawns
 * existing performers and starts a coroutine that builds the battle, waits for character assets,
 * and spawns each non-empty slot at its layout node. PlayChoreography resolves ids, deep-copies
 * the timeline, announces the run and hands the copy to the sequencer.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class ChoreographyToolManager : MonoBehaviour, IEventListener
{
    public static readonly string ChoreographyToolAllowCinematicCameras = "ChoreographyToolAllowCinematicCameras";
    public static readonly string ChoreographyToolFrameBroadcast = "ChoreographyToolFrameBroadcast";
    public static readonly string ChoreographyToolInterruptChoregraphy = "ChoreographyToolInterruptChoregraphy";
    public static readonly string CloseToolEvent = "CloseChoreographyToolEvent";

	public static readonly string ChoreographyToolPlayEvent = "ChoreographyToolPlayEvent";
	public class ChoreographyToolPlayData
	{
		public ChoreographyTimeline timelineInstance;
		public ChoreographyTimeline timelinePrefab;
		public ChoreographyCamera cameraInstance;
		public ChoreographyCamera cameraPrefab;
	}

    RalveRen _app;
    BattleManager _battleManager;
    /// <summary>
    /// This scene id is used until SceneID is assigned a different value.
    /// </summary>
    private string _sceneID = "Themyscira_ Sphere_Of_Truth.unity";
    bool _sceneChanged;
    /// <summary>
    /// Slot arrays are indexed 0 to 3, and an empty string marks an empty slot that is skipped when
    /// building and spawning.
    /// </summary>
    string[] _attackerProtoIDs = { "proto_batman_b",string.Empty, string.Empty, string.Empty };
    string[] _defenderProtoIDs = { "proto_batman_b", string.Empty, string.Empty, string.Empty };
	bool[] _attackerIsLegendary = new bool[4];
	bool[] _defenderIsLegendary = new bool[4];
    /// <summary>
    /// Eight toggles: indices 0 to 3 are attacker slots and 4 to 7 are defender slots, mapped by
    /// GetCombatantIDByIndex. By default only index 4, the first defender, is targeted.
    /// </summary>
    bool[] _activeTargetIDs = { false, false, false, false, true, false, false, false };
    /// <summary>
    /// Uses the same 0 to 7 index space as the target toggles, so values 4 to 7 make a defender the
    /// source.
    /// </summary>
    int _activeAttackerID = 0;

    bool _choreographyIsActive;

	ChoreographySequencer _sequencer;

    ChoreographyToolState _state;

    public bool SceneChanged
    {
        get
        {
            return _sceneChanged;
        }
    }
    public string SceneID
    {
        get
        {
            return _sceneID;
        }
        // Only an actual change sets the flag and copies the value into the tool state. Because
        // _state is assigned in Setup, this requires Setup to have run.
        set
        {
            if (_sceneID != value)
            {
                _sceneChanged = true;
                _sceneID = value;
                _state.SceneID = value;
            }
        }
    }
    /// <summary>
    /// Stored only in PlayerPrefs, with no cached field. ConstructBattle uses it as the battle's
    /// room.
    /// </summary>
    public string EncounterName
    {
        get
        {
            return PlayerPrefs.GetString("choreoTool_attacker_scene_encounter", "Encounter1");
        }
        set
        {
            PlayerPrefs.SetString("choreoTool_attacker_scene_encounter", value);
        }
    }
    /// <summary>
    /// Returns the live array, so writing into it changes the slots without persisting them;
    /// SetAttackerID persists.
    /// </summary>
    public string[] AttackerProtoIDs
    {
        get
        {
            return _attackerProtoIDs;
        }
    }
    public string[] DefenderProtoIDs
    {
        get
        {
            return _defenderProtoIDs;
        }
    }
	public bool[] AttackerIsLegendary
	{
		get
		{
			return _attackerIsLegendary;
		}
	}
	public bool[] DefenderIsLegendary
	{
		get
		{
			return _defenderIsLegendary;
		}
	}
    public int ActiveAttackerID
    {
        get
        {
            return _activeAttackerID;
        }
        // Persisted at once, and Setup restores it on the next run.
        set
        {
            _activeAttackerID = value;
            PlayerPrefs.SetInt("choreoTool_attacker_id", _activeAttackerID);
        }
    }
	public bool[] ActiveTargetIDs
	{
		get
		{
            return _activeTargetIDs;
        }
    }
    public bool ChoreographyIsActive
    {
        get
        {
            return _choreographyIsActive;
        }
    }

	/// <summary>
	/// Must run while the current game state is a ChoreographyToolState, otherwise _state stays
	/// null. The debug config is read as eight ids, the four attackers first and then the four
	/// defenders. Legendary flags and target toggles are stored as ints, where 1 means true.
	/// </summary>
	public void Setup()
	{
		_app = RalveRen.Instance;
        _state = _app.GetGameStateManager().GetCurrentState() as ChoreographyToolState;
        _battleManager = _app.GetBattleManager();
        _sequencer = new ChoreographySequencer();
        _sequencer.Setup(_app, _app.GetBattleManager().BattleModel);
        _app.GetEventManager().AddListener(this, ChoreographySequencer.SequenceCompleteEventName);
        _app.GetEventManager().AddListener(this, CloseToolEvent);

        var globalConfig = _app.GetGlobalConfig();
        string[] debugConfigIDs = { globalConfig.arenaDebugAttacker1, globalConfig.arenaDebugAttacker2, globalConfig.arenaDebugAttacker3, globalConfig.arenaDebugAttacker4, globalConfig.arenaDebugDefender1, globalConfig.arenaDebugDefender2, globalConfig.arenaDebugDefender3, globalConfig.arenaDebugDefender4 };
        for (int i = 0; i < _attackerProtoIDs.Length; ++i)
        {
            // Example: for slot 0 with arenaDebugAttacker1 equal to "empty", the id comes from
            // choreoTool_attacker_0 or, if that key is absent, from the current array entry. Any
            // other config value overrides PlayerPrefs.
            _attackerProtoIDs[i] = debugConfigIDs[i] == "empty" ? PlayerPrefs.GetString("choreoTool_attacker_" + i, _attackerProtoIDs[i]) : debugConfigIDs[i];
            _attackerIsLegendary[i] = (PlayerPrefs.GetInt("choreoTool_attacker_legendary_" + i, _attackerIsLegendary[i] ? 1 : 0) == 1);
        }
        for (int i = 0; i < _defenderProtoIDs.Length; ++i)
        {
            // Offset by 4 because the defender ids follow the attackers in debugConfigIDs.
            _defenderProtoIDs[i] = debugConfigIDs[i + 4] == "empty" ? PlayerPrefs.GetString("choreoTool_defender_" + i, _defenderProtoIDs[i]) : debugConfigIDs[i + 4];
            _defenderIsLegendary[i] = (PlayerPrefs.GetInt("choreoTool_defender_legendary_" + i, _defenderIsLegendary[i] ? 1 : 0) == 1);
        }

        _sceneChanged = false;
        _activeAttackerID = PlayerPrefs.GetInt("choreoTool_attacker_id", _activeAttackerID);

        for (int i = 0; i < 8; ++i)
        {
            _activeTargetIDs[i] = (PlayerPrefs.GetInt("choreoTool_target_" + i, _activeTargetIDs[i] ? 1 : 0) == 1);
        }
		// Spawning completes asynchronously, so this returns before the characters exist.
		ReloadCharacters();
	}

    void Update()
    {
        // Advances the sequencer once per frame. Playback therefore only progresses while this
        // component receives Update.
        if (_sequencer != null)
        {
            _sequencer.Update();
        }
    }

    /// <summary>
    /// Battle assets are torn down first, then the sequencer. Listeners are detached last, so later
    /// complete or close events no longer reach this object.
    /// </summary>
    void OnDestroy()
    {
        EndBattle();
        _state = null;
        if (_sequencer != null)
        {
            _sequencer.Teardown();
            _sequencer = null;
        }
        if (_app != null)
        {
            _app.GetEventManager().DetachListener(this, ChoreographySequencer.SequenceCompleteEventName);
            _app.GetEventManager().DetachListener(this, CloseToolEvent);
            _app = null;
        }
    }

    /// <summary>
    /// Builds ids such as "1.0-proto_batman_b" from a numeric team (0 attackers, 1 defenders) and a
    /// slot. Any other team index yields just "team.slot".
    /// </summary>
    private string GetCombatantID(int teamIndex, int slotIndex)
    {
        string ID = teamIndex.ToString() + "." + slotIndex.ToString();
        if (teamIndex == 0)
        {
            ID += "-" + _attackerProtoIDs[slotIndex];
        }
        else if (teamIndex == 1)
        {
            ID += "-" + _defenderProtoIDs[slotIndex];
        }
    
        return ID;
    }
    /// <summary>
    /// Maps the flat 0 to 7 index to a faction-prefixed id. For example, index 5 becomes defender
    /// slot 1 with the defender faction id in front.
    /// </summary>
    private string GetCombatantIDByIndex(int index)
    {
        string ID;
        if (index >= 4)
        {
            index -= 4;
            ID = BattleManager.DefenderFactionID + "." + index.ToString() + "-" + _defenderProtoIDs[index];
        }
        else
        {
            ID = BattleManager.AttackerFactionID + "." + index.ToString() + "-" + _attackerProtoIDs[index];
        }

        return ID;
    }
    /// <summary>
    /// Returns false for both events. Destroying the GameObject on the close event leads Unity to
    /// call OnDestroy, which does the teardown.
    /// </summary>
    public bool HandleEvent(IEvent evt)
    {
        var name = evt.GetName();
        if (name == ChoreographySequencer.SequenceCompleteEventName)
        {
            _choreographyIsActive = false;
        }
        else if (name == CloseToolEvent)
        {
            Destroy(gameObject);
        }
        return false;
    }

    /// <summary>
    /// Persisted immediately, using the same 0 to 7 index as the toggle array.
    /// </summary>
    public void SetTargetActive(int index, bool active)
    {
        _activeTargetIDs[index] = active;
        PlayerPrefs.SetInt("choreoTool_target_" + index, (active) ? 1 : 0);
    }
    /// <summary>
    /// The new id takes effect only after the next ReloadCharacters, which rebuilds the battle from
    /// the arrays.
    /// </summary>
    public void SetAttackerID(int index, string id)
    {
        _attackerProtoIDs[index] = id;
        PlayerPrefs.SetString("choreoTool_attacker_" + index, id);
    }
    public void SetDefenderID(int index, string id)
    {
        _defenderProtoIDs[index] = id;
        PlayerPrefs.SetString("choreoTool_defender_" + index, id);
    }
    /// <summary>
    /// Does nothing when the id has no node in the selected layout or the performer there has not
    /// finished spawning.
    /// </summary>
    public void SetTargetVisibility(int index, bool isVisible)
    {
        var layout = _battleManager.BattleModel.EncounterNodes.SelectedLayout;
        TacticalEncounterLayout.TacticalEncounterNode node;
        if (layout.TryGetNodeForCombatantID(GetCombatantIDByIndex(index), out node) && node.spawner.IsPerformerReady())
        {
            node.spawner.Performer.SetVisibility(isVisible);
        }
    }

    /// <summary>
    /// Builds a minimal character record in JSON with the given rank: zero stamina and XP, mastery
    /// and all stat modifiers at 1, and no trained abilities. It then loads the record against the
    /// battle model's attribute index and progression data.
    /// </summary>
    public CharacterInstance BuildCharacterInstance(string combatantID, string protoID, int rank)
    {
        CharacterInstance instance = new CharacterInstance();
        Json.Builder json = new Json.Builder();

        json["ID"] = combatantID;
        json["ProtoID"] = protoID;
        List<string> abilities = new List<string>();

        json["Stamina"] = 0;
        json["XP"] = 0;
        json["LastUpdated"] = 0;
        json["Rank"] = rank;
        json["Mastery"] = 1;
        json["StaminaMod"] = 1;
        json["StrengthMod"] = 1;
        json["AgilityMod"] = 1;
        json["TrainedAbilities"] = Json.Builder.Build(abilities, Json.Factory.CreateString);

        instance.Setup(
            _app.GetAssetManager(),
            _battleManager.BattleModel.ProtoDB,
            _app.GetGlobalConfig()
            );
        instance.Load(
            _battleManager.BattleModel.CharacterAttributeIndex,
            json,
            _battleManager.BattleModel.ProgressionDataManager);

        return instance;
    }

    /// <summary>
    /// Tears down only when the whole chain exists and the asset manager is active, so it can be
    /// called repeatedly or before any battle exists.
    /// </summary>
    public void EndBattle()
    {
        if (_battleManager != null 
            && _battleManager.BattleModel != null 
            && _battleManager.BattleModel.BattleAssetManager != null 
            && _battleManager.BattleModel.BattleAssetManager.Active)
        {
            _battleManager.BattleModel.BattleAssetManager.Teardown();
        }
    }

    /// <summary>
    /// Runs in this order: reset and set up battle assets, build and register both teams, configure
    /// encounter nodes and the camera, start the battle, then initialize attackers and push
    /// defenders into the model.
    /// </summary>
    public void ConstructBattle()
    {
        var battle = new BattleInstance();
        EndBattle();
        _battleManager.BattleModel.BattleAssetManager.Setup(_app);

        var heroStatsData = _app.GetProgressionDataManager().HeroStatsData;

        List<CharacterInstance> attackerCharacterInstances = new List<CharacterInstance>();
        SuperteamInstance attackerSuperteam = new SuperteamInstance();
        for (int i = 0; i < _attackerProtoIDs.Length; ++i)
        {
            string protoID = _attackerProtoIDs[i];
            if (string.IsNullOrEmpty(protoID))
            {
                continue;
            }
            string combatantID = GetCombatantID(0, i);
            int maxRank = heroStatsData.HasDataForHeroProtoID(protoID) ? heroStatsData.GetMaxRank(protoID) : 1;

			// Legendary slots get the hero's max rank from the stats data, or 1 when that proto
			// has no stats. Non-legendary slots always get rank 1.
			int rank = (_attackerIsLegendary[i]) ? maxRank : 1;
			var attackerInstance = BuildCharacterInstance(combatantID, protoID, rank);
            _battleManager.BattleModel.BattleAssetManager.AddCharacterAssetsToList(_app.GetAssetManager(), _app.GetAssetManifest(), _app.GetProtoDB(), attackerInstance, false, false);
            attackerCharacterInstances.Add(attackerInstance);
            attackerSuperteam.AddCharacter(combatantID);
        }

        List<CharacterInstance> defenderCharacterInstances = new List<CharacterInstance>();
        SuperteamInstance defenderSuperteam = new SuperteamInstance();
        for (int i = 0; i < _defenderProtoIDs.Length; ++i)
        {
            string protoID = _defenderProtoIDs[i];
            if (string.IsNullOrEmpty(protoID))
            {
                continue;
            }
            string combatantID = GetCombatantID(1, i);
            int maxRank = heroStatsData.HasDataForHeroProtoID(protoID) ? heroStatsData.GetMaxRank(protoID) : 1;

			int rank = (_defenderIsLegendary[i]) ? maxRank : 1;
			var defenderInstance = BuildCharacterInstance(combatantID, protoID, rank);
            _battleManager.BattleModel.BattleAssetManager.AddCharacterAssetsToList(_app.GetAssetManager(), _app.GetAssetManifest(), _app.GetProtoDB(), defenderInstance, false, true);
            defenderCharacterInstances.Add(defenderInstance);
            defenderSuperteam.AddCharacter(combatantID);
        }

        // A single empty encounter layout is used, and the room name comes from EncounterName.
        var layoutData = new EncounterLayoutData();
        battle.Encounters = new List<EncounterLayoutData>() { layoutData };
        battle.Room = EncounterName;
        battle.AttackerCharacters = attackerCharacterInstances;
        battle.AttackerSuperteam = attackerSuperteam;
        battle.DefenderCharacterData = defenderCharacterInstances;
        battle.DefenderSuperteamData = defenderSuperteam;
        
        // Expects the scene to contain an EncounterNodes object. The combat camera is optional and
        // is switched to tactical mode only when found.
        var nodes = GameObject.FindObjectOfType<EncounterNodes>();
        nodes.Setup(battle, _battleManager.BattleModel.GlobalConfig);
        var camera = GameObject.FindObjectOfType<CombatCamera>();
        if (camera != null)
        {
            camera.SwitchMode(CombatCameraStrategyKey.Tactical);
        }
        var attackerTierIDs = new List<string>();
        var defenderTierIDs = new List<string>();
        // Both tier lists are passed in empty.
        _battleManager.StartNewBattle<HeadlessBattleView, ChoreographyToolSimHandle>(battle, attackerTierIDs, defenderTierIDs);
        _battleManager.BattleModel.InitializeAttackers(battle, attackerCharacterInstances);
        _battleManager.BattleModel.PushDefenders(battle, defenderCharacterInstances);
    }

	/// <summary>
	/// Prevents a second reload coroutine from starting while one is still waiting on assets.
	/// ReloadCharacterCR clears it once spawning is done.
	/// </summary>
	bool _isReloading;
    public void ReloadCharacters()
    {
        if (!_isReloading)
        {
            //if we're clearing an existing battle
            if (_battleManager.BattleModel.EncounterNodes != null)
            {
                // Despawns every ready performer in every layout before the rebuild, so old
                // combatants do not stay at their nodes.
                var _encounterLayouts = _battleManager.BattleModel.EncounterLayouts;
                for (int i = 0; i < _encounterLayouts.Length; ++i)
                {
                    for (int j = 0; j < _encounterLayouts[i].NumEncounterNodes; ++j)
                    {
                        if (_encounterLayouts[i].tacticalNodes[j].spawner.IsPerformerReady())
                        {
                            _encounterLayouts[i].tacticalNodes[j].spawner.DespawnCombatant();
                        }
                    }
                }
            }

            _isReloading = true;
            _app.CoroutineRunner.StartCoroutine(ReloadCharacterCR());
        }
	}

	/// <summary>
	/// Restarts the whole tool by switching to the empty state and back, rather than only
	/// respawning characters as ReloadCharacters does.
	/// </summary>
	public void Reload()
	{
		RalveRen.Instance.SwitchToState(EmptyState.StateKey, null, false);
		RalveRen.Instance.SwitchToState(ChoreographyToolState.StateKey, null, false);
	}
		
    IEnumerator ReloadCharacterCR()
    {
        // Defers construction by one frame after the despawns issued in ReloadCharacters.
        yield return null;
        ConstructBattle();

        //lock the game as we wait
        while (_battleManager.BattleModel.BattleAssetManager.Active &&
            !_battleManager.BattleModel.BattleAssetManager.AllCharactersReady())
        {
			// The loop also ends if the asset manager stops being active, so spawning then goes
			// ahead without waiting for readiness.
			yield return null;
        }

        // A single performer controller, set up on the battle model, is shared by every spawner
        // below.
        HeroPerformersUC performersUC = new HeroPerformersUC();
        performersUC.Setup(_battleManager.BattleModel);

        var encounter = _battleManager.BattleModel.EncounterNodes.SelectedLayout;
        QualitySettingsManager quality = _app.GetQualitySettingsManager();
                
        for (int i = 0; i < _attackerProtoIDs.Length; ++i)
        {
            string protoID = _attackerProtoIDs[i];
            if (string.IsNullOrEmpty(protoID)) continue;

            // The spawned id matches the one registered in ConstructBattle because both come from
            // GetCombatantID with the same team and slot.
            int nodeIndex = encounter.GetNodeIndexByTeamAndIndex(0, i);
            var spawner = encounter.GetNodeSpawner(nodeIndex);
            spawner.Setup(performersUC, quality);
            string combatantID = GetCombatantID(0, i);
            spawner.SpawnCombatantByID(combatantID);
        }

        for (int i = 0; i < _defenderProtoIDs.Length; ++i)
        {
            string protoID = _defenderProtoIDs[i];
            if (string.IsNullOrEmpty(protoID)) continue;

            int nodeIndex = encounter.GetNodeIndexByTeamAndIndex(1, i);
            var spawner = encounter.GetNodeSpawner(nodeIndex);
            spawner.Setup(performersUC, quality);
            string combatantID = GetCombatantID(1, i);
            spawner.SpawnCombatantByID(combatantID);
        }

        // Cleared before the camera update, and from this point a new ReloadCharacters call can
        // start another coroutine.
        _isReloading = false;

        // Force an update on the camera to match time after combatants have spawned.
        var combatCamera = GameObject.FindObjectOfType<CombatCamera>();
        if (combatCamera != null)
        {
            combatCamera.ForceUpdate();
        }
    }

    /// <summary>
    /// Returns early with a warning when the source is not spawned or no enabled target is spawned,
    /// leaving _choreographyIsActive unchanged.
    /// </summary>
    public void PlayChoreography(ChoreographyTimeline choreography)
    {
        var layout = _battleManager.BattleModel.EncounterNodes.SelectedLayout;

        string sourceID = GetCombatantIDByIndex(_activeAttackerID);

        TacticalEncounterLayout.TacticalEncounterNode node;
        if (!layout.TryGetNodeForCombatantID(sourceID, out node) || !node.spawner.IsPerformerReady())
        {
            LoggingManager.LogWarning("Trying to execute move from bad source performerID " + sourceID);
            return;
        }


        var targets = new List<string>();
        // Example: with toggles 4 and 5 on and only defender slot 0 spawned, the targets list
        // holds just that defender's id.
        for (int i = 0; i < _activeTargetIDs.Length; ++i)
        {
            TacticalEncounterLayout.TacticalEncounterNode tnode;
            if (!_activeTargetIDs[i] || 
                !layout.TryGetNodeForCombatantID(GetCombatantIDByIndex(i), out tnode) || 
                !tnode.spawner.IsPerformerReady())
            {
                continue;
            }
            targets.Add(GetCombatantIDByIndex(i));
        }
        if (targets.Count == 0)
        {
            LoggingManager.LogWarning("Trying to execute move with no valid targets");
            return;
        }

        _choreographyIsActive = true;
		var data = new ChoreographyToolPlayData ();
        // The sequencer runs this deep copy, while the original asset is only passed along as the
        // prefab reference.
        data.timelineInstance = ScriptableObject.CreateInstance<ChoreographyTimeline>();
        data.timelineInstance.DeepCopyFrom(choreography);
		data.timelinePrefab = choreography;
		// Only the first camera animation entry is copied and swapped into the timeline copy. Any
		// other entries still point at the original prefabs.
		if (choreography.CameraAnimation.Count > 0 && choreography.CameraAnimation [0].CameraPrefab != null)
		{
			data.cameraPrefab = choreography.CameraAnimation [0].CameraPrefab;
			data.cameraInstance = ScriptableObject.CreateInstance<ChoreographyCamera> ();
			data.cameraInstance.DeepCopyFrom (data.cameraPrefab);
			data.timelineInstance.CameraAnimation [0].CameraPrefab = data.cameraInstance;
		}

        // The interrupt is announced before the play event and before the new sequence starts.
        _app.GetEventManager().TriggerEvent(new ObjectEvent(ChoreographyToolInterruptChoregraphy, null));
		    
		_app.GetEventManager().TriggerEvent(new ObjectEvent(ChoreographyToolPlayEvent, data));

        // Defaults to true when the option has never been set.
        bool useCamprefabs = _app.GetOptionsManager().GetBoolSlow(ChoreographyToolAllowCinematicCameras, true);
        // When the sequence completes, its event clears _choreographyIsActive through HandleEvent.
        _sequencer.ExecuteChoreography(choreography.name, data.timelineInstance, sourceID, targets, useCamprefabs);
    }
}
