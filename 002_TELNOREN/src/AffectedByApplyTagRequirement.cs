/*
 * Decides whether a move's targets were hit by an earlier application of a given status-effect
 * tag, by walking the execution history carried in MoveExecutionInfo. MeetsRequirement collects
 * the targets, filters them by alive status, works out how many must pass, and then checks each
 * target through three nested scans. The first scan is over move histories of the configured
 * execution type, optionally also matched on the move's own execution type. The second is over
 * ability histories whose modifier or applied move carries the tag, and the third over execution
 * entries aimed at that target with the configured result.
 */
using System.Collections.Generic;
using System;

public class AffectedByApplyTagRequirement : Requirement
{
    public const string TypeID = "AffectedByApplyTagRequirement";

    [Json.Parsable("TargetType")]
    [CombatAbilityToolEditableField("Target Type", "")]
    private CombatAbility.AbilityTargetType _targetType;

    [Json.Parsable("TargetStatus")]
    [CombatAbilityToolEditableField("Target Status", "")]
    private CombatAbility.TargetStatusType _targetStatus;

    [Json.Parsable("Tag")]
    [CombatAbilityToolEditableField("Tag", "")]
    private CombatAbility.StatusEffectTagType _tag;

    [CombatAbilityToolEditableField("Ability Result Type", "")]
    [Json.Parsable("AbilityResult")]
    private AbilityExecutionResultType _abilityResult;

    /// <summary>
    /// Matched against each MoveHistory.executionType, so only history entries of that kind are
    /// searched; OnSetup defaults it to Selected.
    /// </summary>
    [CombatAbilityToolEditableField("Affected During", "")]
    [Json.Parsable("ExecutionType")]
    private MoveExecutionType _executionType;

    /// <summary>
    /// When true, a history entry also has to come from a move whose model ExecutionType equals
    /// _moveExecutionType; when false, _moveExecutionType is ignored.
    /// </summary>
    [Json.Parsable("CheckMoveExecType")]
    [CombatAbilityToolEditableField("Check Move Execution Type", "")]
    private bool _checkMoveExecType;

    [CombatAbilityToolEditableField("Move Execution Type", "")]
    [Json.Parsable("MoveExecutionType")]
    private MoveExecutionType _moveExecutionType;

    /// <summary>
    /// The member All means every remaining target must pass; any other member is cast to int and
    /// used directly as the number of targets that must pass.
    /// </summary>
    [Json.Parsable("MinCombatantsToPass")]
    [CombatAbilityToolEditableField("Min Combatants To Pass", "")]
    private BattleManager.CharactersAffectedType _minCombatantsToPass;

    public CombatAbility.AbilityTargetType TargetType { get { return _targetType; } set { _targetType = value; } }
    public CombatAbility.TargetStatusType TargetStatus { get { return _targetStatus; } set { _targetStatus = value; } }
    public CombatAbility.StatusEffectTagType Tag { get { return _tag; } set { _tag = value; } }

    public AbilityExecutionResultType AbilityResult { get { return _abilityResult; } set { _abilityResult = value; } }
    public MoveExecutionType ExecutionType { get { return _executionType; } set { _executionType = value; } }
    public bool CheckMoveExecType { get { return _checkMoveExecType; } set { _checkMoveExecType = value; } }
    public MoveExecutionType MoveExecutionType { get { return _moveExecutionType; } set { _moveExecutionType = value; } }

    public BattleManager.CharactersAffectedType MinCombatantsToPass { get { return _minCombatantsToPass; } set { _minCombatantsToPass = value; } }

    public AffectedByApplyTagRequirement()
	{
	}

    public override bool MeetsRequirement(MoveExecutionInfo execInfo)
    {
        // Starts true so the requirement passes when CanApply rejects this execution and nothing
        // is checked.
        bool retVal = true;

        if (CanApply(execInfo))
        {
            List<CombatantInstance> combatants = CombatUtils.GetCombatantList();

            // Targets chosen by TargetType go into the borrowed list and are then narrowed by
            // alive status, so targets removed by the filter neither pass nor fail.
            CombatSimHelpers.GetTargetsFromExecInfo(execInfo, TargetType, combatants);
            TargetUtils.FilterTargetsByAliveStatus(TargetStatus, combatants);

            // Example: with All and three targets left after filtering, the threshold is 3; with
            // zero targets it is 0, so an empty target set passes.
            int minCombatantsToPass = (MinCombatantsToPass == BattleManager.CharactersAffectedType.All) ?
                combatants.Count : (int)_minCombatantsToPass;

            retVal = CheckCombatantsForConditionIndividual(combatants, minCombatantsToPass, execInfo.history);

            // The list came from GetCombatantList and is handed back here; no code between the two
            // calls returns early.
            CombatUtils.PutCombatantList(combatants);
        }

        return retVal;
    }

