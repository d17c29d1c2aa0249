/*
 * Keeps the candidate combatants linked to a recorded move in which an ability carrying a
 * configured status-effect tag reached a member of a configured group with a configured result.
 * Which combatants a move is linked to depends on TargetType: the move's target, the move's target
 * plus every combatant in its snapshots, or the move's actor. FilterTargets resolves the group
 * through CombatSimHelpers, and FindCharactersThatAffectedGroup builds the linked ids for each
 * qualifying move. ActorAffectedTarget and TargetWasAffected then check tags and executions. A tag
 * comes either from an applied modifier or from the status-effect tag of a move granted by the
 * ability.
 */
using System;
using System.Collections.Generic;
using static CombatAbility;
using Json;
public class AppliedTagTargetModifier : Modifier, ITargetModifier
{
    public const string TypeID = "AppliedTagTargetModifier";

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

    [Json.Parsable("AppliedTag")]
    [CombatAbilityToolEditableField("Applied Tag", "")]
    private StatusEffectTagType _appliedTag;
    public StatusEffectTagType AppliedTag
    {
        get
        {
            return _appliedTag;
        }
        set
        {
            _appliedTag = value;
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
        _appliedTag = Converter.AsEnum<StatusEffectTagType>(json["AppliedTag"]);
        _abilityResult = Converter.AsEnum<AbilityExecutionResultType>(json["AbilityResult"]);
        _executionType = Converter.AsEnum<MoveExecutionType>(json["ExecutionType"]);
        _checkMoveExecType = json["CheckMoveExecType"].AsBoolean;
        _moveExecutionType = Converter.AsEnum<MoveExecutionType>(json["MoveExecutionType"]);
    }

    /// <summary>
    /// Every field is optional here, so an empty string, meaning valid, is always returned.
    /// </summary>
    protected override string OnValidate()
    {
        return string.Empty;
    }

    // at the end of the execution loop, after we've run hit/miss
    public void FilterTargets(List<CombatantInstance> availableTargets, MoveExecutionInfo execInfo)
    {
        // Both collections come from CombatUtils and go back through the Put calls only after the
        // set's contents are copied into availableTargets, which is rewritten in place.
        HashSet<CombatantInstance> targets = CombatUtils.GetCombatantSet();
        List<CombatantInstance> targetList = CombatUtils.GetCombatantList();

        CombatSimHelpers.GetTargetsFromExecInfo(execInfo, _targetType, targetList);
        FindCharactersThatAffectedGroup(availableTargets, targetList, execInfo, targets);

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
            MoveModel model = moveHistory.move;

            // When CheckMoveExecType is false the model is never read, and every move passes this
            // part of the test.
            bool moveExecTypeValid = CheckMoveExecType ? _moveExecutionType == model.ExecutionType : true;

            // check for the current move execution type and it's constraints, if we do,
            // then step through the move's abilities to see if any were Apply abilities with modifer's that match this
            // modifier's info
            if (moveExecTypeValid && moveHistory.executionType == _executionType)
            {
                // A fresh id list is built for each qualifying move, holding the combatants that
                // move is linked to.
                List<string> moveActorIds = new List<string>();
                switch (_targetType)
                {
                    case AbilityTargetType.CasterTarget:
                        {
                            moveActorIds.Add(moveHistory.targetId);
                            break;
                        }
                    // For these target types, the move's target and every combatant in its
                    // snapshots are linked, and a snapshot key already in the list is skipped.
                    // Example: targetId "B" with snapshot keys "B" and "C" gives [B, C].
                    case AbilityTargetType.TargetSelf:
                    case AbilityTargetType.EnemySingle:
                    case AbilityTargetType.EnemyRandom:
                    case AbilityTargetType.EnemyAOE:
                    case AbilityTargetType.FriendlySingle:
                    case AbilityTargetType.FriendlyRandom:
                    case AbilityTargetType.FriendlyAOE:
                    case AbilityTargetType.FriendlyAOEExcludeSelf:
                    case AbilityTargetType.Teammate:
                        {
                            moveActorIds.Add(moveHistory.targetId);
                            if (moveHistory.combatantSnapshots != null)
                            {
                                foreach (string snapshotId in moveHistory.combatantSnapshots.Keys)
                                {
                                    if (!moveActorIds.Contains(snapshotId))
                                    {
                                        moveActorIds.Add(snapshotId);
                                    }
                                }
                            }
                            break;
                        }
                    // Any other target type, including values not listed here, links the move only
                    // to its actor.
                    default:
                        {
                            moveActorIds.Add(moveHistory.actorId);
                            break;
                        }
                }

                for (int j = 0; j < moveActorIds.Count; j++)
                {
                    // Find runs immediately, so the delegate reads the current j. Ids that name no
                    // candidate give null and are skipped.
                    CombatantInstance actor = characters.Find(delegate (CombatantInstance character)
                    {
                        return character.Id == moveActorIds[j];
                    });

                    // The linked combatant itself is passed to ActorAffectedTarget, so a granted
                    // move's tag is read from that combatant's move cache.
                    if (actor != null &&
                        group.Exists(delegate (CombatantInstance groupMember)
                        {
                            return ActorAffectedTarget(actor, groupMember.Id, _appliedTag, moveHistory, _abilityResult);
                        }) &&
                        !targets.Contains(actor)
                        )
                    {
                        targets.Add(actor);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Scans only this move's abilities. A modifier-applying ability is matched by its modifier's
    /// Tag, a move-granting ability by the granted move's StatusEffectTag, and any other ability is
    /// ignored. In both matched cases, TargetWasAffected then requires an execution on targetId
    /// with the exact result.
    /// </summary>
    private bool ActorAffectedTarget(CombatantInstance actor, string targetId, StatusEffectTagType appliedTag, MoveHistory history, AbilityExecutionResultType abilityResult)
    {
        List<AbilityHistory> abilityList = history.abilityHistoryList;
        for (int j = 0, abilityCount = abilityList.Count; j < abilityCount; ++j)
        {
            AbilityHistory abilityHistory = abilityList[j];
            ApplyModifierAbility applyModifierAbility = abilityHistory.ability as ApplyModifierAbility;
            ApplyMoveCombatAbility applyMoveAbility = abilityHistory.ability as ApplyMoveCombatAbility;
            if (applyModifierAbility != null)
            {
                Modifier abilityMod = applyModifierAbility.Modifier;
                // A null modifier is skipped rather than matched.
                if (abilityMod != null && abilityMod.Tag == appliedTag)
                {
                    if (TargetWasAffected(abilityHistory, targetId, abilityResult))
                    {
                        return true;
                    }
                }
            }
            else if (applyMoveAbility != null)
            {
                // this is more or less just a convenience check for the explode ability. The explode ability is applied
                // to the dude whose granted the ability. This allows for applied tag checks.
                string moveId = applyMoveAbility.MoveId;
                // The move is loaded from the linked combatant's cache, not the group member's, so
                // the tag seen depends on which combatant is being tested.
                MoveInstance moveInstance = actor.LoadMoveFromCache(moveId);
                if (moveInstance.StatusEffectTag == appliedTag)
                {
                    if (TargetWasAffected(abilityHistory, targetId, abilityResult))
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Returns true on the first execution naming targetId with result abilityResult; an empty
    /// executionList returns false.
    /// </summary>
    private bool TargetWasAffected(AbilityHistory abilityHistory, string targetId, AbilityExecutionResultType abilityResult)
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
        return false;
    }
}
