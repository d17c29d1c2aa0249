/*
 * Keeps only those candidate combatants that, as the actor of a recorded move, applied a stat
 * modifier on a configured stat to a member of a configured group with a configured execution
 * result. FilterTargets resolves the group from the execution info through CombatSimHelpers using
 * TargetType. FindCharactersThatAffectedGroup walks the move history under the phase filter and
 * the optional move-execution-type filter. ActorAffectedTarget inspects the ability records of
 * each move that passes. The matching actors then replace the candidate list.
 */
using System;
using System.Collections.Generic;
using static CombatAbility;
using Json;
public class AppliedStatModifierTargetModifier : Modifier, ITargetModifier
{
    public const string TypeID = "AppliedStatModifierTargetModifier";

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
    /// Matched against StatModifier.Stat; applied modifiers that are not StatModifier instances
    /// never match, whatever stat is set here.
    /// </summary>
    [CombatAbilityToolEditableField("Affected Stat", "")]
    [Json.Parsable("Stat")]
    private HeroStat _stat;
    public HeroStat Stat
    {
        get
        {
            return _stat;
        }
        set
        {
            _stat = value;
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

    [Json.Parsable("ExecutionType")]
    [CombatAbilityToolEditableField("Affected During", "")]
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

    [CombatAbilityToolEditableField("Move Execution Type", "")]
    [Json.Parsable("MoveExecutionType")]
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
        _stat = Converter.AsEnum<HeroStat>(json["Stat"]);
        _abilityResult = Converter.AsEnum<AbilityExecutionResultType>(json["AbilityResult"]);
        _executionType = Converter.AsEnum<MoveExecutionType>(json["ExecutionType"]);
        _checkMoveExecType = json["CheckMoveExecType"].AsBoolean;
        _moveExecutionType = Converter.AsEnum<MoveExecutionType>(json["MoveExecutionType"]);
    }

    /// <summary>
    /// No field is required, so validation never reports a problem.
    /// </summary>
    protected override string OnValidate()
    {
        return string.Empty;
    }

    // at the end of the execution loop, after we've run hit/miss
    public void FilterTargets(List<CombatantInstance> availableTargets, MoveExecutionInfo execInfo)
    {
        // Both collections are obtained from CombatUtils and handed back at the end, once the
        // set's contents have been copied into availableTargets.
        HashSet<CombatantInstance> targets = CombatUtils.GetCombatantSet();
        List<CombatantInstance> targetList = CombatUtils.GetCombatantList();

        // The group is resolved from the execution info for TargetType; the candidates themselves
        // are searched only as move actors.
        CombatSimHelpers.GetTargetsFromExecInfo(execInfo, _targetType, targetList);
        FindCharactersThatAffectedGroup(availableTargets, targetList, execInfo, targets);

        // The filtered result replaces the caller's list. A candidate that acted in no qualifying
        // move is dropped, and an empty history empties the list.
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

            // The model's execution type is read only when CheckMoveExecType is true. Otherwise
            // every move passes this test, and only the recorded executionType is compared against
            // ExecutionType.
            bool moveExecTypeValid = CheckMoveExecType ? _moveExecutionType == model.ExecutionType : true;

            if (moveHistory.executionType == _executionType && moveExecTypeValid)
            {
                // Find the character in the list that died. This won't be the main character, it'll be a dude the
                // main character killed and is now acting on.
                CombatantInstance actor = characters.Find(delegate(CombatantInstance character)
                {
                    return character.Id == moveActorId;
                });

                // An actor id that names no candidate yields null and the move is ignored;
                // otherwise one affected group member is enough to keep the actor.
                if (actor != null &&
                    group.Exists(delegate(CombatantInstance groupMember)
                    {
                        return ActorAffectedTarget(groupMember.Id, _stat, moveHistory, _abilityResult);
                    })
                )
                {
                    targets.Add(actor);
                }
            }
        }
    }

    private bool ActorAffectedTarget(string targetId, HeroStat affectedStat, MoveHistory history, AbilityExecutionResultType abilityResult)
    {
        List<AbilityHistory> abilityList = history.abilityHistoryList;
        for (int j = 0, abilityCount = abilityList.Count; j < abilityCount; ++j)
        {
            AbilityHistory abilityHistory = abilityList[j];
            ApplyModifierAbility applyModifierAbility = abilityHistory.ability as ApplyModifierAbility;
            if (applyModifierAbility != null)
            {
                // The as-cast filters out modifiers of other kinds, so a non-stat modifier landing
                // on the right target never matches.
                StatModifier statModifier = applyModifierAbility.Modifier as StatModifier;
                if (statModifier != null && statModifier.Stat == affectedStat)
                {
                    List<ExecutionHistory> exList = abilityHistory.executionList;
                    for (int k = 0, exCount = exList.Count; k < exCount; ++k)
                    {
                        ExecutionHistory executionHistory = exList[k];
                        // Example: with Stat set to S and AbilityResult set to R, an ability
                        // applying a StatModifier on S to group member G counts only if one of its
                        // executions names G and records result R.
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
