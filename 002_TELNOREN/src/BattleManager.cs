/*
 * Runs one battle at a time and routes events between a shared BattleModel, a simulation and a
 * view. Setup creates the model and subscribes to seven event names, so it must run before any
 * other member. StartNewBattle tears down any previous battle and builds a new BattleInstance from
 * a saved copy of the caller's. It then creates the sim and view from the generic types and sets
 * up a spawner for every node of the selected encounter layout. OnUpdate then drives the model,
 * sim and view each frame, replaying queued moves into the view. Choreography begin and complete
 * events keep a running count that gates view updates and the model's InputDesired flag, while
 * finish and cancel events tear the battle down.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Every event name subscribed in Setup is detached again in Teardown, so the two lists must be
/// kept in step when one is changed.
/// </summary>
public class BattleManager : IEventListener
{
  public static readonly int AttackerFactionID              = 0;
  public static readonly int DefenderFactionID              = 1;
  /// <summary>
  /// Of these names, this class listens for CombatCancel, TriggerRecall, CombatBeginEncounter and
  /// CombatFinishedTransition, and raises CombatBegin, ChangeAnimationSpeed, BattleWillFinish and
  /// CombatFinish.
  /// </summary>
  public static readonly string CombatCancelEventName       = "CombatCancelEventName";
  public static readonly string CombatantBeginsTurnEventName = "CombatantBeginsTurn";
  public static readonly string RequestSelectAbilityEvent    = "RequestSelectAbilityEvent";
  public static readonly string ShouldSelectAbilityEvent     = "ShouldSelectAbility";
  public static readonly string DidSelectAbilityAndEnemyEvent = "DidSelectAbility";
  public static readonly string InvalidSelectionEvent        = "InvalidSelectionEvent";
  public static readonly string ValidSelectionEvent          = "ValidSelectionEvent";
  public static readonly string ShouldSelectTargetEvent      = "ShouldSelectTarget";
  public static readonly string DidSelectTargetEvent         = "DidSelectTargetEvent";
  public static readonly string ClearSelectedTargetEvent     = "ClearSelectedTargetEvent";
  public static readonly string BattleWillFinishEvent        = "BattleWillFinish";
  public static readonly string ResignDefendersEvent         = "ResignDefendersEvent";
  public static readonly string ChangeAutoModeEvent          = "ChangeAutoModeEvent";
  public static readonly string ChangeAnimationSpeedEvent    = "ChangeAnimationSpeedEvent";
  public static readonly string TriggerRecallEvent           = "TriggerRecallEvent";
  public static readonly string CombatBeginEvent             = "CombatBeginEvent";
  public static readonly string CombatFinishEvent            = "CombatFinishEvent";
  public static readonly string CombatStatusSetEvent         = "CombatStatusSetEvent";
  public static readonly string CombatBeginEncounterEvent    = "CombatBeginEncounterEvent";
  public static readonly string CombatFinishedTransitionEvent = "CombatFinishedTransitionEvent";

  public enum CharactersAffectedType
  {
    None = 0,
    One,
    Two,
    Three,
    Four,
    All,
  }
  /// <summary>
  /// Each member is a separate bit, so roles combine: Hero | Striker is 1 + 16 = 17.
  /// </summary>
  [Flags]
  public enum CombatantType
  {
    Unset   = 0,
    Hero    = 1 << 0,
    Minion  = 1 << 1,
    Controller = 1 << 2,
    Bruiser = 1 << 3,
    Striker = 1 << 4,
  }
  /// <summary>
  /// Single bits again, so a mix such as DamageTypeA | DamageTypeC has the value 5.
  /// </summary>
  [Flags]
  public enum DamageType
  {
    Unset       = 0,
    DamageTypeA = 1 << 0,
    DamageTypeB = 1 << 1,
    DamageTypeC = 1 << 2,
    DamageTypeD = 1 << 3,
  }
  /// <summary>
  /// Not a flags enum: the values run from 0 (Damage) to 8 (Critical) and name one immunity each.
  /// </summary>
  public enum ImmunityType
  {
    Damage      = 0,
    Healing,
    Death,
    Buff,
    Debuff,
    Stun,
    AbilityBlock,
    Enrage,
    Critical,
  }
  /// <summary>
  /// Carries one combatant's id together with the list of status effects to apply to it.
  /// </summary>
  public class SetStatusEffectEventData
  {
    public string                 combatantId;
    public List<IStatusEffect>    statusEffects;
  }

  private RalveRen        _app;
  private BattleModel   _battleModel;
  private IBattleSim    _sim;
  private IBattleView   _view;
  /// <summary>
  /// Number of choreography sequences currently playing: it rises on each begin event and falls on
  /// each complete event.
  /// </summary>
  private int           _numActiveChoroes;
  /// <summary>
  /// While true, OnUpdate replays no moves. It is set on encounter begin and cleared only by
  /// CombatFinishedTransitionEvent.
  /// </summary>
  private bool          _waitingForCombatTransitionToFinish;
  /// <summary>
  /// The manager's own instance, built in StartNewBattle and torn down in TeardownBattle; the
  /// caller's instance is never stored here.
  /// </summary>
  private BattleInstance _currentBattleInstance;

  public BattleModel  BattleModel
  {
    get { return _battleModel; }
  }
  public IBattleSim   Sim
  {
    get { return _sim; }
  }
  public IBattleView  View
  {
    get { return _view; }
  }
  public int            ActiveChoreos
  {
    get { return _numActiveChoroes; }
  }

  public BattleManager() 
  {
  }
  public void           Setup(RalveRen app)
  {
    _app = app;
    _battleModel = new BattleModel();
    _battleModel.Setup(_app);
    EventManager eventManager = _app.GetEventManager();
    eventManager.AddListener(this, OutpostManager.BattleFinishedEventName);
    eventManager.AddListener(this, ChoreographySequencer.SequenceBeginEventName);
    eventManager.AddListener(this, ChoreographySequencer.SequenceCompleteEventName);
    eventManager.AddListener(this, TriggerRecallEvent);
    eventManager.AddListener(this, CombatFinishedTransitionEvent);
    eventManager.AddListener(this, CombatBeginEncounterEvent);
    eventManager.AddListener(this, CombatCancelEventName);
    _numActiveChoroes = 0;
    // Starts true, so no move is replayed until a combat transition has finished.
    _waitingForCombatTransitionToFinish = true;
  }
  /// <summary>
  /// The battle is torn down first because TeardownBattle still needs _app, which is cleared at the
  /// end of this method.
  /// </summary>
  public void     Teardown()
  {
    TeardownBattle();

    if (_battleModel != null)
    {
      _battleModel.Teardown();
      _battleModel = null;
    }
    if (_app != null)
    {
      EventManager eventManager = _app.GetEventManager();
      eventManager.DetachListener(this, OutpostManager.BattleFinishedEventName);
      eventManager.DetachListener(this, ChoreographySequencer.SequenceBeginEventName);
      eventManager.DetachListener(this, ChoreographySequencer.SequenceCompleteEventName);
      eventManager.DetachListener(this, TriggerRecallEvent);
      eventManager.DetachListener(this, CombatFinishedTransitionEvent);
      eventManager.DetachListener(this, CombatBeginEncounterEvent);
      eventManager.DetachListener(this, CombatCancelEventName);
      _app = null;
    }
  }
  /// <summary>
  /// Dispatches on the event name alone and returns false for every event.
  /// </summary>
  public bool   HandleEvent(IEvent evt)
  {
    string evtName = evt.GetName();
    if (evtName == CombatBeginEncounterEvent)
    {
      _waitingForCombatTransitionToFinish = true;
    }
    else if (evtName == CombatFinishedTransitionEvent)
    {
      _waitingForCombatTransitionToFinish = false;
    }
    else if (evtName == OutpostManager.BattleFinishedEventName)
    {
      OnBattleFinished();
    }
    else if (evtName == ChoreographySequencer.SequenceCompleteEventName)
    {
      DebugUtils.Assert(_numActiveChoroes > 0, "Poping below zero choreographies!");
      _numActiveChoroes--;
      // InputDesired turns true only when the count gets back to zero. For example, two begins and
      // one complete leave a count of 1, so it stays false.
      _battleModel.InputDesired = _numActiveChoroes == 0;
    }
    else if (evtName == ChoreographySequencer.SequenceBeginEventName)
    {
      _numActiveChoroes++;
      // After an increment from zero or more, the count is at least 1, so a begin event always
      // turns InputDesired off.
      _battleModel.InputDesired = _numActiveChoroes == 0;
    }
    else if (evtName == TriggerRecallEvent)
    {
      TriggerRecall();
    }
    else if (evtName == CombatCancelEventName)
    {
      // Cancelling drops the model as well. OnUpdate then skips all model work, because it checks
      // _battleModel for null.
      TeardownBattle();
      if (_battleModel != null)
      {
        _battleModel.Teardown();
        _battleModel = null;
      }
    }
    return false;
  }
  public void     TriggerRecall()
  {
    // Forwards to the sim, so it needs a battle started by StartNewBattle and not yet torn down.
    _sim.OnRecall();
  }

  /// <summary>
  /// The new() constraints let each battle get fresh sim and view objects of the requested types.
  /// </summary>
  public void     StartNewBattle<ViewType, SimType>(BattleInstance battleInstance, List<string> attackerMoves, List<string> defenderMoves)
    where ViewType : IBattleView, new()
    where SimType : IBattleSim, new()
  {
    // Check for null BattleInstance
    if (battleInstance == null)
    {
      throw new System.ArgumentNullException("Battle Instance was null in StartNewBattle call");
    }
    // Auto play comes from player prefs only for non-PVP battles; a PVP battle never auto plays.
    bool autoPlay = (battleInstance.IsPVP == false) ? _battleModel.GetPlayerPrefsAutoPlay() : false;
    
    // Cleanup before starting a new battle
    TeardownBattle();

    CharacterControllerType attackerController = battleInstance.AttackerController;
    CharacterControllerType defenderController = battleInstance.DefenderController;
    // Auto play swaps only the attacker's controller for the player AI; the defender keeps the
    // controller from the instance.
    if (autoPlay)
    {
      attackerController = CharacterControllerType.PlayerAICharacterController;
    }

    // The instance is rebuilt from battleInstance.Save() with the controllers chosen above.
    // IsFakeBattle is set by hand afterwards.
    _currentBattleInstance = new BattleInstance();
    _currentBattleInstance.Load(battleInstance.Save(), _battleModel.ProgressionDataManager, _battleModel.AssetManager, _battleModel.ProtoDB,
                                _battleModel.GlobalConfig, _battleModel.CharacterAttributeIndex, attackerController, defenderController);
    _currentBattleInstance.IsFakeBattle = battleInstance.IsFakeBattle;
    _battleModel.OnStartBattle(_currentBattleInstance, autoPlay);
    // Counters are reset because the teardown above does not reset them.
    _numActiveChoroes = 0;
    _waitingForCombatTransitionToFinish = true;
    _sim = new SimType();
    _view = new ViewType();
    // The sim is set up before the view, and both receive the same model.
    _sim.Setup(_app, _currentBattleInstance, attackerMoves, defenderMoves, _battleModel);
    _view.Setup(_app, _battleModel);

    // One HeroPerformersUC is shared by every spawner set up in the loop below.
    HeroPerformersUC heroPerformers = new HeroPerformersUC();
    heroPerformers.Setup(_battleModel);

    // Throws when OnStartBattle has left the model without encounter nodes or without a selected
    // layout. In both cases the sim and view are already set up.
    if (_battleModel.EncounterNodes == null)
      throw new System.NullReferenceException("Battle model has invalid encounter nodes for battle " + battleInstance.ScriptedBattle);
    TacticalEncounterLayout encounterLayout = _battleModel.EncounterNodes.SelectedLayout;
    if (encounterLayout == null)
      throw new System.NullReferenceException("Tactical Encounter was found to be null for battle " + battleInstance.ScriptedBattle);

    QualitySettingsManager qualitySettingsManager = _app.GetQualitySettingsManager();

    VFXManager VFXManager = _app.GetVFXManager();
    VFXManager.SetGroundPoint(encounterLayout.GetBattleCenter());

    // A missing spawner throws partway through, after earlier nodes have already been set up.
    for (int i = 0; i < encounterLayout.NumEncounterNodes; ++i)
    {
      TacticalPerformerSpawner spawner = encounterLayout.GetNodeSpawner(i);
      if (spawner == null)
        throw new System.NullReferenceException("Spawner requested by battle " + battleInstance.ScriptedBattle + " with node " + i + " Could not be found");
      spawner.Setup(heroPerformers, qualitySettingsManager);
    }

    _app.GetEventManager().TriggerEvent(new ObjectEvent(BattleManager.CombatBeginEvent, null));
    // Broadcasts the saved animation speed right after the combat begin event.
    _app.GetEventManager().TriggerEvent(new ObjectEvent(BattleManager.ChangeAnimationSpeedEvent, _battleModel.GetPlayerPrefsAnimationSpeed()));

    // Tracking runs only for battles with a non-empty ScriptedBattle. Mathf.RoundToInt sends
    // halves to the even integer, so a speed of 2.5 is reported as 2.
    if ( !string.IsNullOrEmpty(battleInstance.ScriptedBattle) )
    {
      _app.GetTrackingManager().StartedBattle(
        battleInstance,
        _battleModel.CachedTrackingAIState,
        Mathf.RoundToInt(_battleModel.GetPlayerPrefsAnimationSpeed()));

      _app.GetTrackingManager().CurrencySpentForBattle(battleInstance);
    }
  }
  /// <summary>
  /// Called on the outpost's battle finished event. BattleWillFinish is queued, while CombatFinish
  /// is triggered at once, before the model is told the battle finished and the battle is torn
  /// down.
  /// </summary>
  public void     OnBattleFinished()
  {
    VFXManager VFXManager = _app.GetVFXManager();
    VFXManager.ResetGroundPoint();

    EventManager eventManager = _app.GetEventManager();
    eventManager.QueueEvent(new ObjectEvent(BattleManager.BattleWillFinishEvent, null));
    eventManager.TriggerEvent(new ObjectEvent(CombatFinishEvent, null));

    _battleModel.OnFinishBattle();
    TeardownBattle();
  }
  /// <summary>
  /// Tears down the spawners of the selected layout, then the sim, view and instance, each nulled
  /// after its teardown. A second call therefore repeats only the spawner teardown and the loader
  /// reset.
  /// </summary>
  public void     TeardownBattle()
  {
    if (_battleModel != null && _battleModel.EncounterNodes != null)
    {
      TacticalEncounterLayout encounterLayout = _battleModel.EncounterNodes.SelectedLayout;
      for (int i = 0, encounterLayoutCount = encounterLayout.NumEncounterNodes; i < encounterLayoutCount; i++)
      {
        TacticalPerformerSpawner spawner = encounterLayout.GetNodeSpawner(i);
        spawner.Teardown();
      }
    }

    if (_sim != null)
    {
      _sim.Teardown();
      _sim = null;
    }
    if (_view != null)
    {
      _view.Teardown();
      _view = null;
    }
    if (_currentBattleInstance != null)
    {
      _currentBattleInstance.Teardown();
      _currentBattleInstance = null;
    }
    
    // Needs _app to be set even when there is no battle to tear down.
    _app.GetDynamicAnimationLoader().ReleaseAndReset();
  }
  /// <summary>
  /// Each frame updates the model first, then possibly replays one move, then updates the sim and,
  /// during choreography, the view.
  /// </summary>
  public void     OnUpdate()
  {
    if (_battleModel != null)
    {
      _battleModel.Update();

      // At most one queued move is replayed per call, and only after the transition has finished,
      // while the model accepts input and the view reports it can execute a move.
      if (!_waitingForCombatTransitionToFinish && !_battleModel.IsMoveHistoryEmpty && _battleModel.AcceptingInput && _view.CanExecuteMove())
      {
        MoveHistory move = _battleModel.PopMoveHistory();
        _view.ExecuteMove(move);
      }
    }
    if (_sim != null)
    {
      _sim.Update();
    }
    // The view is updated only while at least one choreography sequence is running.
    if (_numActiveChoroes > 0 && _view != null)
    {
      _view.Update();
    }
  }
}
