/*
 * Decides whether the targets of the current move execution were affected by an ability that
 * applies a given modifier type, searching the move history held in the execution info, and builds
 * itself from JSON. MeetsRequirement gathers and filters targets, turns MinCombatantsToPass into a
 * required number, and counts the targets found in the history. The WasAffectedByApplyModifier
 * overloads search in three levels. Move entries are filtered by execution type, and optionally by
 * the move's own execution type. Ability entries are kept only for ApplyModifierAbility instances
 * whose Modifier.Type matches, and execution entries are matched on an exact result and the target
 * id. OnValidate rejects an empty modifier type.
 */
using System.Collections.Generic;
using Json;
using System.Text;

public class AffectedByApplyModifierRequirement : Requirement
{
    public new const string TypeID = "AffectedByApplyModifierRequirement";

    [Parsable("TargetType")]
    [CombatAbilityToolEditableFieldAttribute("Target Type", "")]
    private CombatAbility.AbilityTargetType _targetType;

    [Parsable("TargetStatus")]
    [CombatAbilityToolEditableFieldAttribute("Target Status", "")]
    private CombatAbility.TargetStatusType _targetStatus;

    [Parsable("ModifierType")]
    [CombatAbilityToolEditableFieldAttribute("Modifier Type", "")]
    [CombatAbilityToolTypeFieldAttribute(typeof(Modifier), true, false)]
    private string _modifierType;

    [Parsable("AbilityResult")]
    [CombatAbilityToolEditableFieldAttribute("Ability Result Type", "")]
    private AbilityExecutionResultType _abilityResult;

    /// <summary>
    /// Only move history entries whose executionType equals this value are searched; OnSetup sets
    /// it to Selected by default.
    /// </summary>
    [Parsable("ExecutionType")]
    [CombatAbilityToolEditableFieldAttribute("Affected During", "")]
    private MoveExecutionType _executionType;

    /// <summary>
    /// When this is false, the move's own ExecutionType is ignored, and _moveExecutionType has no
    /// effect on the search.
    /// </summary>
    [Parsable("CheckMoveExecType")]
    [CombatAbilityToolEditableFieldAttribute("Check Move Execution Type", "")]
    private bool _checkMoveExecType;

    [Parsable("MoveExecutionType")]
    [CombatAbilityToolEditableFieldAttribute("Move Execution Type", "")]
    private MoveExecutionType _moveExecutionType;

    /// <summary>
    /// All means every filtered target must be affected; any other value is used as a required
    /// count through its underlying integer.
    /// </summary>
    [Parsable("MinCombatantsToPass")]
    [CombatAbilityToolEditableFieldAttribute("Min Combatants To Pass", "")]
    private BattleManager.CharactersAffectedType _minCombatantsToPass;

    public CombatAbility.AbilityTargetType TargetType
    {
        get { return _targetType; }
        set { _targetType = value; }
    }

    public CombatAbility.TargetStatusType TargetStatus
    {
        get { return _targetStatus; }
        set { _targetStatus = value; }
    }

    public string ModifierType {
        get { return _modifierType; }
        set { _modifierType = value; }
    }

    public AbilityExecutionResultType AbilityResult
    {
        get { return _abilityResult; }
        set { _abilityResult = value; }
    }

    public MoveExecutionType ExecutionType
    {
        get { return _executionType; }
        set { _executionType = value; }
    }

    public bool CheckMoveExecType
    {
        get { return _checkMoveExecType; }
        set { _checkMoveExecType = value; }
    }

    public MoveExecutionType MoveExecutionType
    {
        get { return _moveExecutionType; }
        set { _moveExecutionType = value; }
    }

    public BattleManager.CharactersAffectedType MinCombatantsToPass
    {
        get { return _minCombatantsToPass; }
        set { _minCombatantsToPass = value; }
    }

    public override bool MeetsRequirement(MoveExecutionInfo execInfo)
    {
        bool meetsRequirement = true;

        // When CanApply fails, the requirement counts as met.
        if (CanApply(execInfo))
        {
            // The list taken here is handed back with PutCombatantList after the check; a return
            // added between the two would skip that hand-back.
            List<CombatantInstance> combatantList = CombatUtils.GetCombatantList();
            CombatSimHelpers.GetTargetsFromExecInfo(execInfo, TargetType, combatantList);
            TargetUtils.FilterTargetsByAliveStatus(TargetStatus, combatantList);
            // Example: four targets survive the filter. With All, 4 are required. Any other value
            // is cast directly to its integer, and that many affected targets are enough.
            int minCombatantsToPass = MinCombatantsToPass == BattleManager.CharactersAffectedType.All
                ? combatantList.Count
                : (int)_minCombatantsToPass;
            meetsRequirement = CheckCombatantsForConditionIndividual(combatantList, minCombatantsToPass, execInfo.history);
            CombatUtils.PutCombatantList(combatantList);
        }

        return meetsRequirement;
    }