    /// <summary>
    /// Defaults for new instances: only Selected history entries are searched and every target must
    /// pass.
    /// </summary>
    protected override void OnSetup()
    {
        _executionType = MoveExecutionType.Selected;
        _minCombatantsToPass = BattleManager.CharactersAffectedType.All;
    }

    /// <summary>
    /// Every parsed field is read here, replacing the OnSetup defaults.
    /// </summary>
    protected override void OnLoad(Json.Value json)
    {
        _targetType = Json.Converter.AsEnum<CombatAbility.AbilityTargetType>(json["TargetType"]);
        _targetStatus = Json.Converter.AsEnum<CombatAbility.TargetStatusType>(json["TargetStatus"]);
        _tag = Json.Converter.AsEnum<CombatAbility.StatusEffectTagType>(json["Tag"]);
        _abilityResult = Json.Converter.AsEnum<AbilityExecutionResultType>(json["AbilityResult"]);
        _executionType = Json.Converter.AsEnum<MoveExecutionType>(json["ExecutionType"]);
        _checkMoveExecType = json["CheckMoveExecType"].AsBoolean;
        _moveExecutionType = Json.Converter.AsEnum<MoveExecutionType>(json["MoveExecutionType"]);
        _minCombatantsToPass = Json.Converter.AsEnum<BattleManager.CharactersAffectedType>(json["MinCombatantsToPass"]);
    }

    /// <summary>
    /// No field is checked, so no configuration problem is ever reported.
    /// </summary>
    protected override string OnValidate()
    {
        return string.Empty;
    }

    /// <summary>
    /// Counts the targets for which a match is found in the shared history and compares that count
    /// with the threshold; every target is scanned even after the threshold is reached.
    /// </summary>
    private bool CheckCombatantsForConditionIndividual(List<CombatantInstance> combatants, int minCombatantsToPass, List<MoveHistory> history)
    {
        int count = 0;
        for (int i = 0, iend = combatants.Count; i < iend; i++)
        {
            CombatantInstance combatant = combatants[i];
            bool result = WasAffectedByApplyTag(combatant, history);
            count += result ? 1 : 0;
        }
        return count >= minCombatantsToPass;
    }

    /// <summary>
    /// A null history means nothing was affected; the first qualifying move entry that contains a
    /// match ends the search with true.
    /// </summary>
    private bool WasAffectedByApplyTag(CombatantInstance combatant, List<MoveHistory> history)
    {
        if (history != null)
        {
            for (int i = 0, iend = history.Count; i < iend; i++)
            {
                MoveHistory moveHistory = history[i];
                if (moveHistory.executionType == _executionType)
                {
                    MoveModel model = moveHistory.move;
                    // Without _checkMoveExecType every entry of the right execution type
                    // qualifies, whatever its move's ExecutionType.
                    bool check = _checkMoveExecType ? _moveExecutionType == model.ExecutionType : true;
                    if (check && WasAffectedByApplyTag(combatant, moveHistory.abilityHistoryList))
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Looks at each ability that ran in one move; only ApplyModifierAbility and
    /// ApplyMoveCombatAbility entries can match, and every other ability type is passed over.
    /// </summary>
    private bool WasAffectedByApplyTag(CombatantInstance combatant, List<AbilityHistory> history)
    {
        for (int i = 0, iend = history.Count; i < iend; i++)
        {
            AbilityHistory abilityHistory = history[i];
            ApplyModifierAbility applyModifier = abilityHistory.ability as ApplyModifierAbility;
            ApplyMoveCombatAbility applyMove = abilityHistory.ability as ApplyMoveCombatAbility;
            if (applyModifier != null)
            {
                Modifier modifier = applyModifier.Modifier;
                if (modifier.Tag == _tag && WasAffectedByAbility(combatant, abilityHistory.executionList))
                {
                    return true;
                }
            }
            else if (applyMove != null)
            {
                string moveId = applyMove.MoveId;
                // The applied move is resolved by id through the checked combatant's own cache,
                // and its StatusEffectTag is compared with the configured tag.
                MoveInstance move = combatant.LoadMoveFromCache(moveId);
                if (move.StatusEffectTag == _tag && WasAffectedByAbility(combatant, abilityHistory.executionList))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// True when any execution entry has the configured result and targeted this combatant,
    /// compared by Id.
    /// </summary>
    private bool WasAffectedByAbility(CombatantInstance combatant, List<ExecutionHistory> history)
    {
        for (int i = 0, iend = history.Count; i < iend; i++)
        {
            ExecutionHistory executionHistory = history[i];
            if (executionHistory.executionResult == _abilityResult &&
                executionHistory.targetId.Equals(combatant.Id))
            {
                return true;
            }
        }
        return false;
    }
}
