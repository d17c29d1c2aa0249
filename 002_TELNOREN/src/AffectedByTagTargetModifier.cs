/*
 * Narrows a list of candidate combatants to those that were targets of an ability carrying a
 * configured status-effect tag, in the moves recorded for the current execution. FilterTargets
 * tests each candidate through three nested WasAffectedByAbility overloads: one walks the move
 * history, one walks each move's ability records, and one walks each ability's per-target
 * executions. If the ability applies a modifier, its tag comes from that modifier. If it grants a
 * move, the tag comes from that move, looked up in the candidate's own move cache.
 */
using System;
using System.Collections.Generic;
using System.Text;
using static CombatAbility;
using Json;
public class AffectedByTagTargetModifier : Modifier, ITargetModifier
{
    public const string TypeID = "AffectedByTagTargetModifier";

    [CombatAbilityToolEditableField("Tag To Check", "")][Json.Parsable("TagToCheck")]
    protected StatusEffectTagType _tagToCheck;
    public StatusEffectTagType TagToCheck
    {
        get
        {
            return _tagToCheck;
        }
        set
        {
            _tagToCheck = value;
        }
    }

    protected override void OnLoad(Json.Value json)
    {
        _tagToCheck = Converter.AsEnum<StatusEffectTagType>(json["TagToCheck"]);
    }

    protected override string OnValidate()
    {
        StringBuilder sb = new StringBuilder();

        // An empty string means the modifier is valid, and each problem adds one bullet line.
        if (TagToCheck == StatusEffectTagType.None)
            sb.AppendLine("• Tag To Check field is not defined.");

        return sb.ToString();
    }

    // at the end of the execution loop, after we've run hit/miss
    public void FilterTargets(List<CombatantInstance> availableTargets, MoveExecutionInfo execInfo)
    {
        // Matches are collected in a set, so a combatant listed twice in availableTargets is kept
        // once. The set comes from CombatUtils and goes back through PutCombatantSet only after
        // its contents are copied out.
        HashSet<CombatantInstance> targets = CombatUtils.GetCombatantSet();

        int count = availableTargets.Count;
        for (int i = 0; i < count; i++)
        {
            CombatantInstance target = availableTargets[i];

            if (WasAffectedByAbility(target, execInfo.history))
            {
                targets.Add(target);
            }
        }

        // The caller's list is rewritten in place, and its new order follows the set's
        // enumeration. Example: candidates [A, B], where only B appears as an execution target of
        // an ability tagged TagToCheck, leave [B].
        availableTargets.Clear();
        availableTargets.AddRange(targets);

        CombatUtils.PutCombatantSet(targets);
    }

    private bool WasAffectedByAbility(CombatantInstance combatant, List<MoveHistory> history)
    {
        // A null history means nothing was recorded, so no combatant passes.
        if (history != null)
        {
            for (int i = 0, count = history.Count; i < count; ++i)
            {
                MoveHistory moveHistory = history[i];
                if (WasAffectedByAbility(combatant, moveHistory.abilityHistoryList))
                {
                    return true;
                }
            }
        }
        return false;
    }

    private bool WasAffectedByAbility(CombatantInstance combatant, List<AbilityHistory> history)
    {
        for (int i = 0, count = history.Count; i < count; ++i)
        {
            AbilityHistory abilityHistory = history[i];
            if (WasAffectedByAbility(combatant, abilityHistory))
            {
                return true;
            }
        }
        return false;
    }

    private bool WasAffectedByAbility(CombatantInstance combatant, AbilityHistory abilityHistory)
    {
        List<ExecutionHistory> executionList = abilityHistory.executionList;
        // An ability is inspected only through its executions, so an empty executionList returns
        // false without loading any move.
        for (int j = 0, exCount = executionList.Count; j < exCount; ++j)
        {
            ExecutionHistory executionHistory = executionList[j];

            bool foundTag = false;
            ApplyModifierAbility applyModifierAbility = abilityHistory.ability as ApplyModifierAbility;
            ApplyMoveCombatAbility applyMoveAbility = abilityHistory.ability as ApplyMoveCombatAbility;
            if (applyModifierAbility != null)
            {
                foundTag = applyModifierAbility.Modifier.Tag == TagToCheck;
            }
            else if (applyMoveAbility != null)
            {
                MoveInstance moveInstance = combatant.LoadMoveFromCache(applyMoveAbility.MoveId);
                foundTag = moveInstance.GetTag() == TagToCheck;
            }

            // The tag must match and this particular execution must have targeted the combatant
            // being tested; a tagged ability aimed at someone else does not count.
            if (foundTag && executionHistory.targetId.Equals(combatant.Id))
                return true;
        }
        return false;
    }
}
