/*
 * Runs one combatant's turn in battle. Setup creates the decision object, Start binds a combatant
 * and drops recalled targets, Update is polled until IsOver, and End applies the speed cost and
 * unbinds. Update ends the turn early when the combatant cannot act, and it waits across calls
 * until a decision is made. Once decided, it executes the decision and queues the resulting move
 * history on the battle model. Teardown releases the decision, so Setup must run again before the
 * instance is reused.
 */
using Json;
using System.Collections.Generic;
using UnityEngine;

public class TurnInstance
{
    public class ExecutionData
    {
        public List<CombatantInstance> affectedTargets = new List<CombatantInstance>();

        public ExecutionData()
        {
            affectedTargets = new List<CombatantInstance>();
        }

        public ExecutionData(List<CombatantInstance> affectedTargets_)
        {
            affectedTargets = affectedTargets_;
        }
    }

    private List<CombatantInstance> _potentialTargets;
    private CombatantInstance _combatant = null;
    public CombatantInstance Combatant
    {
        get
        {
            return _combatant;
        }
    }
    private CharacterControllerDecision _decision;
    public CharacterControllerDecision Decision
    {
        get
        {
            return _decision;
        }
    }
    /// <summary>
    /// Once true, it stays true across Update calls, so TryMakeDecision is not called again until
    /// Start resets it.
    /// </summary>
    public bool _decisionMade = false;
    private bool _turnOver = false;

    //This is used in the Combat Editor only.
    private List<MoveHistory> _editorTurnMoveHistory;
    public List<MoveHistory> GetEditorTurnMoveHisory { get { return _editorTurnMoveHistory; } }

    private MoveHistory _history;
    public MoveHistory History
    {
        get
        {
            return _history;
        }
    }

    public TurnInstance()
    {

    }

    public bool IsOver()
    {
        return _turnOver;
    }

    /// <summary>
    /// Set by Start or CopyTurnInstance, and cleared by End and Teardown.
    /// </summary>
    public bool Initialized
    {
        get
        {
            return (null != _combatant);
        }
    }

    public void Setup()
    {
        _decision = new CharacterControllerDecision();
    }

    public void Teardown()
    {
        _potentialTargets = null;

        _decision.Teardown();
        _decision = null;

        _combatant = null;
    }

    /// <summary>
    /// Copies the combatant, chosen move, priority target and decided flag, but not the targets,
    /// history or turn-over flag. It writes into the existing _decision, so Setup must have run on
    /// this instance. It then snapshots the editor move history and clears it on the battle model.
    /// </summary>
    public void CopyTurnInstance(TurnInstance source, BattleModel battleModel)
    {
        _combatant = source._combatant;
        _decision.Move = source._decision.Move;
        _decision.PriorityTarget = source._decision.PriorityTarget;
        _decisionMade = source._decisionMade;

        _editorTurnMoveHistory = new List<MoveHistory>();
        for (int i = 0; i < battleModel.GetEditorMoveHistory.Count; ++i)
        {
            _editorTurnMoveHistory.Add(battleModel.GetEditorMoveHistory[i]);
        }
        battleModel.ClearEditorTurnHistory();
    }

    /// <summary>
    /// Resets the turn state and drops recalled targets. It then runs the BeginTurn and Selected
    /// move updates for the combatant, and only after them fires the begins-turn event.
    /// </summary>
    public void Start(CombatantInstance combatantInstance, BattleModel battleModel, List<CombatantInstance> potentialTargets, ProtoDBManager protoDB)
    {
        _combatant = combatantInstance;
        _decision.Setup();
        _potentialTargets = null;
        _decisionMade = false;
        _turnOver = false;

        _potentialTargets = potentialTargets.FindAll(x => !x.IsRecalled);

        battleModel.CallMoveUpdate(MoveExecutionType.BeginTurn, _combatant);
        battleModel.CallMoveUpdate(MoveExecutionType.Selected, _combatant);

        battleModel.EventManager.TriggerEvent(new ObjectEvent(BattleManager.CombatantBeginsTurnEventName, _combatant));

        battleModel.ChoreographyForceInputDesired = false;
    }

    public void Update(BattleModel battleModel, GlobalConfigManager globalConfig, ProtoDBManager protoDB)
    {
        DebugUtils.Assert(null != _combatant, "TurnInstance::Update - Combatant is null!");

        //if they cant act for some reason end it
        if (!_combatant.CanAct(_potentialTargets))
        {
            _turnOver = true;
            return;
        }

        if (!_decisionMade)
        {
            // TryMakeDecision fills _decision by ref; false means there is no decision yet, and
            // the next Update tries again.
            _decisionMade = Combatant.TryMakeDecision(globalConfig, battleModel, _potentialTargets, ref _decision);
            if (!_decisionMade)
                return;
        }

        if (!_decision.Skip)
        {
            // The history list is borrowed from CombatUtils and returned right after execution.
            List<MoveHistory> historyList = CombatUtils.GetMoveHistoryList();
            battleModel.GetMovesHistory(historyList);
            _history = _decision.ExecuteDecision(Combatant, _potentialTargets, historyList);
            CombatUtils.PutMoveHistoryList(historyList);

            if (null != _history)
            {
                battleModel.QueueMoveHistory(_history);

                _turnOver = true;   //bail out of the current turn
            }
            else
            {
                // A null history is logged with the move's choreography id and the decision is
                // torn down; the turn ends either way.
                Debug.LogWarning("History was null for choreographyID: " + _decision.Move.ChoreographyId);
                _decision.Teardown();
                _turnOver = true;
            }
        }
    }

    //this is a callback from the choreographies to specify what to do next (AND to the AI controller to let them know their decision)
    public void PassDecisionToController(string abilityID, string priorityTargetID)
    {
        if (null != _combatant)
            _combatant.Controller.MakeDecision(_combatant, abilityID, priorityTargetID);
    }

    /// <summary>
    /// Only the acting combatant, if it appears among the potential targets, loses speed equal to
    /// its own MaxSpeed; if it is absent from that list, it is not charged. Start must have set
    /// _potentialTargets before this runs.
    /// </summary>
    public void End()
    {
        for (int i = 0; i < _potentialTargets.Count; ++i)
        {
            CombatantInstance attacker = _potentialTargets[i];

            if (attacker == Combatant)
                attacker.DecrementSpeed(Combatant.MaxSpeed);
        }

        _combatant = null;

        _history = null;
    }
}
