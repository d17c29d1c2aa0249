/*
 * Runs the battle UI from events. Setup stores the services and subscribes, and HandleEvent routes
 * each event to a handler. The handlers attach pooled HUD elements to spawned performers, build
 * the ability list for the combatant whose turn it is, work out and broadcast valid targets for
 * the chosen ability, and drive the first-battle tutorial prompts. The ids set by turn and ability
 * events are read later by target calculation and enemy clicks, so they depend on that event
 * order. It also turns the pause, fast-forward and auto toggles into animation speeds, a pause
 * popup and events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable 0618
public class BattleUIController : IEventListener
{
    /// <summary>
    /// Event names passed to the EventManager. This class listens for SuppressBattleUI, EnemyClick
    /// and EnemyTapAndHold and raises BattleControlToggle, ShowValidTarget and OpenAbilitySelectUI;
    /// HandleEvent compares names with ==, so each must differ from every other event name it
    /// checks.
    /// </summary>
    public static readonly string BattleControlToggleEventName = "BattleControlToggle";
    public static readonly string SuppressBattleUIEventName = "SuppressBattleUIEventName";
    public static readonly string EnemyClickEventName = "EnemyClickEventName";
    public static readonly string EnemyTapAndHoldEventName = "EnemyTapAndHoldEventName";
    public static readonly string ShowValidTargetEvent = "ShowValidTargetEventName";
    public static readonly string ShowWaveCounterEvent = "ShowWaveCounterEventName";
    public static readonly string HideWaveCounterEvent = "HideWaveCounterEventName";
    public static readonly string OpenAbilitySelectUIEvent = "OpenAbilitySelectUIEvent";


    private BattleManager _battleManager;
    private Profile _profile;
    private LocalizationManager _localManager;
    private BattleModel _model;
    private EventManager _eventManager;
    private PopupManager _popupManager;
    private UIManager _uiManager;
    private ColorManager _colorManager;
    private OptionsManager _options;
    private GlobalConfigManager _globalConfig;
    private TrackingManager _trackingManager;

    // hack: some control (pause) needs to know hoe to cancel itself, cache the popup ID?
    private string _pausePopupID = string.Empty;

    /// <summary>
    /// Popup id returned by StatusEffectPopupHub on a tap-and-hold; BattleWillFinish cancels that
    /// popup and resets this to null.
    /// </summary>
    private string _statusEffectPopup;

    /// <summary>
    /// Index of the running encounter, taken from CombatBeginEncounterEvent and used by GetEnemyId
    /// to pick the entry in EncounterDefenders.
    /// </summary>
    private int _encounterIndex;

    /// <summary>
    /// One on/off flag per BattleControl, indexed by the enum's int value; Setup sizes it from
    /// __count, so it holds three entries.
    /// </summary>
    private bool[] _battleControlStates;

    /// <summary>
    /// While true, performer spawn and despawn events neither attach nor remove HUD elements. Set
    /// from the SuppressBattleUI event's bool payload and forced on by CombatCancel; only another
    /// SuppressBattleUI event turns it off.
    /// </summary>
    private bool _suppressBattleUI;

    // True outside a battle: the flag was saved when the last battle ended (or no battle ran).
    private bool _fastForwardSaved = true;

    /// <summary>
    /// HUD element pools keyed by the Resources path of their prefab. Each spawned combatant gets
    /// one element from every pool, and an element whose IsUsed is false is reattached instead of
    /// instantiating a new one.
    /// </summary>
    private Dictionary<string, List<ICombatHudElement>> _hudElements = new Dictionary<string, List<ICombatHudElement>>();

    /// <summary>
    /// Payload of BattleControlToggleEventName, carrying the control and its state after the flip.
    /// </summary>
    public class BattleControlEventData
    {
        public BattleControl control;
        public bool newState;
    }

    /// <summary>
    /// Payload of ShowValidTargetEvent. The target list is borrowed from the CombatUtils pool and
    /// given back right after the event fires; targetsDead is the chosen move's flag, or false when
    /// no move matches.
    /// </summary>
    public class ShowValidTargetEventData
    {
        public List<CombatantInstance> ValidTargetsCombatantList;
        public CombatantInstance attackerCombatant;
        public bool targetsDead;
    }

    /// <summary>
    /// Payload queued with OpenAbilitySelectUIEvent: one element per selectable move of the named
    /// combatant.
    /// </summary>
    public class AbilitySelectUIEventData
    {
        public List<CombatAbilityUISelector.AbilityElementData> abilities;
        public string combatantID;
    }

 

    /// <summary>
    /// Values double as indices into _battleControlStates. A control added before __count enlarges
    /// the array automatically, but without its own case in BattleControlToggle's switch, toggling
    /// it only flips the flag and fires the event.
    /// </summary>
    public enum BattleControl
    {
        Pause = 0,
        FastForward,
        Auto,
        __count, // meta-value eq to the size of the enum. Keep last.
    };

    /// <summary>
    /// Id of the ability chosen for the current turn. Set by ShouldSelectTargetEvent and cleared by
    /// ShouldSelectAbilityEvent and ValidSelectionEvent, so it is non-empty only while a target is
    /// being picked.
    /// </summary>
    public string GetCurrentAbilityProtoId
    {
        get { return _abilityProtoId; }
    }

    private string _abilityProtoId;
    /// <summary>
    /// Combatant whose turn it is, set by CombatantBeginsTurnEventName; used as the attacker for
    /// target calculation and in ability-and-enemy selections.
    /// </summary>
    private string _currentCombatantId;
    /// <summary>
    /// Must run before any other member: it stores the services, subscribes to thirteen events and
    /// creates one empty pool per HUD prefab. The subscription list has to match the one in
    /// Teardown. The pools are added with Dictionary.Add, so a second Setup on the same instance
    /// throws on duplicate keys.
    /// </summary>
    public void Setup(BattleManager battleManager, Profile profile, LocalizationManager localManager, UIManager uimanager, PopupManager popups, EventManager eventMgr, OptionsManager options, GlobalConfigManager globalConfig, ColorManager colorMgr, TrackingManager tracker, BattleModel model)
    {
        _battleManager = battleManager;
        _profile = profile;
        _localManager = localManager;
        _uiManager = uimanager;
        _popupManager = popups;
        _eventManager = eventMgr;
        _model = model;
        _options = options;
        _globalConfig = globalConfig;
        _colorManager = colorMgr;
        _trackingManager = tracker;

        _eventManager.AddListener(this, BattleUIController.SuppressBattleUIEventName);
        _eventManager.AddListener(this, TacticalPerformerSpawner.PerformerSpawnedEvent);
        _eventManager.AddListener(this, TacticalPerformerSpawner.PerformerDespawnedEvent);
        _eventManager.AddListener(this, BattleManager.ShouldSelectAbilityEvent);
        _eventManager.AddListener(this, BattleManager.CombatBeginEncounterEvent);
        _eventManager.AddListener(this, BattleManager.BattleWillFinishEvent);
        _eventManager.AddListener(this, BattleManager.CombatBeginEvent);
        _eventManager.AddListener(this, EnemyClickEventName);
        _eventManager.AddListener(this, EnemyTapAndHoldEventName);
        _eventManager.AddListener(this, BattleManager.ShouldSelectTargetEvent);
        _eventManager.AddListener(this, BattleManager.CombatantBeginsTurnEventName);
        _eventManager.AddListener(this, BattleManager.ValidSelectionEvent);
        _eventManager.AddListener(this, BattleManager.CombatCancelEventName);

        _battleControlStates = new bool[(int)BattleControl.__count];

        _hudElements.Add(Files.healthBar, new List<ICombatHudElement>());
        _hudElements.Add(Files.speedBar, new List<ICombatHudElement>());
        _hudElements.Add(Files.shieldbar, new List<ICombatHudElement>());
        _hudElements.Add(Files.statusEffect, new List<ICombatHudElement>());
        _hudElements.Add(Files.affinityMatchDoinker, new List<ICombatHudElement>());
        _hudElements.Add(Files.combatText, new List<ICombatHudElement>());
    }

    /// <summary>
    /// Undoes Setup. The fast-forward save and speed reset run before the service fields are nulled
    /// because OnFastForwardToggle reads _options, _globalConfig and _eventManager. DestroyAllBars
    /// runs afterwards since it touches only the pools.
    /// </summary>
    public void Teardown()
    {
        if(_eventManager != null)
        {
            _eventManager.DetachListener(this, BattleUIController.SuppressBattleUIEventName);
            _eventManager.DetachListener(this, TacticalPerformerSpawner.PerformerSpawnedEvent);
            _eventManager.DetachListener(this, TacticalPerformerSpawner.PerformerDespawnedEvent);
            _eventManager.DetachListener(this, BattleManager.ShouldSelectAbilityEvent);
            _eventManager.DetachListener(this, BattleManager.CombatBeginEncounterEvent);
            _eventManager.DetachListener(this, BattleManager.BattleWillFinishEvent);
            _eventManager.DetachListener(this, BattleManager.CombatBeginEvent);
            _eventManager.DetachListener(this, EnemyClickEventName);
            _eventManager.DetachListener(this, EnemyTapAndHoldEventName);
            _eventManager.DetachListener(this, BattleManager.ShouldSelectTargetEvent);
            _eventManager.DetachListener(this, BattleManager.CombatantBeginsTurnEventName);
            _eventManager.DetachListener(this, BattleManager.ValidSelectionEvent);
            _eventManager.DetachListener(this, BattleManager.CombatCancelEventName);
        }

        if(_options != null)
        {
            // set the battle to normal speed for the next battle
            bool wasFastForward = _options.GetFloat(OptionsManager.AnimationSpeedKey, _globalConfig.combatAnimationSpeedNormal) == _globalConfig.combatAnimationSpeedFast;
            // If BattleWillFinish already ran, _fastForwardSaved is true and the choice is not
            // written again; only a teardown in the middle of a battle stores it here.
            if(!_fastForwardSaved)
                _options.SetBool(OptionsManager.FastForwardToggledKey, wasFastForward);
            OnFastForwardToggle(false);
        }
        
        _battleManager = null;
        _uiManager = null;
        _popupManager = null;
        _eventManager = null;
        _options = null;
        _globalConfig = null;

        DestroyAllBars();

        _model = null;
    }
    
    /// <summary>
    /// Detaches and destroys every element in every pool, then empties the lists; the keys stay, so
    /// OnPerformerSpawned can refill the pools with new instances.
    /// </summary>
    public void DestroyAllBars()
    {
        foreach(var pair in _hudElements)
        {
            List<ICombatHudElement> list = pair.Value;
            for(int i=0; i<list.Count; ++i)
            {
                ICombatHudElement cbh = list[i];
                cbh.DetachFromCombatant();
                cbh.DestroyThisObject();
            }

            list.Clear();
        }
    }

    /// <summary>
    /// Builds the start-up data for the battle controls hub. The state array is cloned, so the hub
    /// gets a snapshot and changes to it do not reach _battleControlStates.
    /// </summary>
    public BattleControlsHub.BattleControlsParams GetBattleControlsParams()
    {
        var controllsParams = new BattleControlsHub.BattleControlsParams();
        controllsParams.controller = this;
        controllsParams.events = _eventManager;
        controllsParams.initialState = (bool[])_battleControlStates.Clone();
        return controllsParams;
    }

    /// <summary>
    /// Dispatches on the event name; at most one branch runs per event. The CombatBegin branch is
    /// skipped for headless battles.
    /// </summary>
    public bool HandleEvent(IEvent evt)
    {
        string name = evt.GetName();
        if(name == BattleUIController.SuppressBattleUIEventName)
        {
            // The payload is unboxed, so this event must carry a bool; any other payload throws
            // InvalidCastException.
            _suppressBattleUI = (bool)evt.GetData();
        }
        else if(name == TacticalPerformerSpawner.PerformerSpawnedEvent)
        {
            TacticalPerformerSpawner.TacticalPerformerSpawnerData spawnerData = evt.GetData() as TacticalPerformerSpawner.TacticalPerformerSpawnerData;
            // The as-cast gives null for a wrong payload; OnPerformerSpawned then returns early.
            if(!_suppressBattleUI)
            {
                OnPerformerSpawned(spawnerData);
            }
        }
        else if(name == TacticalPerformerSpawner.PerformerDespawnedEvent)
        {
            TacticalPerformerSpawner.TacticalPerformerSpawnerData spawnerData = evt.GetData() as TacticalPerformerSpawner.TacticalPerformerSpawnerData;
            if(!_suppressBattleUI)
            {
                OnPerformerDespawned(spawnerData);
            }
        }
        else if(name == BattleManager.ShouldSelectAbilityEvent)
        {
            CombatantInstance combatant = evt.GetData() as CombatantInstance;
            // A new ability choice begins, so the previous ability id is cleared first; an enemy
            // click before a target is requested then logs an error instead of sending a stale
            // ability.
            _abilityProtoId = null;
            ShowAbilitySelectionUI(combatant);
        }
        else if(name == BattleManager.CombatBeginEncounterEvent)
        {
            CombatBeginEncounterData encounter = evt.GetData() as CombatBeginEncounterData;
            // The payload is dereferenced directly, so this event must carry
            // CombatBeginEncounterData.
            _encounterIndex = encounter.EncounterIndex;
        }
        else if(name == BattleManager.BattleWillFinishEvent)
        {
            // End of battle: HUD elements, the affinity wheel and any open status-effect popup are
            // removed before the fast-forward choice is stored.
            DestroyAllBars();
            AffinityWheelCombatHud.Dimiss();

            if(_popupManager != null && !string.IsNullOrEmpty(_statusEffectPopup))
            {
                _popupManager.CancelPopup(_statusEffectPopup);
                _statusEffectPopup = null;
            }

            if(_options != null)
            {
                // special case fast-forward, we want to remeber what it was set to after combat ends...
                bool wasFastForward = _options.GetFloat(OptionsManager.AnimationSpeedKey, _globalConfig.combatAnimationSpeedNormal) == _globalConfig.combatAnimationSpeedFast;
                _options.SetBool(OptionsManager.FastForwardToggledKey, wasFastForward);
                // Tells Teardown the choice is already stored, so it does not overwrite it with
                // the normal speed left by the reset below.
                _fastForwardSaved = true;
                // ...then reset the fast-forward to off
                OnFastForwardToggle(false);
            }
        }
        // A headless battle shows no battle UI.
        else if(name == BattleManager.CombatBeginEvent && !_battleManager.BattleModel.IsBattleHeadless)
        {
            // Opens the battle HUD pieces; the chat overlay opens only when the profile's chat is
            // enabled.
            CombatAbilityUISelector.Show(RalveRen.Instance);
            AffinityWheelCombatHud.Show();
            if(_profile.ChatManager.IsChatProfileEnable)
                ChatCombatHub.Show();
            AbilitySelectRing.Show(_eventManager,_battleManager.BattleModel);
            // Start setup for the combat animation speed toggles
            _fastForwardSaved = false;
            OnFastForwardToggle(_options.GetBool(OptionsManager.FastForwardToggledKey,false));

            // don't allow the controls until the first encounter is completed
            // this is to prevent a cheesed result for a new user - and force more lessons to be learned
            if(_profile.ProfileData.HasSeen(FTUESeenFlags.FirstBattleCompleted))
            {
                // Initial toggle states come from the model: auto from the cached tracking state,
                // fast-forward from whether the saved animation speed equals the fast speed. The
                // pause flag is left as it was.
                _battleControlStates[(int)BattleControl.Auto] = _model.CachedTrackingAIState;
                _battleControlStates[(int)BattleControl.FastForward] = _model.GetPlayerPrefsAnimationSpeed() == _globalConfig.combatAnimationSpeedFast;
                // show it on the combat state now - otherwise it will appear only after the first turn completes
                _uiManager.Show(BattleControlsHub.UIKey, this, UIGroupStack.ShowFlag.Overlay | UIGroupStack.ShowFlag.NewGroup, (int)UILayerEnums.FirstBattleShowLayer, allowWhileQueueIsBusy: true);
            }
        }
        else if(name == EnemyClickEventName)
        {
            string enemyCombatantId = evt.GetData() as string;
            OnEnemyClick(enemyCombatantId);
        }
        else if (name == EnemyTapAndHoldEventName)
        {
            string enemyClickCombatantId = evt.GetData() as string;
            OnEnemyTapAndHold(enemyClickCombatantId);
        }
        else if(name == BattleManager.ShouldSelectTargetEvent)
        {
            // The payload is the chosen ability id; valid targets are computed for the current
            // combatant, broadcast, and used for the tutorial highlight.
            _abilityProtoId = evt.GetData() as string;
            ShowValidTargetEventData data = CalculateValidTargetData();
            UpdateAffinityDoinker(data);
            ProcessTargetSelectFTUE(data);
        }
        else if (name == BattleManager.CombatantBeginsTurnEventName)
        {
            CombatantInstance combatant = evt.GetData() as CombatantInstance;
            _currentCombatantId = combatant.Id;
        }
        else if (evt.GetName() == BattleManager.ValidSelectionEvent)
        {
            // Clearing the id first means no move matches, so GetValidTargets adds nothing to the
            // valid-target list and targetsDead is false in the broadcast data.
            _abilityProtoId = null;
            ShowValidTargetEventData data = CalculateValidTargetData();
            UpdateAffinityDoinker(data);
            ProcessValidTargetSelectedFTUE();
        }
        else if(name == BattleManager.CombatCancelEventName)
        {
            // After a cancel, later spawn and despawn events leave the HUD alone until a
            // SuppressBattleUI event clears the flag.
            _suppressBattleUI = true;
            DestroyAllBars();
        }

        //Return false so the delegates dont stop bubbling
        return false;
    }

    /// <summary>
    /// Fills targetPerformers with every current combatant. If the combatant owns a move with the
    /// chosen ability id, it adds those matching the move's target type to targetValidPerformers
    /// and filters them by the move's dead or alive status. With no matching move the output list
    /// is left untouched.
    /// </summary>
    void GetValidTargets(List<CombatantInstance> targetPerformers, CombatantInstance combatant, List<CombatantInstance> targetValidPerformers)
    {
        _model.GetAllCurrentCombatants(targetPerformers);
        MoveInstance move = combatant.MoveList.Find(m => m.Id == _abilityProtoId);
        if(move != null)
        {
            TargetUtils.GetTargetsByTargetType(combatant, move.TargetType, targetPerformers, targetValidPerformers);
            var targetDeadState = move.TargetsDead ? CombatAbility.TargetStatusType.Dead : CombatAbility.TargetStatusType.Alive;
            TargetUtils.FilterTargetsByAliveStatus(targetDeadState, targetValidPerformers);
        }
    }

    /// <summary>
    /// Both lists are taken from the CombatUtils pool; the valid-target list travels out in the
    /// returned data and is put back by UpdateAffinityDoinker. _currentCombatantId must resolve to
    /// a combatant, since its MoveList is read directly, so CombatantBeginsTurn has to arrive
    /// first.
    /// </summary>
    ShowValidTargetEventData CalculateValidTargetData()
    {
        // Get the list of combatants for targeting purposes
        List<CombatantInstance> targetPerformers = CombatUtils.GetCombatantList();

        CombatantInstance combatant = _model.GetCombatantInstance(_currentCombatantId);

        // TargetPerformers will now contain all possible combatants
        List<CombatantInstance> validTargets = CombatUtils.GetCombatantList();
        GetValidTargets(targetPerformers, combatant, validTargets);

        // The valid target list should now be finished
        MoveInstance move = combatant.MoveList.Find(m => m.Id == _abilityProtoId);

        return new ShowValidTargetEventData() {attackerCombatant = combatant, ValidTargetsCombatantList = validTargets, targetsDead = move != null ? move.TargetsDead : false};
    }

    /// <summary>
    /// Broadcasts the target data, then returns lists to the CombatUtils pool;
    /// data.ValidTargetsCombatantList is handed back right after TriggerEvent returns, so handlers
    /// cannot rely on it later.
    /// </summary>
    void UpdateAffinityDoinker(ShowValidTargetEventData data)
    {
        // Trigger a show valid target event for the battle screen
        _eventManager.TriggerEvent(new ObjectEvent(ShowValidTargetEvent, data));

        CombatUtils.PutCombatantList(CombatUtils.GetCombatantList());
        CombatUtils.PutCombatantList(data.ValidTargetsCombatantList);
    }

    /// <summary>
    /// Only in the first battle with FTUE enabled: tries to mark FirstViewOfSkills, and when that
    /// attempt returns false marks SecondViewOfSkills instead.
    /// </summary>
    void ProcessValidTargetSelectedFTUE()
    {
        // save FTUE progression
        bool isFTUEOn = _globalConfig.enableFTUE && !_profile.ProfileData.HasSeen(FTUESeenFlags.FirstBattleCompleted);
        
        if(isFTUEOn)
        {
            if (!_profile.ProfileData.TryMarkAsTempSeen(FTUESeenFlags.FirstViewOfSkills, _trackingManager))
            {
                _profile.ProfileData.TryMarkAsTempSeen(FTUESeenFlags.SecondViewOfSkills, _trackingManager);
            }
        }
    }

    /// <summary>
    /// During the first battle with FTUE enabled, and until both skill-view flags are seen, points
    /// the player at the first valid target. It shows a message and makes a highlight whose tap
    /// hides the message and sends OnClick to that target's CharacterStatusEffect.
    /// </summary>
    void ProcessTargetSelectFTUE(ShowValidTargetEventData data)
    {
        var firstBattleCompleted = _profile.ProfileData.HasSeen(FTUESeenFlags.FirstBattleCompleted);
        if (firstBattleCompleted || !_globalConfig.enableFTUE)
        {
            return;
        }

        var validTargets = data.ValidTargetsCombatantList;

        bool firstViewOfSkills = _profile.ProfileData.HasSeen(FTUESeenFlags.FirstViewOfSkills);
        bool secondViewOfSkills = _profile.ProfileData.HasSeen(FTUESeenFlags.SecondViewOfSkills);

        if (!firstViewOfSkills || !secondViewOfSkills)
        {
            DebugUtils.Assert( validTargets.Count > 0, "No valid targets for FTUE!");
            // The first valid target is the one highlighted; the list must not be empty, as the
            // assert above states.
            string targetId = validTargets[0].Id;
            var target = _model.GetPerformerByIdInCurrentLayout(targetId);

            CharacterStatusEffect statusEffect = null;
            // Finds the scene's CharacterStatusEffect bound to that combatant by scanning every
            // instance; the first match wins.
            var status = GameObject.FindObjectsOfType<CharacterStatusEffect>();
            foreach(var s in status)
            {
                if( s.GetCombatantId() == targetId)
                {
                    statusEffect = s;
                    break;
                }
            }
            DebugUtils.Assert( statusEffect != null, "Cannot find CharacterStatusEffect for FTUE!");

            // The crosshair node is moved to the midpoint between itself and the health bar node,
            // e.g. local positions (0,1,0) and (0,3,0) give (0,2,0). Without a crosshair node, the
            // health bar node under the animation controller is used, and failing that the
            // target's own transform.
            var targetTransformNode = target.transform.FindChild("CrosshairsTargetNode");
            if(targetTransformNode)
            {
                var hpTarget = target.transform.FindChild("EnemyHealthBarNode");
                targetTransformNode.localPosition = (targetTransformNode.localPosition + hpTarget.localPosition) / 2f;
            }

            if(targetTransformNode == null)
            {
                CharacterAnimationController animController = target.GetComponentInChildren<CharacterAnimationController>();
                targetTransformNode = animController.transform.FindChild("EnemyHealthBarNode");
            }

            if(targetTransformNode == null)
            {
                targetTransformNode = target.transform;
            }

            ImportantFTUEUIController ftuepopup = null;

            // Before FirstViewOfSkills is seen the tap-to-attack text shows; after it the
            // damage-type text shows.
            if(firstViewOfSkills)
            {
                ftuepopup = ImportantFTUEUIController.Show(_localManager.T("ftue_damagetype_message"), UIWidget.Pivot.Center, UILayerEnums.ConfirmationLayer, false);
            }
            else
            {
                ftuepopup = ImportantFTUEUIController.Show(_localManager.T("ftue_tap_attack_message"), UIWidget.Pivot.Center, UILayerEnums.ConfirmationLayer, false);
            }

            var parms = new UIHighlightControllerParams()
            {
                eventManager = _eventManager,
                highlight = targetTransformNode.gameObject.AddComponent<UIHighlight>(),
                size = new Vector2(200, 210),
                arrowOrientation = UIHighlightArrowOrientation.Left,
                clickCallback = () =>
                {
                    ftuepopup.Hide();
                    statusEffect.SendMessage("OnClick");
                },
            };
            _uiManager.MakeHighlightCurrent(150, UIHighlightController.UIKey, parms);
        }
    }

    /// <summary>
    /// Builds one entry per selectable move, holding its current cooldown, the cooldown adjusted
    /// for the present combatants, and whether it can be used now, then queues
    /// OpenAbilitySelectUIEvent. The move and combatant lists are pooled and returned at the end;
    /// the entry list is new and belongs to the event.
    /// </summary>
    void ShowAbilitySelectionUI(CombatantInstance combatant)
    {
        var data = new List<CombatAbilityUISelector.AbilityElementData>();

        List<MoveInstance> abilites = CombatUtils.GetMoveList();
        combatant.FindSelectableMoves(abilites);
        List<CombatantInstance> combatantList = CombatUtils.GetCombatantList();
        _model.GetAllCurrentCombatants(combatantList);

        for (int i = 0; i < abilites.Count; ++i)
        {
            var move = abilites[i];
            int currentCooldown = move.CurrentCooldown;
            int adjustedCoolDown = move.GetAdjustedCooldown(combatant, combatantList);
            var status = move.GetMoveStatus(combatant, combatantList);
            // Usable only when all four blockers are clear: unmet requirements, blocked, on
            // cooldown and no target. A move on cooldown, for example, is still listed, with
            // canUse false.
            bool canUse = !status.HasRequirements && !status.Blocked && !status.OnCooldown && !status.HasNoTarget;
            var ele = new CombatAbilityUISelector.AbilityElementData(move, currentCooldown, adjustedCoolDown, canUse);
            data.Add(ele);
        }

        // Show Select ui event for player
        var eventData = new BattleUIController.AbilitySelectUIEventData()
        {
            abilities = data,
            combatantID = combatant.Id
        };
        _eventManager.QueueEvent(new ObjectEvent(OpenAbilitySelectUIEvent, eventData));

        // Put back all element
        CombatUtils.PutMoveList(abilites);
        CombatUtils.PutCombatantList(combatantList);
    }

    void OnPerformerSpawned(TacticalPerformerSpawner.TacticalPerformerSpawnerData data)
    {
        if(data == null) { return; }
        if(string.IsNullOrEmpty(data.CombatantID)) { return; }

        CombatantInstance combatant = _model.GetCombatantInstance(data.CombatantID);
        // Performers with no matching combatant in the model get no HUD.
        if(combatant != null)
        {
            // this will offset healthbar and any children (e.g. shieldbar) for another time
            Transform healthbarParentNodeTransform = data.Model3D.transform.FindChild("EnemyHealthBarNode");
            if(healthbarParentNodeTransform != null)
            {
                healthbarParentNodeTransform.transform.localPosition += combatant.GetHealthBarOffset();
            }

            // Every pool supplies exactly one element per combatant: the first unused one is
            // reattached, otherwise a new one is made from the pool's prefab.
            foreach(var pair in _hudElements)
            {
                bool foundUnused = false;
                List<ICombatHudElement> list = pair.Value;
                for(int i=0; i<list.Count; ++i)
                {
                    if(!list[i].IsUsed())
                    {
                        list[i].AttachToCombatant(_globalConfig, _eventManager, combatant, data.Model3D, _colorManager, _model.GetAverageMaxHealth());
                        foundUnused = true;
                        break;
                    }
                }

                if (foundUnused == false)
                {
                    CreateAndInitBar( pair.Key, pair.Value, combatant, data.Model3D);
                }
            }
        }
    }
    
    /// <summary>
    /// Loads the prefab from Resources at fileName (the pool key), instantiates it with no parent,
    /// attaches it to the combatant and adds it to the pool. The prefab's root must carry an
    /// ICombatHudElement component.
    /// </summary>
    public void CreateAndInitBar(string fileName, List<ICombatHudElement> elementList, CombatantInstance combatant, Transform model3D)
    {
        GameObject templatePrefab = Resources.Load<GameObject>( fileName);

        GameObject hudElementGO = FrameworkUIHelpers.InstantiateUIPrefabObject(templatePrefab, null);

        ICombatHudElement combatHudElement = hudElementGO.GetComponent<ICombatHudElement>();
        combatHudElement.AttachToCombatant(_globalConfig, _eventManager, combatant, model3D, _colorManager, _model.GetAverageMaxHealth());
        elementList.Add(combatHudElement);
    }

    /// <summary>
    /// For each pool, the first element bound to the despawned combatant is detached, removed from
    /// the pool and destroyed, so it is not reused.
    /// </summary>
    void OnPerformerDespawned(TacticalPerformerSpawner.TacticalPerformerSpawnerData data)
    {
        if(data == null) { return; }
        if(string.IsNullOrEmpty(data.CombatantID)) { return; }

        foreach(var pair in _hudElements)
        {
            ICombatHudElement cbh = null;
            List<ICombatHudElement> list = pair.Value;
            int i = 0;
            for (; i < list.Count; i++)
            {
                if (list[i].GetCombatantId() == data.CombatantID)
                {
                    list[i].DetachFromCombatant();
                    break;
                }
            }

            // i is below Count only when the loop stopped at a match; with no match i equals Count
            // and nothing is removed.
            if (i < list.Count)
            {
                cbh = list[i];
                list.RemoveAt(i);
                cbh.DestroyThisObject();
            }
        }
    }

    /// <summary>
    /// Returns the character id at index in the current encounter's defenders, or an empty string
    /// when the encounter index or the position is out of range; with three defenders, for example,
    /// index 3 gives an empty string.
    /// </summary>
    public string GetEnemyId(int index)
    {
        string enemyId = string.Empty;
        if (_model.EncounterDefenders.Count > _encounterIndex)
        {
            List<string> characterArray = _model.EncounterDefenders[_encounterIndex].GetCharacterIDList();
            if (characterArray.Count > index)
            {
                enemyId = _model.EncounterDefenders[_encounterIndex].GetCharacterIDList()[index];
            }
        }

        return enemyId;
    }

    /// <summary>
    /// Resolves the enemy through GetEnemyId and reads IsDead from the model's instance.
    /// </summary>
    public bool isEnemyDead(int index)
    {
        string id = GetEnemyId(index);
        CombatantInstance combatantInstance = _model.GetCombatantInstance(id);

        return combatantInstance.IsDead;
    }

    /// <summary>
    /// Returns the flag for a control; a value outside the array, such as __count, is logged and
    /// reads as false.
    /// </summary>
    public bool GetBattleControl(BattleControl control)
    {
        int c = (int)control;
        if(c > -1 && c < _battleControlStates.Length)
        {
            return _battleControlStates[c];
        }
        else
        {
            LoggingManager.LogError("GetBattleControl send with invalid control: "+control.ToString());
            return false;
        }
    }

    /// <summary>
    /// Flips the control, applies its effect, then raises BattleControlToggleEventName with the new
    /// state. The pause popup's close callback calls this again, so closing that popup flips pause
    /// back off.
    /// </summary>
    public void BattleControlToggle(BattleControl control)
    {
        int c = (int)control;
        if(c > -1 && c < _battleControlStates.Length)
        {
            _battleControlStates[c] = !_battleControlStates[c];
            switch(control)
            {
                case BattleControl.Pause:
                    OnPauseToggle(_battleControlStates[c]);
                    break;
                case BattleControl.FastForward:
                    OnFastForwardToggle(_battleControlStates[c]);
                    break;
                case BattleControl.Auto:
                    OnAutoToggle(_battleControlStates[c]);
                    break;
            }

            BattleControlEventData eventData = new BattleControlEventData()
            {
                control = control,
                newState = _battleControlStates[c],
            };
            if(_eventManager != null)
            {
                _eventManager.TriggerEvent(new ObjectEvent(BattleUIController.BattleControlToggleEventName, eventData));
            }
        }
        else
        {
            LoggingManager.LogError("BattleControlToggle send with invalid control: "+control.ToString());
        }
    }

    /// <summary>
    /// Pausing queues the pause popup and sets animation speed 0; unpausing cancels the popup and
    /// restores normal or fast speed from the fast-forward flag. Does nothing once any required
    /// service is null, as after Teardown.
    /// </summary>
    void OnPauseToggle(bool on)
    {
        if(_popupManager == null || _options == null || _eventManager == null || _battleControlStates == null)
        {
            return;
        }

        if(on)
        {
            var pauseParams = new BattlePauseHub.BattlePauseUIParams()
            {
                events = _eventManager
            };

            _pausePopupID = _popupManager.QueuePopup(BattlePauseHub.UIKey, pauseParams, (int)UILayerEnums.LastBattleHideLayer, 0, () =>
            {
                // cancel the pause!
                BattleControlToggle(BattleControl.Pause);
            }, false);

            // While paused the stored speed is 0, so a BattleWillFinish in this state saves
            // fast-forward as off.
            float speed = 0f;
            _options.SetFloat(OptionsManager.AnimationSpeedKey, speed);
            _eventManager.TriggerEvent(new ObjectEvent(BattleModel.CombatAnimationSpeedChangeEventName, speed));
        }
        else
        {
            if (!string.IsNullOrEmpty(_pausePopupID))
            {
                _popupManager.CancelPopup(_pausePopupID);
                _pausePopupID = string.Empty;
            }

            OnFastForwardToggle(_battleControlStates[(int)BattleControl.FastForward]);
        }
    }

    /// <summary>
    /// Picks the fast or normal speed from config, stores it under AnimationSpeedKey and broadcasts
    /// it; _options, _globalConfig and _eventManager must be set.
    /// </summary>
    void OnFastForwardToggle(bool on)
    {
        float speed = on ? _globalConfig.combatAnimationSpeedFast : _globalConfig.combatAnimationSpeedNormal;
        _options.SetFloat(OptionsManager.AnimationSpeedKey, speed);
        _eventManager.TriggerEvent(new ObjectEvent(BattleModel.CombatAnimationSpeedChangeEventName, speed));
    }

    void OnAutoToggle(bool on)
    {
        // Acts only when the battle's sim is an ArenaManager. There the mode change is always
        // broadcast, while the preference is saved only outside PVP.
        if(_battleManager.Sim is ArenaManager)
        {
            // only respect save user prefs in PVE, not PVP
            if (!_model.CurrentBattleInstance.IsPVP)
            {
                _options.SetBool(OptionsManager.AutoPlayKey, on);
            }

            _eventManager.TriggerEvent(new ObjectEvent(BattleManager.ChangeAutoModeEvent, on));
        }
    }

    /// <summary>
    /// Sends the current combatant, the clicked enemy and the chosen ability as one selection; with
    /// no ability chosen it only logs.
    /// </summary>
    public void OnEnemyClick(string enemyCombatantId)
    {
        if(!string.IsNullOrEmpty(_abilityProtoId))
        {
            _eventManager.TriggerEvent(new ObjectEvent(BattleManager.DidSelectAbilityAndEnemyEvent, 
                new AbilitySelectionData(_currentCombatantId, enemyCombatantId, _abilityProtoId)));
        }
        else
        {
            LoggingManager.LogError("BattleUIController no abilityProtoId selected to Click on an enemy");
        }
    }

    /// <summary>
    /// Opens the status popup for the held combatant and keeps its id so BattleWillFinish can
    /// cancel it; a later hold replaces the stored id.
    /// </summary>
    public void OnEnemyTapAndHold(string combatantId)
    {
        CombatantInstance combatant = _model.GetCombatantInstance(combatantId);
        _statusEffectPopup = StatusEffectPopupHub.ShowPopup(combatant);
    }

    public CombatantInstance GetCombatantInstance(string combatantId)
    {
        return _model.GetCombatantInstance(combatantId);
    }

    /// <summary>
    /// Contract for pooled HUD elements. AttachToCombatant binds one to a combatant and its model,
    /// with segmentsAverage given the model's average max health. IsUsed reports whether it is
    /// bound, GetCombatantId is matched on despawn, and DestroyThisObject removes it for good.
    /// </summary>
    public interface ICombatHudElement
    {
        void AttachToCombatant(GlobalConfigManager globalConfig, EventManager eventManager, CombatantInstance combatant, Transform model3D, ColorManager colorManager, float segmentsAverage);
        void DetachFromCombatant();
        bool IsUsed();
        void DestroyThisObject();
        string GetCombatantId();
    }
}
#pragma warning restore 0618
