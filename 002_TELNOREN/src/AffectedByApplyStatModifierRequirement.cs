/*
 * Decides whether the targets of the current move execution were affected by an ability that
 * applies a stat modifier for a given HeroStat, searching the move history held in the execution
 * info, and builds itself from JSON. MeetsRequirement gathers and filters targets, turns
 * MinCombatantsToPass into a required number, and counts the targets found in the history. Move
 * entries are filtered by execution type, and optionally by the move's own execution type. Ability
 * entries must be an ApplyModifierAbility whose Modifier is a StatModifier for the configured
 * stat. Execution entries are then matched on an exact result and the target id.
 */
using System.Collections.Generic;
using Json;

public class AffectedByApplyStatModifierRequirement : Requirement
{
    public new const string TypeID = "AffectedByApplyStatModifierRequirement";

    [Parsable("TargetType")]
    [CombatAbilityToolEditableFieldAttribute("Target Type", "")]
    private CombatAbility.AbilityTargetType _targetType;

    [Parsable("TargetStatus")]
    [CombatAbilityToolEditableFieldAttribute("Target Status", "")]
    private CombatAbility.TargetStatusType _targetStatus;

    [Parsable("Stat")]
    [CombatAbilityToolEditableFieldAttribute("Stat", "")]
    private HeroStat _stat;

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

    public HeroStat Stat
    {
        get { return _stat; }
        set { _stat = value; }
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
            // Example: two targets survive the filter. With All, both must be affected. Any other
            // value is cast directly to its integer and compared with the number of affected
            // targets.
            int minCombatantsToPass = MinCombatantsToPass == BattleManager.CharactersAffectedType.All
                ? combatantList.Count
                : (int) _minCombatantsToPass;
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
        _stat = Converter.AsEnum<HeroStat>(json["Stat"]);
        _abilityResult = Converter.AsEnum<AbilityExecutionResultType>(json["AbilityResult"]);
        _executionType = Converter.AsEnum<MoveExecutionType>(json["ExecutionType"]);
        _checkMoveExecType = json["CheckMoveExecType"].AsBoolean;
        _moveExecutionType = Converter.AsEnum<MoveExecutionType>(json["MoveExecutionType"]);
        _minCombatantsToPass = Converter.AsEnum<BattleManager.CharactersAffectedType>(json["MinCombatantsToPass"]);
    }

    protected override string OnValidate()
    {
        // No check is made here, so validation of this requirement always reports nothing.
        return string.Empty;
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
            bool affected = WasAffectedByApplyStatModifier(combatant, history);
            soFar += affected ? 1 : 0;
        }

        return soFar >= minCombatantsToPass;
    }

    private bool WasAffectedByApplyStatModifier(CombatantInstance combatant, List<MoveHistory> history)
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
            if (passMoveExecCheck && WasAffectedByApplyStatModifier(combatant, moveHistory.abilityHistoryList))
            {
                return true;
            }
        }

        return false;
    }

    private bool WasAffectedByApplyStatModifier(CombatantInstance combatant, List<AbilityHistory> history)
    {
        for (int i = 0, count = history.Count; i < count; i++)
        {
            AbilityHistory abHistory = history[i];
            ApplyModifierAbility applyModAbility = abHistory.ability as ApplyModifierAbility;
            // Two type checks narrow the entry. First, abilities that do not apply a modifier are
            // skipped. Next, modifiers that are not StatModifier instances are skipped.
            if (applyModAbility == null) continue;
            
            StatModifier statModifier = applyModAbility.Modifier as StatModifier;
            if (statModifier == null) continue;
            
            // The stat is compared before the executions are scanned, so entries for other stats
            // never reach the result and target check.
            if (statModifier.Stat == _stat && WasAffectedByAbility(combatant, abHistory.executionList))
            {
                return true;
            }
        }

        return false;
    }

    private bool WasAffectedByAbility(CombatantInstance combatant, List<ExecutionHistory> history)
    {
        for (int i = 0, count = history.Count; i < count; i++)
        {
            ExecutionHistory execHistory = history[i];
            // The result must equal the configured one exactly, so a wanted Hit does not match a
            // CriticalHit here.
            if (execHistory.executionResult == _abilityResult && execHistory.targetId.Equals(combatant.Id))
            {
                return true;
            }
        }

        return false;
    }
}
