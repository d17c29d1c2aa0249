/*
 * Holds the state and rules of one battle at a time: references to app services taken in Setup,
 * the attacking team, one defending team per encounter, and a queue of move histories. A battle
 * runs Setup, then OnStartBattle, then PushDefenders for each encounter, then repeated
 * CallMoveUpdate and CheckForDeathOrRevive calls, then OnFinishBattle, with Teardown releasing
 * everything. Combat ticks add MoveHistory entries to a FIFO queue. PopMoveHistory takes them off
 * one at a time as the current history, and UpdateCombatantView turns that history's snapshots
 * into view events. Performers in the scene's layout are looked up by combatant ID and cached for
 * the rest of the battle.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Capsule the model of a battle, mainly it has all the
/// battle mechanic logic
/// </summary>
public class BattleModel
{
    public static readonly string CombatAnimationSpeedChangeEventName = "CombatAnimationSpeedChanged";
    public static readonly string CombatAnimationSpeedApplyModifierEventName = "CombatAnimationSpeedApplyModifier";
    
    /// <summary>
    /// Only used in the assertion message raised by the AutoWin setter.
    /// </summary>
    private static readonly string AutoWinOptionsSetting = "AutoWin";
    /// <summary>
    /// PlayerPrefs key read by IsBattleHeadless; stored as an int where any nonzero value means
    /// headless.
    /// </summary>
    public static readonly string HeadlessBattleTogglePrefsKey = "HeadlessBattleToggle";

    public BattleAssetManager BattleAssetManager
    {
        get
        {
            return _battleAssetManager;
        }
        set
        {
            _battleAssetManager = value;
        }
    }
    private BattleAssetManager _battleAssetManager;

    /// <summary>
    /// Returns all the layouts in the scene
    /// </summary>
    public TacticalEncounterLayout[] EncounterLayouts
    {
        // Builds a new array on every call, and needs OnStartBattle to have found the scene's
        // EncounterNodes; after OnFinishBattle the reference is null again.
        get
        {
            return _encounterNodes.GetAllLayouts().ToArray();
        }
    }

    /// <summary>
    /// The attacking team or mission squad. This team persists through each battle
    /// </summary>
    public ArenaTeamInstance Attackers
    {
        get
        {
            return _attackers;
        }
    }
    /// <summary>
    /// Replaced by InitializeAttackers, which tears down the previous team first, and torn down and
    /// nulled in OnFinishBattle.
    /// </summary>
    private ArenaTeamInstance _attackers;

    public EncounterNodes EncounterNodes {
        get {
            return _encounterNodes;
        }
    }
    private EncounterNodes _encounterNodes;

    /// <summary>
    /// One for each defenders or encounter in the current battle instance
    /// </summary>
    public List<ArenaTeamInstance> EncounterDefenders
    {
        get
        {
            return _encounterDefenders;
        }
    }
    /// <summary>
    /// Created empty in OnStartBattle, filled by PushDefenders in encounter order, and torn down
    /// and nulled in OnFinishBattle, so it is null outside a battle.
    /// </summary>
    private List<ArenaTeamInstance> _encounterDefenders;

    /// <summary>
    /// Capsules battle results, although at this moment just holds
    /// whether the player won or not
    /// </summary>
    public BattleResultData BattleResults
    {
        get
        {
            return _battleResults;
        }
        set
        {
            _battleResults = value;
        }
    }
    private BattleResultData _battleResults;

    public IRandomNumberGenerator RandomNumberGenerator {

        get
        {
            return _random;
        }
        set
        {
            _random = value;
        }
    }
    private IRandomNumberGenerator _random;

    /// <summary>
    /// Attempts to move heroes prior to battle for non-standard placement
    /// such as scripted dialogues, important units being highlighted/showing, etc.
    /// </summary>
    public EncounterTreatmentManager EncounterTreatment {

        
        get
        {
            return _encounterTreatment;
        }
        set
        {
            _encounterTreatment = value;
        }
    }
    private EncounterTreatmentManager _encounterTreatment;

    /// <summary>
    /// A Hack as AI state seems to have a life time of more than one battle
    /// so we cache it prior to battle and fall back post battle
    /// </summary>
    public bool CachedTrackingAIState {

        get
        {
            return _cachedTrackingAIState;
        }
        set
        {
            _cachedTrackingAIState = value;
        }
    }
    /// <summary>
    /// Overwritten with the lastAIState argument at every OnStartBattle.
    /// </summary>
    private bool _cachedTrackingAIState = false;

    public bool Paused
    {
        get {
            return _paused;
        }

        set {
            _paused = value;
        }
    }
    private bool _paused = false;

    public bool RecallTrigger
    {
        get {
            return _recallTrigger;
        }

        set {
            _recallTrigger = value;
        }
    }
    /// <summary>
    /// Reset to false at every OnStartBattle.
    /// </summary>
    private bool _recallTrigger = false;

    /// <summary>
    /// The index of the encounter (into List<ArenaTeamInstance>) the battle is currently on
    /// </summary>
    public int CurrentEncounter
    {
        get {
            return _currentEncounterIndex;
        }

        set {
            _currentEncounterIndex = value;
        }
    }
    /// <summary>
    /// Used by GetAllCurrentCombatants to choose which defending team counts as current; this class
    /// never advances it itself.
    /// </summary>
    private int _currentEncounterIndex = 0;

    /// <summary>
    /// AI terminology, InputDesired just means that the character acts in the order they are queued.
    /// to queue a character move, use BattleManager's QueueMOveForCharacter method.
    /// It also allows the user to set in the ability bar (as the user can set a move for the selected 
    /// character)
    /// </summary>
    public bool InputDesired {

        get
        {
            return _inputDesired;
        }

        set
        {
            _inputDesired = value;
        }
    }
    private bool _inputDesired = false;

    /// <summary>
    /// When Scripted Battle events wish to control character turns
    /// </summary>
    public bool ChoreographyForceInputDesired = false;

    public bool AcceptingInput {
        get {
            return InputDesired || ChoreographyForceInputDesired;
        }
    }

    /// <summary>
    /// Multiplies the player's preferred speed in GetPlayerCalculatedAnimationSpeed;
    /// ResetAnimationSpeedModifier puts it back to 1.
    /// </summary>
    public float AnimationSpeedModifier = 1f;

    public bool AutoWin
    {
        get
        {
            return _autoWin;
        }
        set
        {
            // The setter never stores its value; it only raises an assertion, so AutoWin stays at
            // its initial false.
            DebugUtils.Assert(false, "Should never be able to set AutoWinOptionsSetting: ", AutoWinOptionsSetting);
        }
    }

    public bool IsBattleHeadless
    {
        get
        {
            // Read from PlayerPrefs on every access rather than cached, so a change to the toggle
            // applies to the next OnStartBattle.
            return PlayerPrefs.GetInt(HeadlessBattleTogglePrefsKey, 0) != 0; // 0 is false, not 0 is true
        }
    }
    private bool _autoWin = false;


    public bool IsMoveHistoryEmpty
    {
        get
        {
            return _moveHistories.Count == 0;
        }
    }

    public int MoveHistoryCount
    {
        get
        {
            return _moveHistories.Count;
        }
    }

    public EventManager EventManager
    {
        get 
        {
            return _eventManager;
        }
    }

    public ProgressionDataManager ProgressionDataManager
    {
        get 
        {
            return _progressionDataManager;
        }
    }

    public GlobalConfigManager GlobalConfig
    {
        get 
        {
            return _globalConfig;
        }
    }

    public ProtoDBManager ProtoDB
    {
        get
        {
            return _protoDB;
        }
    }

    public CharacterAttributeIndex CharacterAttributeIndex
    {
        get
        {
            return _characterAttributeIndex;
        }
    }

    public AssetManager AssetManager
    {
        get 
        {
            return _assetManager;
        }
    }

    public VFXManager VFXManager
    {
        get 
        {
            return _vfxManager;
        }
    }

    public MonoBehaviour CoroutineRunner
    {
        get
        {
            return _coroutineRunner;
        }
    }

    public BattleInstance CurrentBattleInstance
    {
        get
        {
            return _battleInstance;
        }
    }

    public LocalizationManager LocalizationManager
    {
        get { return _localizationManager;}
    }

    public Profile Profile
    {
        get
        {
            return _profile;
        }
    }

    private EventManager _eventManager;
    private ProgressionDataManager _progressionDataManager;
    private GlobalConfigManager _globalConfig;
    private ProtoDBManager _protoDB;
    private CharacterAttributeIndex _characterAttributeIndex;
    private AssetManager _assetManager;
    private VFXManager _vfxManager;
    private MonoBehaviour _coroutineRunner;
    private BattleInstance _battleInstance;
    private LocalizationManager _localizationManager;
    private OptionsManager _optionsManager;
    private Profile _profile;
    private CutsceneManager _cutsceneManager;
    private FTUEManager _ftueManager;
    private BattleManager _battleManager;

    /// <summary>
    /// Set by every CallMoveUpdate to its instigator argument, so it is null after an update called
    /// without one; during CheckForDeathOrRevive it is the combatant that was hit.
    /// </summary>
    public CombatantInstance LastInstigator { get; private set; }

    /// <summary>
    /// Looks for a matching Id among the attackers first, then through every defending team pushed
    /// so far, not only the current one. It returns the first match, or null when nothing matches.
    /// </summary>
    public CombatantInstance GetCombatantInstance(string combatantId)
    {
        var attacker_combatants = Attackers.TeamMembers;
        for (int i = 0; i < attacker_combatants.Count; i++)
        {
            if (attacker_combatants[i].Id == combatantId)
                return attacker_combatants[i];
        }

        foreach (var encounter in _encounterDefenders)
        {
            var encounter_combatants = encounter.TeamMembers;
            for (int i = 0; i < encounter_combatants.Count; i++)
            {
                if (encounter_combatants[i].Id == combatantId)
                    return encounter_combatants[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Sums HP over the battle instance's defender and attacker characters and divides by their
    /// combined count. For example, defenders at 100 and 200 HP and one attacker at 300 HP give 600
    /// / 3 = 200.
    /// </summary>
    public float GetAverageMaxHealth()
    {
        float averageMaxHealth = 0;
        DebugUtils.Assert(_battleInstance != null, "BattleModel::GetAverageMaxHealth Unable to get BattleInstance");
        int defenderCount = _battleInstance.DefenderCharacterData.Count;
        float totalHealth = 0f;
        for (int i = 0; i < defenderCount; i++)
        {
            CharacterInstance charInst = _battleInstance.DefenderCharacterData[i];
            totalHealth += charInst.GetStat(HeroStat.HP);
        }
        int attackerCount = _battleInstance.AttackerCharacters.Count;
        for (int i = 0; i < attackerCount; i++)
        {
            CharacterInstance charInst = _battleInstance.AttackerCharacters[i];
            totalHealth += charInst.GetStat(HeroStat.HP);
        }

        averageMaxHealth = totalHealth / (defenderCount + attackerCount);
        return averageMaxHealth;
    }

    /// <summary>
    /// Answers from the ID cache when it can. Otherwise it finds the node for the ID in the
    /// selected layout, asserts that the node's spawner has a ready performer, and caches that
    /// performer. The cache is cleared only in OnStartBattle.
    /// </summary>
    public TacticalPerformer GetPerformerByIdInCurrentLayout(string sourcePerformerID, bool allowNotFound = false)
    {
        DebugUtils.Assert(!string.IsNullOrEmpty(sourcePerformerID), "GetPerformerByIdInCurrentLayout sourcePerformerID is null/empty ", sourcePerformerID);
        if (_idToPerformer.ContainsKey(sourcePerformerID))
        {
            return _idToPerformer[sourcePerformerID];
        }

        DebugUtils.Assert(EncounterNodes != null, "GetPerformerByIdInCurrentLayout cannot get encounter nodes!" + this.ToString());
        
        TacticalEncounterLayout layout = this.EncounterNodes.SelectedLayout;
        DebugUtils.Assert(layout != null, "GetPerformerByIdInCurrentLayout cannot find layout!");
        
        TacticalEncounterLayout.TacticalEncounterNode node;
        layout.TryGetNodeForCombatantID(sourcePerformerID, out node);
        // With allowNotFound, a missing node returns null before the assertions, and nothing is
        // cached for that ID.
        if (node == null && allowNotFound)
        {
            return null;
        }
        DebugUtils.Assert(node != null, "GetPerformerByIdInCurrentLayout cannot find node for performer '", sourcePerformerID, "'!");
        DebugUtils.Assert(node.spawner != null, "GetPerformerByIdInCurrentLayout cannot find node.spawner!");
        DebugUtils.Assert(node.spawner.IsPerformerReady(), "performer is not ready");
        _idToPerformer[sourcePerformerID] = node.spawner.Performer;
        return node.spawner.Performer;
    }

    /// <summary>
    /// Unlike the single-ID lookup, this neither reads nor fills the ID cache and makes no
    /// assertions. It returns performers in the same order as the given IDs.
    /// </summary>
    public List<TacticalPerformer> GetPerformersByIdInCurrentLayout(List<string> performerIDs)
    {
        var performers = new List<TacticalPerformer>(performerIDs.Count);

        TacticalEncounterLayout.TacticalEncounterNode node;
        var layout = this.EncounterNodes.SelectedLayout;

        for (int i = 0, count = performerIDs.Count; i < count; i++)
        {
            var sourcePerformerID = performerIDs[i];
            layout.TryGetNodeForCombatantID(sourcePerformerID, out node);
            performers.Add( node.spawner.Performer );
        }

        return performers;
    }

    /// <summary>
    /// Clears the caller's list first, then adds the attackers and the defending team at
    /// CurrentEncounter. When the index is past the last pushed team, only the attackers are added.
    /// </summary>
    public void GetAllCurrentCombatants(List<CombatantInstance> combatantList)
    {
        combatantList.Clear();
        combatantList.AddRange(Attackers.TeamMembers);
        if (_currentEncounterIndex < EncounterDefenders.Count)
        {
            combatantList.AddRange(EncounterDefenders[_currentEncounterIndex].TeamMembers);
        }
    }

    /// <summary>
    /// Falls back to 1 when Setup has not run or Teardown has released the managers. Otherwise it
    /// reads the saved option, which defaults to the config's normal combat speed.
    /// </summary>
    public float GetPlayerPrefsAnimationSpeed()
    {
        float speed = 1f;
        if(_optionsManager != null && _globalConfig != null)
        {
            speed = _optionsManager.GetFloat(OptionsManager.AnimationSpeedKey, _globalConfig.combatAnimationSpeedNormal);
        }

        return speed;
    }

    public void ResetAnimationSpeedModifier()
    {
        AnimationSpeedModifier = 1f;
    }

    /// <summary>
    /// For example, a saved speed of 2 with a modifier of 0.5 gives 2 * 0.5 = 1.
    /// </summary>
    public float GetPlayerCalculatedAnimationSpeed()
    {
        float speed = GetPlayerPrefsAnimationSpeed();
        return speed * AnimationSpeedModifier;
    }

    /// <summary>
    /// Returns false without an options manager. Setup always writes false to this option, so
    /// autoplay starts off after each Setup.
    /// </summary>
    public bool GetPlayerPrefsAutoPlay()
    {
        bool enabled = false;
        if (_optionsManager != null)
        {
            enabled = _optionsManager.GetBool(OptionsManager.AutoPlayKey, enabled);
        }

        return enabled;
    }

    /// <summary>
    /// Passes the name, AI set and mask to the progression data's AI profile table and returns its
    /// evaluation unchanged.
    /// </summary>
    public AIProfileResultData GetAIProfileSelection(string name, AISet aiSet, AIProfileMask mask)
    {
        var profileData = _progressionDataManager.AIProfileData;
        return profileData.EvaluateAIProfile(name, aiSet, mask);
    }

    /// <summary>
    /// Caches the app services this model uses, creates a fresh asset manager and an empty move
    /// queue, forces autoplay off, and creates a Unity-backed random generator. It must run before
    /// OnStartBattle, which uses the options manager, config, proto DB and profile cached here.
    /// </summary>
    public void Setup(RalveRen app)
    {
        _protoDB = app.GetProtoDB();
        _globalConfig = app.GetGlobalConfig();
        _optionsManager = app.GetOptionsManager();
        _progressionDataManager = app.GetProgressionDataManager();
        _profile = app.GetProfile();
        _cutsceneManager = app.GetCutsceneManager();
        _characterAttributeIndex = app.GetCharacterAttributeIndex();
        _ftueManager = app.GetFTUEManager();
        _localizationManager = app.GetLocalizationManager();
        _battleManager = app.GetBattleManager();
        _eventManager = app.GetEventManager();
        _vfxManager = app.GetVFXManager();
        _coroutineRunner = app.CoroutineRunner;
        _assetManager = app.GetDataManager();
        _battleAssetManager = new BattleAssetManager();
        _moveHistories = new Queue<MoveHistory>();

        _optionsManager.SetBool(OptionsManager.AutoPlayKey, false);
        _random = RandomNumberGeneratorFactory.CreateRandomNumberGenerator(RandomNumberGeneratorType.Unity);

        // Check to see if we should use a fixed random seed
        int fixedRandomSeed = app.GetGlobalConfig().battleRandomSeed;
        // Only a positive configured seed is applied; zero or a negative value leaves the
        // generator's seed unchanged, so battles are not reproducible.
        if(fixedRandomSeed > 0)
        {
            _random.Seed = fixedRandomSeed;
        }
    }

    /// <summary>
    /// Releases the references taken in Setup along with the move queue, results, treatment manager
    /// and encounter nodes. After this call, Update and the move-queue methods cannot run until
    /// Setup runs again.
    /// </summary>
    public void Teardown()
    {
        _moveHistories.Clear();
        _moveHistories = null;
        _currentMoveHistory = null;

        _battleResults = null;
        _encounterTreatment = null;

        // Just clean references
        _protoDB = null;
        _globalConfig = null;
        _optionsManager = null;
        _progressionDataManager = null;
        _profile = null;
        _cutsceneManager = null;
        _characterAttributeIndex = null;
        _localizationManager = null;
        _battleManager = null;
        _eventManager = null;
        _vfxManager = null;
        _coroutineRunner = null;
        _assetManager = null;


        _battleAssetManager = null;
        _random = null;
        _encounterNodes = null;

        LastInstigator = null;
    }

    // End of Game Logic update ticks, This MUST be called externally LAST! (usually the app of which this model belongs)
    public void Update()
    {
        // Forwards the end-of-tick update to the battle asset manager.
        _battleAssetManager.Update();
    }

    /// <summary>
    /// Tears down any previous attacking team before replacing it, so a second call does not leave
    /// the old team set up.
    /// </summary>
    public void InitializeAttackers(BattleInstance battleInstance, List<CharacterInstance> attackers)
    {
        if (_attackers != null)
        {
            _attackers.Teardown();
        }

        _attackers = new ArenaTeamInstance();
        // Builds the attacking team from the battle instance's superteam, controller and status
        // data under the attacker faction ID.
        _attackers.Setup(_globalConfig, battleInstance.AttackerSuperteam, attackers, BattleManager.AttackerFactionID, battleInstance.AttackerController, battleInstance.AttackerCharacterStatusData);
    }

    /// <summary>
    /// Appends a new defending team under the defender faction ID and returns it. The list only
    /// exists after OnStartBattle, so this must be called after it. The team pushed last is the one
    /// GetCurrentCombatants treats as current.
    /// </summary>
    public ArenaTeamInstance PushDefenders(BattleInstance battleInstance, List<CharacterInstance> defenders)
    {
        ArenaTeamInstance encounter = new ArenaTeamInstance();
        encounter.Setup(_globalConfig, battleInstance.DefenderSuperteamData, defenders, BattleManager.DefenderFactionID, battleInstance.DefenderController, battleInstance.DefenderCharacterStatusData);
        _encounterDefenders.Add(encounter);

        return encounter;
    }

    /// <summary>
    /// Resets per-battle state in this order: the performer cache, the recall flag, the cached AI
    /// state and new, unconquered results. Then it finds the scene's EncounterNodes, makes an
    /// ArenaPerformer when the battle is not headless, sets up any scripted battle treatment,
    /// builds the attackers, and starts an empty defender list.
    /// </summary>
    public void OnStartBattle(BattleInstance battleInstance, bool lastAIState)
    {
        // The cache is cleared before the null check, so stale performers from the last scene are
        // dropped even when no battle instance is passed.
        _idToPerformer.Clear();
        DebugUtils.Assert(battleInstance != null, "Unable to find Battle Instance!");
        if (battleInstance == null) return;

        _recallTrigger = false;

        _cachedTrackingAIState = lastAIState;

        _battleInstance = battleInstance;
        _battleResults = new BattleResultData();
        _battleResults.Conquered = false;

        // Expects exactly one EncounterNodes in the loaded scene. If none is found, or the battle
        // is headless (its view stands in for the arena's cinematics), no ArenaPerformer is made.
        _encounterNodes = (EncounterNodes)Object.FindObjectOfType(typeof(EncounterNodes));

        DebugUtils.Assert(_encounterNodes != null, "OnStartBattle: Unable to find EncounterNodes in scene!");

        if (_encounterNodes != null)
        {
            // A headless battle skips the camera intro, where the layout is otherwise chosen.
            if (_encounterNodes.SelectedLayout == null) _encounterNodes.Setup(battleInstance, RalveRen.Instance.GetGlobalConfig());
            if (!IsBattleHeadless)
            {
                _arenaPerformer = _encounterNodes.SelectedLayout.gameObject.AddComponent<ArenaPerformer>();
                DebugUtils.Assert(_arenaPerformer != null, "OnStartBattle: ArenaPerformer was null");
            }
            // In a headless battle no performer is added here, and OnFinishBattle nulls the field,
            // so Setup is skipped and later camera replays do nothing.
            if (_arenaPerformer != null)
            {
                _arenaPerformer.Setup(this, RalveRen.Instance.GetFadeToColor(), _battleManager);
            }
        }

        _encounterTreatment = new EncounterTreatmentManager();

        // A scripted battle ID selects a prototype whose treatment is prepared before the battle.
        // Without one, the treatment manager is created but receives no setup call here.
        if (!string.IsNullOrEmpty(_battleInstance.ScriptedBattle))
        {
            ScriptedBattlePrototype scriptedBattle = _protoDB.GetPrototype<ScriptedBattlePrototype>(_battleInstance.ScriptedBattle);
            _encounterTreatment.SetupBeforeBattle(_profile, _cutsceneManager, scriptedBattle);
        }
        var attackers = _battleInstance.AttackerCharacters;
        InitializeAttackers(_battleInstance, attackers);

        // Created after the attackers and left empty; defenders only arrive through PushDefenders.
        _encounterDefenders = new List<ArenaTeamInstance>();
    }

    /// <summary>
    /// FIFO of move results waiting to be shown. Combat ticks enqueue at the back, and
    /// PopMoveHistory takes from the front.
    /// </summary>
    private Queue<MoveHistory> _moveHistories;
    /// <summary>
    /// The history most recently taken by PopMoveHistory, read by UpdateCombatantView; it becomes
    /// null when a pop finds the queue empty.
    /// </summary>
    private MoveHistory _currentMoveHistory;

    /// <summary>
    /// Combatant ID to performer cache filled by GetPerformerByIdInCurrentLayout and cleared at
    /// each OnStartBattle.
    /// </summary>
    private Dictionary<string, TacticalPerformer> _idToPerformer = new Dictionary<string, TacticalPerformer>();

    public void QueueMoveHistory(MoveHistory moveHistory)
    {
        _moveHistories.Enqueue(moveHistory);
    }

    /// <summary>
    /// Enqueues in list order and then clears the caller's list. CallMoveUpdate relies on this to
    /// reuse each combatant's list as empty for the next pass.
    /// </summary>
    public void QueueMoveHistory(List<MoveHistory> moveHistoryList)
    {
        for (int i = 0, count = moveHistoryList.Count; i < count; i++)
        {
            MoveHistory mh = moveHistoryList[i];
            QueueMoveHistory(mh);
        }
        moveHistoryList.Clear();
    }

    /// <summary>
    /// Returns null when the queue is empty and also sets the current history to null, so
    /// UpdateCombatantView then asserts that there is no history.
    /// </summary>
    public MoveHistory PopMoveHistory()
    {
        MoveHistory result = null;
        if (_moveHistories.Count > 0)
        {
            result = _moveHistories.Dequeue();
        }
        _currentMoveHistory = result;
        return result;
    }

    private List<MoveHistory> _editorTurnHistory;
    public void ClearEditorTurnHistory()
    {

    }

    /// <summary>
    /// Appends the queued histories oldest first without clearing the target list and without
    /// removing them from the queue.
    /// </summary>
    public void GetMovesHistory(List<MoveHistory> movesHistory)
    {
        movesHistory.AddRange(_moveHistories);
    }

    public List<MoveHistory> GetEditorMoveHistory
    {
        get 
        {
            return _editorTurnHistory;
        }
    }

    /// <summary>
    /// Unlike GetAllCurrentCombatants, this appends without clearing and takes the last pushed
    /// defending team rather than the one at CurrentEncounter. When no team has been pushed, only
    /// attackers are added.
    /// </summary>
    public void GetCurrentCombatants(List<CombatantInstance> combatants)
    {
        combatants.AddRange(_attackers.TeamMembers);

        if (_encounterDefenders.Count > 0)
        {
            ArenaTeamInstance currEncounter = _encounterDefenders[_encounterDefenders.Count - 1];
            combatants.AddRange(currEncounter.TeamMembers);
        }
    }

    public bool CanTickCombatant(CombatantInstance combatant, MoveExecutionType moveEvent)
    {
        // Living combatants always tick, and dead ones only for a Death event. For example, a dead
        // combatant is skipped on Revive but ticks on Death.
        return !combatant.IsDead || (combatant.IsDead && moveEvent == MoveExecutionType.Death);
    }

    /// <summary>
    /// Runs one combat event through every current combatant in five phases: modifiers, move
    /// abilities with true, moves, move abilities with false, then queued moves. Each phase
    /// finishes for all combatants before the next begins. After every call a combatant's new
    /// histories are moved into the queue, so they are shown in phase order.
    /// </summary>
    public void CallMoveUpdate(MoveExecutionType moveEvent, CombatantInstance instigator = null)
    {
        LastInstigator = instigator;

        // These lists come from a CombatUtils pool and are handed back at the end of this method,
        // so they must not be kept after it returns.
        List<CombatantInstance> combatantList = CombatUtils.GetCombatantList();
        List<MoveHistory> currentMoveList = CombatUtils.GetMoveHistoryList();

        // Holds the queue as it was at the start of this call; histories enqueued by the phases
        // below are not added to this list.
        GetMovesHistory(currentMoveList);

        GetCurrentCombatants(combatantList);

        int numCombatants = combatantList.Count;

        List<MoveHistory>[] moveHistory = new List<MoveHistory>[numCombatants];
        for (int i = 0; i < numCombatants; i++)
        {
            moveHistory[i] = CombatUtils.GetMoveHistoryList();
        }

        List<MoveExecutionInfo> combatInfo = new List<MoveExecutionInfo>();

        for (int i = 0; i < numCombatants; i++)
        {
            CombatantInstance combatant = combatantList[i];

            combatInfo.Add(CombatUtils.GetMoveExecutionInfo());
            // Each execution info holds the combatant, the full combatant list, the starting move
            // snapshot, the instigator and the event.
            combatInfo[i].Setup(combatant, combatantList, combatant, currentMoveList, instigator, combatant, moveEvent, false);
        }

        for (int i = 0; i < numCombatants; i++)
        {
            CombatantInstance combatant = combatantList[i];
            if (CanTickCombatant(combatant, moveEvent))
            {
                combatant.TickCharacterModifiers(moveHistory[i], combatInfo[i], moveEvent, combatantList);
                QueueMoveHistory(moveHistory[i]);
            }
        }
        for (int i = 0; i < numCombatants; i++)
        {
            CombatantInstance combatant = combatantList[i];
            if (CanTickCombatant(combatant, moveEvent))
            {
                combatant.TickCharacterApplyMoveAbilities(moveHistory[i], combatInfo[i], moveEvent, true);
                QueueMoveHistory(moveHistory[i]);
            }
        }
        for (int i = 0; i < numCombatants; i++)
        {
            CombatantInstance combatant = combatantList[i];
            if (CanTickCombatant(combatant, moveEvent))
            {
                combatant.TickCharacterMoves(moveHistory[i], combatInfo[i], moveEvent);
                QueueMoveHistory(moveHistory[i]);
            }
        }
        for (int i = 0; i < numCombatants; i++)
        {
            CombatantInstance combatant = combatantList[i];
            if (CanTickCombatant(combatant, moveEvent))
            {
                combatant.TickCharacterApplyMoveAbilities(moveHistory[i], combatInfo[i], moveEvent, false);
                QueueMoveHistory(moveHistory[i]);
            }
        }
        for (int i = 0; i < numCombatants; i++)
        {
            CombatantInstance combatant = combatantList[i];
            if (CanTickCombatant(combatant, moveEvent))
            {
                combatant.ExecuteQueuedMoves(moveEvent, moveHistory[i]);
                QueueMoveHistory(moveHistory[i]);
            }

            // Pooled per-combatant objects are returned in the last phase's loop, after that
            // combatant's final use, including for combatants that did not tick.
            CombatUtils.PutMoveHistoryList(moveHistory[i]);
            CombatUtils.PutMoveExecutionInfo(combatInfo[i]);
        }

        CombatUtils.PutMoveHistoryList(currentMoveList);
        CombatUtils.PutCombatantList(combatantList);
    }

    /// <summary>
    /// First scans a copy of the queue for Death abilities that hit and runs a Death update on each
    /// target. Death updates enqueue new histories, so the queue is copied again before scanning
    /// for Revive hits. Histories added by the Death updates are therefore checked for revives, but
    /// not for further deaths in this call.
    /// </summary>
    public void CheckForDeathOrRevive()
    {
        List<MoveHistory> currentMoveList = CombatUtils.GetMoveHistoryList();

        GetMovesHistory(currentMoveList);

        for (int i = 0, count = currentMoveList.Count; i < count; ++i)
        {
            MoveHistory history = currentMoveList[i];
            CheckForAbilityType(history, "DeathCombatAbility", MoveExecutionType.Death);
        }

        currentMoveList.Clear();
        GetMovesHistory(currentMoveList);
        for (int i = 0, count = currentMoveList.Count; i < count; ++i)
        {
            MoveHistory history = currentMoveList[i];
            CheckForAbilityType(history, "ReviveCombatAbility", MoveExecutionType.Revive);
        }
        CombatUtils.PutMoveHistoryList(currentMoveList);
    }

    /// <summary>
    /// Only executions with a Hit result trigger an update, each with the combatant whose Id
    /// matches the execution's target as instigator. That combatant is null when no ID matches, and
    /// each matching execution runs a full CallMoveUpdate.
    /// </summary>
    private void CheckForAbilityType(MoveHistory history, string abilityType, MoveExecutionType exeType)
    {
        for (int i = 0; i < history.abilityHistoryList.Count; i++)
        {
            AbilityHistory abilityHistory = history.abilityHistoryList[i];

            if (abilityHistory.abilityType == abilityType)
            {
                for (int j = 0; j < abilityHistory.executionList.Count; j++)
                {
                    ExecutionHistory executionHistory = abilityHistory.executionList[j];

                    if (executionHistory.executionResult == AbilityExecutionResultType.Hit)
                    {
                        CallMoveUpdate(exeType, GetCombatantInstance(executionHistory.targetId));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Needs the results created by OnStartBattle. When the FTUE manager reports the success or
    /// failure event as handled, the results get a fixed scripted battle ID and FTUE rewards. Then
    /// the teams, arena performer, battle instance and encounter nodes are released. The results
    /// object stays so callers can still read it.
    /// </summary>
    public void OnFinishBattle()
    {
        bool broadcastResults = _ftueManager.TriggerEvent(_battleResults.Conquered ? "BattleSuccess" : "BattleFailed");
        if (broadcastResults)
        {
            _battleResults.ScriptedBattleID = "proto_scripted_battle_ftue_0";
            _battleResults.Rewards = GenerateFTUERewards();
        }

        _battleResults.BattleReplayData = "UNSUPPORTED";

        if (_attackers != null)
        {
            _attackers.Teardown();
            _attackers = null;
        }

        // Runs after the FTUE step, so a handled FTUE battle reports the FTUE scripted battle ID
        // here.
        if (_battleResults.Conquered)
        {
            RalveRen.Instance.GetEventManager().TriggerEvent(
                new ObjectEvent(AndroidAchievementManager.OnBattleFinishedEventName, _battleResults.ScriptedBattleID));
        }
        
        if (_encounterDefenders != null)
        {
            for (int i = 0; i < _encounterDefenders.Count; i++)
            {
                _encounterDefenders[i].Teardown();
            }
            _encounterDefenders.Clear();
            _encounterDefenders = null;
        }

        if (_arenaPerformer != null) _arenaPerformer.Teardown();
        _arenaPerformer = null;

        _battleInstance = null;

        _encounterNodes = null;
    }

    private ArenaPerformer _arenaPerformer;

    /// <summary>
    /// Makes one shard reward of 10 for each owned character, then two currency rewards equal to
    /// the profile's current HeroPoints and Tempus balances. For example, three owned characters
    /// give five rewards.
    /// </summary>
    private List<Reward> GenerateFTUERewards()
    {
        List<Reward> rewards = new List<Reward>();
        List<CharacterInstance> characters = _profile.CharacterManager.OwnedCharacters;
        for (int i = 0; i < characters.Count; i++)
        {
            CharacterInstance character = characters[i];
            string shardPrototypeID = character.GetShardPrototype().ProtoID;
            Reward shardReward = new Reward();
            shardReward.Amount = 10;
            shardReward.Type = "Shard";
            shardReward.ID = shardPrototypeID;
            rewards.Add(shardReward);
        }
        long heroPoints = _profile.GetCurrency(Currency.HeroPoints);
        long tempus = _profile.GetCurrency(Currency.Tempus);
        Reward HeroPoints = new Reward();
        HeroPoints.Amount = heroPoints;
        HeroPoints.Type = "Currency";
        HeroPoints.ID = Currency.HeroPointsProto;
        Reward Tempus = new Reward();
        Tempus.Amount = tempus;
        Tempus.Type = "Currency";
        Tempus.ID = Currency.TempusProto;
        rewards.Add(HeroPoints);
        rewards.Add(Tempus);

        return rewards;
    }

    /// <summary>
    /// Shows the popped history's snapshot of the target. It raises health, shield and status
    /// events, a death or revive event only when the performer's dead state differs from the
    /// snapshot, and then the text effects. PopMoveHistory must have set a current history first.
    /// </summary>
    public void UpdateCombatantView(string sourceCombatantId, string targetCombatantId)
    {
        DebugUtils.Assert(_currentMoveHistory != null, "No MoveHistory");
        Dictionary<string, CombatantSnapshot> snapsots = _currentMoveHistory.combatantSnapshots;
        CombatantSnapshot snapshot;
        bool success = snapsots.TryGetValue(targetCombatantId, out snapshot);
        DebugUtils.Assert(success, "Unable to find ", targetCombatantId, " in MoveHistory Snapshots");
        if (!success)
        {
            return;
        }

        // Called without allowNotFound, so a target missing from the selected layout fails its
        // assertions.
        TacticalPerformer targetPerformer = GetPerformerByIdInCurrentLayout(targetCombatantId);

        int health = snapshot.Health;
        int maxHealth = snapshot.MaxHealth;
        _eventManager.TriggerEvent(new ObjectEvent(ChoreographyNodeApplyDamage.UpdateHealthEvent, new ChoreographyNodeApplyDamage.ChoreographyNodeApplyDamageEventData() { AttackerCombatantID = sourceCombatantId, CombatantID = targetCombatantId, Value = health, MaxValue = maxHealth }));

        int shield = snapshot.Shields;
        int maxShield = snapshot.MaxShields;
        _eventManager.TriggerEvent(new ObjectEvent(ChoreographyNodeApplyDamage.UpdateShieldEvent, new ChoreographyNodeApplyDamage.ChoreographyNodeApplyDamageEventData() { AttackerCombatantID = sourceCombatantId, CombatantID = targetCombatantId, Value = shield, MaxValue = maxShield }));
        _eventManager.TriggerEvent(new ObjectEvent(BattleManager.CombatStatusSetEvent, new BattleManager.SetStatusEffectEventData() { combatantId = targetCombatantId, statusEffects = snapshot.CurrentEffects }));

        // For example, a performer still alive while the snapshot says dead raises
        // CharacterDiedEvent; if both agree, neither event is raised.
        if (targetPerformer.IsDead == false && snapshot.IsDead == true)
        {
            _eventManager.TriggerEvent(new ObjectEvent(ChoreographyNodeApplyDamage.CharacterDiedEvent, new ChoreographyNodeApplyDamage.ChoreographyNodeApplyDamageEventData() { AttackerCombatantID = sourceCombatantId, CombatantID = targetCombatantId, Value = health, MaxValue = maxHealth }));
        }
        else if (targetPerformer.IsDead == true && snapshot.IsDead == false)
        {
            _eventManager.TriggerEvent(new ObjectEvent(ChoreographyNodeApplyDamage.CharacterRevivedEvent, new ChoreographyNodeApplyDamage.ChoreographyNodeApplyDamageEventData() { AttackerCombatantID = sourceCombatantId, CombatantID = targetCombatantId, Value = health, MaxValue = maxHealth }));
        }

        _eventManager.TriggerEvent(new ObjectEvent(CharacterCombatTextHub.ShowTextEffects, new CharacterCombatTextHub.CharacterCombatTextEventData() { CombatantID = targetCombatantId, TextEffectData = snapshot.AbilityExecutionResults }));
    }

    /// <summary>
    /// Does nothing in a headless battle or outside a battle, since no arena performer exists then.
    /// </summary>
    public void ReplayIntroCamera()
    {
        if(_arenaPerformer != null)
        {
            _arenaPerformer.ReplayCameraIntroOnly();
        }
    }

    /// <summary>
    /// Writes an empty string for any part that is null. The performer lookup's EncounterNodes
    /// assertion uses this text.
    /// </summary>
    public override string ToString()
    {
        return string.Format("[BattleModel: Attackers={0}, EncounterNodes={1}, CurrentEncounter={2}, Paused={3}, BattleInstance={4}]", 
            (_attackers != null) ? _attackers.ToString() : string.Empty, 
            (_encounterNodes != null) ? _encounterNodes.ToString() : string.Empty, 
            CurrentEncounter, 
            Paused, 
            (_battleInstance != null) ? _battleInstance.ToString() : string.Empty);
    }
}
