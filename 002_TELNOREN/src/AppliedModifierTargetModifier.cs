/*
 * Keeps only those candidate combatants that, as the actor of a recorded move, applied a modifier
 * of a configured type to a member of a configured group with a configured execution result.
 * FilterTargets first resolves the group from the execution info through CombatSimHelpers using
 * TargetType. FindCharactersThatAffectedGroup then scans the move history, filtered by the
 * recorded execution phase and optionally by the move model's own execution type. For each such
 * move, ActorAffectedTarget checks the move's ability records. The matched actors replace the
 * contents of the candidate list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using static CombatAbility;
using Json;
public class AppliedModifierTargetModifier : Modifier, ITargetModifier
{
    public const string TypeID = "AppliedModifierTargetModifier";

    [Json.Parsable("TargetType")]
    [CombatAbilityToolEditableField("Affected Target", "")]
    private AbilityTargetType _targetType;
    public AbilityTargetType TargetType
    {
        get
        {
            return _targetType;
        }
        set
        {
            _targetType = value;
        }
    }

    /// <summary>
    /// Compared against each applied modifier's Type with string ==, which is an exact,
    /// case-sensitive match.
    /// </summary>
    [CombatAbilityToolTypeField(typeof(Modifier), true, false)]
    [Json.Parsable("ModifierType")][CombatAbilityToolEditableField("Applied Modifier Type", "")]
    private string _modifierType;
    public string ModifierType
    {
        get
        {
            return _modifierType;
        }
        set
        {
            _modifierType = value;
        }
    }

    [CombatAbilityToolEditableField("Ability Result Type", "")]
    [Json.Parsable("AbilityResult")]
    private AbilityExecutionResultType _abilityResult;
    public AbilityExecutionResultType AbilityResult
    {
        get
        {
            return _abilityResult;
        }
        set
        {
            _abilityResult = value;
        }
    }

    [CombatAbilityToolEditableField("Affected During", "")]
    [Json.Parsable("ExecutionType")]
    private MoveExecutionType _executionType;
    public MoveExecutionType ExecutionType
    {
        get
        {
            return _executionType;
        }
        set
        {
            _executionType = value;
        }
    }

    /// <summary>
    /// When false, MoveExecutionType is ignored and moves of any model execution type pass.
    /// </summary>
    [Json.Parsable("CheckMoveExecType")]
    [CombatAbilityToolEditableField("Check Move Execution Type", "")]
    private bool _checkMoveExecType;
    public bool CheckMoveExecType
    {
        get
        {
            return _checkMoveExecType;
        }
        set
        {
            _checkMoveExecType = value;
        }
    }

    [Json.Parsable("MoveExecutionType")]
    [CombatAbilityToolEditableField("Move Execution Type", "")]
    private MoveExecutionType _moveExecutionType;
    public MoveExecutionType MoveExecutionType
    {
        get
        {
            return _moveExecutionType;
        }
        set
        {
            _moveExecutionType = value;
        }
    }

    protected override void OnLoad(Json.Value json)
    {
        _targetType = Converter.AsEnum<AbilityTargetType>(json["TargetType"]);
        _modifierType = json["ModifierType"].AsString;
        _abilityResult = Converter.AsEnum<AbilityExecutionResultType>(json["AbilityResult"]);
        _executionType = Converter.AsEnum<MoveExecutionType>(json["ExecutionType"]);
        _checkMoveExecType = json["CheckMoveExecType"].AsBoolean;
        _moveExecutionType = Converter.AsEnum<MoveExecutionType>(json["MoveExecutionType"]);
    }

    protected override string OnValidate()
    {
        StringBuilder sb = new StringBuilder();

        // Only the modifier type is checked; the enum fields and the flag accept whatever value
        // was loaded.
        if (string.IsNullOrEmpty(_modifierType))
            sb.AppendLine("• Modifier Type field cannot be empty.");

        return sb.ToString();
    }

    // at the end of the execution loop, after we've run hit/miss
    public void FilterTargets(List<CombatantInstance> availableTargets, MoveExecutionInfo execInfo)
    {
        // Both collections come from CombatUtils and are handed back through the Put calls at the
        // end, after the result has been copied out of the set.
        HashSet<CombatantInstance> targets = CombatUtils.GetCombatantSet();
        List<CombatantInstance> targetList = CombatUtils.GetCombatantList();

        // targetList is filled with the group whose members must have received the modifier. The
        // candidates in availableTargets are searched only as move actors.
        CombatSimHelpers.GetTargetsFromExecInfo(execInfo, _targetType, targetList);
        FindCharactersThatAffectedGroup(availableTargets, targetList, execInfo, targets);

        // The candidate list is overwritten in place: duplicates collapse, order follows the set's
        // enumeration, and an empty history leaves the list empty.
        availableTargets.Clear();
        availableTargets.AddRange(targets);

        CombatUtils.PutCombatantList(targetList);
        CombatUtils.PutCombatantSet(targets);
    }

    private void FindCharactersThatAffectedGroup(List<CombatantInstance> characters, List<CombatantInstance> group, MoveExecutionInfo execInfo, HashSet<CombatantInstance> targets)
    {
        List<MoveHistory> history = execInfo.history;
        for (int i = 0, count = history.Count; i < count; ++i)
        {
            MoveHistory moveHistory = history[i];
            string moveActorId = moveHistory.actorId;
            MoveModel model = moveHistory.move;

            // Example: with CheckMoveExecType true and MoveExecutionType X, a move whose model has
            // execution type Y is skipped even if its recorded executionType matches
            // ExecutionType. With the flag false, the model is never read.
            bool moveExecTypeValid = CheckMoveExecType ? _moveExecutionType == model.ExecutionType : true;

            if (moveHistory.executionType == _executionType && moveExecTypeValid)
            {
                // Find the character in the list that died. This won't be the main character, it'll be a dude the
                // main character killed and is now acting on.
                CombatantInstance actor = characters.Find(delegate(CombatantInstance character)
                {
                    return character.Id == moveActorId;
                });

                // An actor id that names no candidate gives null and the move is ignored.
                // Otherwise the actor is kept as soon as one group member satisfies
                // ActorAffectedTarget, since Exists stops at the first match.
                if (actor != null &&
                    group.Exists(delegate(CombatantInstance groupMember)
                    {
                        return ActorAffectedTarget(groupMember.Id, _modifierType, moveHistory, _abilityResult);
                    })
                )
                {
                    targets.Add(actor);
                }
            }
        }
    }

    /// <summary>
    /// Searches only the abilities of the given move, and only those that apply a modifier whose
    /// Type equals modifierType. The target must appear in that ability's executions with exactly
    /// the requested result, so an execution on the same target with any other result does not
    /// count.
    /// </summary>
    private bool ActorAffectedTarget(string targetId, string modifierType, MoveHistory history, AbilityExecutionResultType abilityResult)
    {
        List<AbilityHistory> abilityList = history.abilityHistoryList;
        for (int j = 0, abilityCount = abilityList.Count; j < abilityCount; ++j)
        {
            AbilityHistory abilityHistory = abilityList[j];
            ApplyModifierAbility applyModifierAbility = abilityHistory.ability as ApplyModifierAbility;
            if (applyModifierAbility != null)
            {
                if (applyModifierAbility.Modifier.Type == modifierType)
                {
                    List<ExecutionHistory> exList = abilityHistory.executionList;
                    for (int k = 0, exCount = exList.Count; k < exCount; ++k)
                    {
                        ExecutionHistory executionHistory = exList[k];
                        if (executionHistory.targetId.Equals(targetId) &&
                            executionHistory.executionResult == abilityResult
                        )
                            return true;
                    }
                }
            }
        }
        return false;
    }
}