    protected override void OnSetup()
    {
        _executionType = MoveExecutionType.Selected;
        // These defaults hold until OnLoad replaces them with values from JSON.
        _minCombatantsToPass = BattleManager.CharactersAffectedType.All;
    }

    protected override void OnLoad(Value json)
    {
        _targetType = Converter.AsEnum<CombatAbility.AbilityTargetType>(json["TargetType"]);
        _targetStatus = Converter.AsEnum<CombatAbility.TargetStatusType>(json["TargetStatus"]);
        _modifierType = json["ModifierType"].AsString;
        _abilityResult = Converter.AsEnum<AbilityExecutionResultType>(json["AbilityResult"]);
        _executionType = Converter.AsEnum<MoveExecutionType>(json["ExecutionType"]);
        _checkMoveExecType = json["CheckMoveExecType"].AsBoolean;
        _moveExecutionType = Converter.AsEnum<MoveExecutionType>(json["MoveExecutionType"]);
        _minCombatantsToPass = Converter.AsEnum<BattleManager.CharactersAffectedType>(json["MinCombatantsToPass"]);
    }

    protected override string OnValidate()
    {
        StringBuilder sb = new StringBuilder();

        // Messages are collected one per line; an empty string means the configuration passed.
        if (string.IsNullOrEmpty(_modifierType))
        {
            sb.AppendLine("• Modifier Type field cannot be empty.");
        }
        return sb.ToString();
    }

    /// <summary>
    /// Every combatant is checked, even after the required number has been reached, and the total
    /// affected is compared with that number.
    /// </summary>
    private bool CheckCombatantsForConditionIndividual(List<CombatantInstance> combatants, int minCombatantsToPass,
        List<MoveHistory> history)
    {
        int soFar = 0;
        for (int i = 0, count = combatants.Count; i < count; i++)
        {
            CombatantInstance combatant = combatants[i];
            bool affected = WasAffectedByApplyModifier(combatant, history);
            soFar += affected ? 1 : 0;
        }

        return soFar >= minCombatantsToPass;
    }

    private bool WasAffectedByApplyModifier(CombatantInstance combatant, List<MoveHistory> history)
    {
        // With no history, no combatant counts as affected, so only a required number of zero
        // passes.
        if (history == null) return false;
        for (int i = 0, count = history.Count; i < count; i++)
        {
            MoveHistory moveHistory = history[i];
            if (moveHistory.executionType != _executionType) continue;
            
            MoveModel move = moveHistory.move;
            // The move's own execution type is compared only when CheckMoveExecType is set;
            // otherwise every move entry that passed the executionType filter is searched.
            bool passMoveExecCheck = _checkMoveExecType ? _moveExecutionType == move.ExecutionType : true;

            if (passMoveExecCheck && WasAffectedByApplyModifier(combatant, moveHistory.abilityHistoryList))
            {
                return true;
            }
        }

        return false;
    }

    private bool WasAffectedByApplyModifier(CombatantInstance combatant, List<AbilityHistory> history)
    {
        for (int i = 0, count = history.Count; i < count; i++)
        {
            AbilityHistory abHistory = history[i];
            // Abilities of any other class are skipped, so only abilities that apply a modifier
            // can make a combatant count as affected.
            ApplyModifierAbility applyModAbility = abHistory.ability as ApplyModifierAbility;
            if (applyModAbility != null)
            {
                Modifier modifier = applyModAbility.Modifier;
                // The string comparison is by value and exact, so the configured type must match
                // Modifier.Type character for character.
                if (modifier.Type != _modifierType) continue;
                
                if (WasAffectedByApplyModifier(combatant, abHistory.executionList))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// This is the deepest level: an execution counts only if its target is this combatant's Id and
    /// its result matches.
    /// </summary>
    private bool WasAffectedByApplyModifier(CombatantInstance combatant, List<ExecutionHistory> history)
    {
        for (int i = 0, count = history.Count; i < count; i++)
        {
            ExecutionHistory execHistory = history[i];
            // Unlike AffectedByAbilityRequirement, the result must equal the configured one
            // exactly, so a wanted Hit does not match a CriticalHit here.
            if (execHistory.executionResult == _abilityResult && execHistory.targetId.Equals(combatant.Id))
            {
                return true;
            }
        }

        return false;
    }
}
