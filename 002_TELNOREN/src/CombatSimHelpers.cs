/*
 * Static helpers for the combat simulation. They work out which combatants an ability affects and
 * which status effects on those combatants an ability may pick. GetTargetsFromExecInfo switches on
 * the ability's target type and builds its answer in one of three ways: it filters
 * execInfo.targetList or priorityTarget by faction against execInfo.actor, or it scans
 * execInfo.history through the private Find helpers. The modifier helpers share CheckModifierTag
 * to match tags, and each counts only effects that display a status icon. Random picks come from
 * CombatUtils.BattleRandomNumberGenerator. Temporary lists are borrowed with
 * CombatUtils.GetCombatantList and handed back with PutCombatantList before the method returns.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class CombatSimHelpers {
    public CombatSimHelpers() {
    }

    /// <summary>
    /// Appends matches to the caller's targets list and never clears it, so entries already there
    /// stay and a second call can add the same combatant again. Every faction case compares against
    /// execInfo.actor, so actor must be set for those cases.
    /// </summary>
    public static void GetTargetsFromExecInfo(MoveExecutionInfo execInfo, CombatAbility.AbilityTargetType targetType, List<CombatantInstance> targets)
    {
        DebugUtils.Assert(execInfo != null, "CombatSimHelpers::GetTargetsFromExecInfo Unable to get execInfo");
        switch (targetType)
        {
            // None resolves to no targets at all.
            case CombatAbility.AbilityTargetType.None:
                break;
            case CombatAbility.AbilityTargetType.EnemySingle:
                DebugUtils.Assert(execInfo.priorityTarget != null, "CombatSimHelpers::GetTargetsFromExecInfo Unable to get priorityTarget");
                // A single enemy ability gets nothing if the chosen priority target is on the
                // actor's own faction; it does not fall back to another combatant.
                if (execInfo.priorityTarget.FactionID != execInfo.actor.FactionID)
                {
                    targets.Add(execInfo.priorityTarget);
                }
                break;
            case CombatAbility.AbilityTargetType.EnemyAOE:
                DebugUtils.Assert(execInfo.targetList != null, "CombatSimHelpers::GetTargetsFromExecInfo Unable to get targetList");
                // Keeps every combatant in targetList whose faction differs from the actor's, in
                // list order.
                for (int i = 0; i < execInfo.targetList.Count; i++)
                {
                    CombatantInstance combatant = execInfo.targetList[i];
                    if (combatant.FactionID != execInfo.actor.FactionID)
                    {
                        targets.Add(combatant);
                    }
                }
                break;
            case CombatAbility.AbilityTargetType.FriendlySingle:
                DebugUtils.Assert(execInfo.priorityTarget != null, "CombatSimHelpers::GetTargetsFromExecInfo Unable to get priorityTarget");
                // Unlike Teammate below, this accepts the actor itself when the actor is the
                // priority target.
                if (execInfo.priorityTarget.FactionID == execInfo.actor.FactionID)
                {
                    targets.Add(execInfo.priorityTarget);
                }
                break;
            case CombatAbility.AbilityTargetType.Teammate:
                DebugUtils.Assert(execInfo.priorityTarget != null, "CombatSimHelpers::GetTargetsFromExecInfo Unable to get priorityTarget");
                // The self test is a reference comparison on the instance, not an Id comparison.
                if (execInfo.priorityTarget.FactionID == execInfo.actor.FactionID && execInfo.priorityTarget != execInfo.actor)
                {
                    targets.Add(execInfo.priorityTarget);
                }
                break;
            case CombatAbility.AbilityTargetType.FriendlyAOE:
                DebugUtils.Assert(execInfo.targetList != null, "CombatSimHelpers::GetTargetsFromExecInfo Unable to get targetList");
                for (int i = 0; i < execInfo.targetList.Count; i++)
                {
                    CombatantInstance combatant = execInfo.targetList[i];
                    // The actor is included if it appears in targetList.
                    if (combatant.FactionID == execInfo.actor.FactionID)
                    {
                        targets.Add(combatant);
                    }
                }
                break;
            case CombatAbility.AbilityTargetType.FriendlyAOEExcludeSelf:
                DebugUtils.Assert(execInfo.targetList != null, "CombatSimHelpers::GetTargetsFromExecInfo Unable to get targetList");
                for (int i = 0; i < execInfo.targetList.Count; i++)
                {
                    CombatantInstance combatant = execInfo.targetList[i];
                    if (combatant.FactionID == execInfo.actor.FactionID && combatant != execInfo.actor)
                    {
                        targets.Add(combatant);
                    }
                }
                break;
            case CombatAbility.AbilityTargetType.Caster:
                // Resolves to the combatants that performed player-selected moves in this
                // execution's history.
                FindTargetsWhoPerformedAMove(execInfo, targets);
                break;
            case CombatAbility.AbilityTargetType.CasterTarget:
                // Resolves to at most one combatant: the target of the first player-selected move
                // that can be found in targetList.
                FindCastersTarget(execInfo, targets);
                break;
            case CombatAbility.AbilityTargetType.TargetSelf:
                // Needs no list or priority target and always adds the actor.
                targets.Add(execInfo.actor);
                break;
            case CombatAbility.AbilityTargetType.ParentAbilityHit:
                {
                    // The hit list read here is the one at the top of targetHitList, and it stays
                    // in place so the parent ability still sees it. Every hit target is added with
                    // no faction filter. A combatant that appears in several hits is added several
                    // times.
                    DebugUtils.Assert(execInfo.targetHitList.Count > 0, "ParentAbilityHit target type can only be used on child abilities.");
                    List<TargetHitInfo> targetHits = execInfo.targetHitList.Peek();
                    for (int i = 0; i < targetHits.Count; i++)
                    {
                        CombatantInstance combatant = targetHits[i].Target;
                        targets.Add(combatant);
                    }
                }
                break;
            case CombatAbility.AbilityTargetType.EnemyAttacker:
                // Matches history entries by ability type name and Hit result against the actor.
                // No faction check is applied, so selection rests only on what the history
                // records.
                FindTargetsWhoAffectedActor(execInfo, typeof(DamageCombatAbility).Name, AbilityExecutionResultType.Hit, targets);
                break;
            case CombatAbility.AbilityTargetType.EnemyRandom:
                {
                    DebugUtils.Assert(execInfo.targetList != null, "CombatSimHelpers::GetTargetsFromExecInfo Unable to get targetList");
                    // Borrowed pooled list. It must go back through PutCombatantList below on
                    // every path, including when no enemy is found.
                    List<CombatantInstance> enemyList = CombatUtils.GetCombatantList();
                    for (int i = 0; i < execInfo.targetList.Count; i++)
                    {
                        CombatantInstance combatant = execInfo.targetList[i];
                        if (combatant.FactionID != execInfo.actor.FactionID)
                        {
                            enemyList.Add(combatant);
                        }
                    }

                    if (enemyList.Count > 0)
                    {
                        IRandomNumberGenerator rng = CombatUtils.BattleRandomNumberGenerator;
                        // The result is used directly as an index, which relies on Range excluding
                        // its upper bound. For example, with 3 candidates it yields 0, 1 or 2.
                        int random = rng.Range(0, enemyList.Count);
                        targets.Add(enemyList[random]);
                    }
                    CombatUtils.PutCombatantList(enemyList);
                }
                break;
            case CombatAbility.AbilityTargetType.FriendlyRandom:
                {
                    DebugUtils.Assert(execInfo.targetList != null, "CombatSimHelpers::GetTargetsFromExecInfo Unable to get targetList");
                    // The variable name is shared with the case above, but here it collects allies
                    // of the actor other than the actor itself.
                    List<CombatantInstance> enemyList = CombatUtils.GetCombatantList();
                    for (int i = 0; i < execInfo.targetList.Count; i++)
                    {
                        CombatantInstance combatant = execInfo.targetList[i];
                        if (combatant.FactionID == execInfo.actor.FactionID && combatant != execInfo.actor)
                        {
                            enemyList.Add(combatant);
                        }
                    }

                    if (enemyList.Count > 0)
                    {
                        IRandomNumberGenerator rng = CombatUtils.BattleRandomNumberGenerator;
                        int random = rng.Range(0, enemyList.Count);
                        targets.Add(enemyList[random]);
                    }
                    CombatUtils.PutCombatantList(enemyList);
                }
                break;
            case CombatAbility.AbilityTargetType.Any:
                // Copies targetList unfiltered, so it includes the actor and both factions.
                DebugUtils.Assert(execInfo.targetList != null, "CombatSimHelpers::GetTargetsFromExecInfo Unable to get targetList");
                for (int i = 0; i < execInfo.targetList.Count; i++)
                {
                    targets.Add(execInfo.targetList[i]);
                }
                break;
            default:
                // Unhandled target types are only logged, and targets is left unchanged.
                LoggingManager.Log("CombatSimHelpers::GetTargetsFromExecInfo: type = " + targetType + " is not supported.");
                break;
        }
    }

    /// <summary>
    /// Returns caster or target according to an OwnerLifecycle's Owner setting, and null otherwise.
    /// The exact-type check means a subclass of OwnerLifecycle also yields null. A null lifecycle
    /// throws at GetType.
    /// </summary>
    public static CombatantInstance GetLifecycleOwner(Lifecycle lifecycle, CombatantInstance caster, CombatantInstance target)
    {
        if (typeof(OwnerLifecycle) == lifecycle.GetType())
        {
            OwnerLifecycle ownerLifecycle = lifecycle as OwnerLifecycle;
            if (ownerLifecycle.Owner == OwnerLifecycle.OwnerType.Caster)
            {
                return caster;
            }
            else if (ownerLifecycle.Owner == OwnerLifecycle.OwnerType.Target)
            {
                return target;
            }
        }
        return null;
    }

    /// <summary>
    /// Walks the whole history. For each player-selected entry it looks up the acting combatant in
    /// targetList by Id. Actors missing from targetList are skipped. Actors already present in
    /// targets, including ones added before this call, are not added again.
    /// </summary>
    private static void FindTargetsWhoPerformedAMove(MoveExecutionInfo execInfo, List<CombatantInstance> targets)
    {
        List<MoveHistory> moveHistory = execInfo.history;
        List<CombatantInstance> combatants = execInfo.targetList;
        for (int i = 0, cnt = moveHistory.Count; i < cnt; ++i)
        {
            MoveHistory history = moveHistory[i];
            string moveActorId = history.actorId;

            // Only add to the targets list if this history item represents
            // a move that has been executed by the player.
            if(history.executionType == MoveExecutionType.Selected)
            {
                
                // List.Find returns the first combatant with a matching Id, or null when none
                // matches.
                CombatantInstance combatant = combatants.Find(candidate => candidate.Id.Equals(moveActorId));

                if (combatant != null && !targets.Contains(combatant))
                {
                    targets.Add(combatant);
                }
            }
        }
    }

    /// <summary>
    /// Stops at the first player-selected entry whose target Id resolves in targetList. If an
    /// earlier selected entry's target is not in the list, the search continues with later entries.
    /// </summary>
    private static void FindCastersTarget(MoveExecutionInfo execInfo, List<CombatantInstance> targets)
    {
        List<MoveHistory> moveHistory = execInfo.history;
        List<CombatantInstance> combatants = execInfo.targetList; 

        bool found = false;
        for (int i = 0, cnt = moveHistory.Count; i < cnt && !found; ++i)
        {
            MoveHistory history = moveHistory[i];
            string moveTargetId = history.targetId;

            // Only looking for the move that was executed by the player.
            if (history.executionType == MoveExecutionType.Selected)
            {
                CombatantInstance combatant = combatants.Find(candidate => candidate.Id.Equals(moveTargetId));
                
                if (combatant != null)
                {
                    targets.Add(combatant);
                    found = true;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Collects every combatant whose history entry records an ability of abilityType reaching
    /// execInfo.actor with the given result. Each combatant is added once. Combatants missing from
    /// targetList are ignored.
    /// </summary>
    private static void FindTargetsWhoAffectedActor(MoveExecutionInfo execInfo, string abilityType,
        AbilityExecutionResultType abilityResult, List<CombatantInstance> targets)
    {
        List<MoveHistory> moveHistory = execInfo.history;
        List<CombatantInstance> combatants = execInfo.targetList; 
        for (int i = 0, cnt = moveHistory.Count; i < cnt; ++i)
        {
            MoveHistory history = moveHistory[i];
            string moveActorId = history.actorId;

            string actorId = execInfo.actor.Id;

            // Check if the attacker's move caused the target turn
            // reduction.
            if (AttackerAffectedTarget(moveActorId, actorId, history, abilityType, abilityResult))
            {               
                // The Id passed as attacker is this entry's own actorId, so
                // AttackerAffectedTarget's first check always passes here and only the ability
                // sub-history decides the result.
                CombatantInstance combatant = combatants.Find(candidate => candidate.Id.Equals(moveActorId));

                if (combatant != null && !targets.Contains(combatant))
                {
                    targets.Add(combatant);
                }
            }
        }
    }

    /// <summary>
    /// True when history belongs to attackerId and any ability of type abilityType in it has an
    /// execution on targetId with result abilityResult. For example, actor A's entry holds a damage
    /// ability with executions [B: Miss, C: Hit]. With target C and Hit this returns true; with
    /// target B it returns false.
    /// </summary>
    private static bool AttackerAffectedTarget(string attackerId, string targetId,
        MoveHistory history, string abilityType, AbilityExecutionResultType abilityResult)
    {
        // Verify we have valid values for our id's.
        DebugUtils.Assert(attackerId != null && targetId != null && history != null, "AttackerAffectedTarget given bad values");

        // Check to see if it is the attacker's move.
        if (attackerId.Equals(history.actorId))
        {
            // Check this abilities subhistory to see if it hit the target.
            List<AbilityHistory> abilityHistoryList = history.abilityHistoryList;
            for (int ahlIndex = 0, ahlCnt = abilityHistoryList.Count; ahlIndex < ahlCnt; ++ahlIndex)
            {
                AbilityHistory abilityHistory = abilityHistoryList[ahlIndex];
                // The ability type is compared as a plain string, the class name supplied by the
                // caller.
                if(abilityHistory.abilityType.Equals(abilityType))
                {
                    List<ExecutionHistory> executionList = abilityHistory.executionList;
                    for (int elIndex = 0, elCnt = executionList.Count; elIndex < elCnt; ++elIndex)
                    {
                        ExecutionHistory executionHistory = executionList[elIndex];
                        if (executionHistory.targetId.Equals(targetId) &&
                            executionHistory.executionResult == abilityResult)
                        {
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Maps a tag selector to a match rule. All accepts any tag. None accepts only untagged
    /// effects. Buff and Debuff require that exact tag. BuffDebuff accepts any tag except None. For
    /// example, BuffDebuff with Debuff gives true, and BuffDebuff with None gives false. Any other
    /// selector value matches nothing.
    /// </summary>
    private static bool CheckModifierTag(CombatAbility.StatusEffectTagOptions selector, 
                                         CombatAbility.StatusEffectTagType tag)
    {
        bool isTagMatch = (selector == CombatAbility.StatusEffectTagOptions.All) ||
                          (selector == CombatAbility.StatusEffectTagOptions.None && tag == CombatAbility.StatusEffectTagType.None) ||
                          (selector == CombatAbility.StatusEffectTagOptions.Buff && tag == CombatAbility.StatusEffectTagType.Buff) ||
                          (selector == CombatAbility.StatusEffectTagOptions.Debuff && tag == CombatAbility.StatusEffectTagType.Debuff) ||
                          (selector == CombatAbility.StatusEffectTagOptions.BuffDebuff && tag != CombatAbility.StatusEffectTagType.None);

        return isTagMatch;
    }

    /// <summary>
    /// Counts each living combatant's matching, icon-displaying modifiers and applied moves. It
    /// keeps every combatant tied for the highest count and returns one of them at random. Because
    /// the maximum starts at 0, living combatants with no matches still qualify when nobody has
    /// any. Null comes back only when the list is empty or everyone is dead.
    /// </summary>
    public static CombatantInstance GetCombatantWithMostModifiers(List<CombatantInstance> combatants,
        CombatAbility.StatusEffectTagOptions modifierTag, HeroStat stat)
    {
        int maxModifiers = 0;
        List<CombatantInstance> targetCombatants = CombatUtils.GetCombatantList();

        // Iterate over combatants and find those with the most
        // modifiers.
        for (int combatantIndex = 0; combatantIndex < combatants.Count; combatantIndex++ )
        {
            CombatantInstance combatant = combatants[combatantIndex];

            // Skip dead characters.
            if (combatant.IsDead)
            {
                continue;
            }

            int numModifiers = 0;

            // Check normal modifiers.
            for (int modIndex = 0; modIndex < combatant.ModifierList.Count; modIndex++)
            {
                CharacterModifier characterModifier = combatant.ModifierList[modIndex];
                CombatAbility.StatusEffectTagType statusEffectTag = characterModifier.Modifier.Tag;
                // Effects that hide their status icon are not counted.
                if (characterModifier.Modifier.DisplayStatusEffectIcon && CheckModifierTag(modifierTag, statusEffectTag))
                {                   
                    numModifiers++;
                }
            }

            // Check applied move effects.
            for (int moveIndex = 0; moveIndex < combatant.AppliedMoveList.Count; moveIndex++)
            {
                MoveInstance appliedMove = combatant.AppliedMoveList[moveIndex];
                if(appliedMove.DisplayStatusEffectIcon && CheckModifierTag(modifierTag, appliedMove.StatusEffectTag))
                {
                    numModifiers++;
                }
            }

            // Take max compare.
            if (numModifiers > maxModifiers)
            {
                // A new highest count discards earlier ties. For example, counts A=2, B=0, C=2
                // leave [A, C]. If the first combatant had 0 and a later one has 1, the first is
                // dropped.
                targetCombatants.Clear();
                targetCombatants.Add(combatant);
                maxModifiers = numModifiers;
            }
            else if (numModifiers == maxModifiers)
            {
                targetCombatants.Add(combatant);
            }
        }

        // At this point we have our max combatants, so select one at random.
        CombatantInstance targetCombatant = null;
        if (targetCombatants.Count > 0)
        {
            targetCombatant = targetCombatants[CombatUtils.BattleRandomNumberGenerator.Range(0, targetCombatants.Count)];
        }
        // The chosen combatant was read before the pooled list is returned, so handing the list
        // back here is safe for the return value.
        CombatUtils.PutCombatantList(targetCombatants);

        return targetCombatant;
    }

    /// <summary>
    /// Picks matching status effects from living combatants. With perCharacter, each combatant
    /// contributes at most amount effects, taken in order, modifiers before moves. Without it, all
    /// matches are collected and then cut down at random to amount overall. The list is newly
    /// allocated and belongs to the caller.
    /// </summary>
    public static List<CombatantModifierPair> GetModifiersFromCombatants(List<CombatantInstance> combatants,
        CombatAbility.StatusEffectTagOptions modifierTag, CombatAbility.ModifierKindOptions modifierKind, 
        int amount, bool perCharacter, string modifierType, HeroStat stat)
    {
        List <CombatantModifierPair> targetList = new List<CombatantModifierPair>();

        // Iterate over combatants and collect their matching
        // modifiers.
        for (int combatantIndex = 0, cnt = combatants.Count; combatantIndex < cnt; combatantIndex++)
        {
            CombatantInstance combatant = combatants[combatantIndex];

            // Skip dead characters.
            if (combatant.IsDead)
            {
                continue;
            }

            // Without perCharacter, the budget is set to the combatant's total effect count, so no
            // per-combatant cap applies.
            int numModifiers = perCharacter ? amount : combatant.ModifierList.Count + combatant.AppliedMoveList.Count;

            // Check normal modifiers.
            if (modifierKind == CombatAbility.ModifierKindOptions.All || modifierKind == CombatAbility.ModifierKindOptions.Modifier)
            {
                // The budget is checked in the loop condition. Modifiers spend it before moves are
                // considered. With perCharacter and amount 1, a combatant that has a matching
                // modifier never contributes an applied move.
                for (int modIndex = 0; modIndex < combatant.ModifierList.Count && numModifiers > 0; modIndex++)
                {
                    CharacterModifier characterModifier = combatant.ModifierList[modIndex];
                    CombatAbility.StatusEffectTagType statusEffectTag = characterModifier.Modifier.Tag;
                    if (characterModifier.Modifier.DisplayStatusEffectIcon && CheckModifierTag(modifierTag, statusEffectTag))
                    {
                        // Filter modifiers, by modifier-type. (Passing in an empty string, means don't filter.)
                        if(!string.IsNullOrEmpty(modifierType) && modifierType != characterModifier.Modifier.Type)
                        {
                            continue;
                        }

                        // We also want to filter StatModifier's by specific Hero stat.
                        if(modifierType == typeof(StatModifier).Name)
                        {
                            StatModifier statModifier = characterModifier.Modifier as StatModifier;
                            if(stat != HeroStat.Any && stat != statModifier.Stat)
                            {
                                continue;
                            }
                        }

                        targetList.Add(new CombatantModifierPair(combatant, characterModifier));
                        // Only accepted effects use up the budget. Entries skipped by the type or
                        // stat filters above do not.
                        numModifiers--;
                    }
                }
            }

            // Check applied move effects.
            if (modifierKind == CombatAbility.ModifierKindOptions.All || modifierKind == CombatAbility.ModifierKindOptions.Move)
            {
                for (int moveIndex = 0; moveIndex < combatant.AppliedMoveList.Count && numModifiers > 0; moveIndex++)
                {
                    MoveInstance appliedMove = combatant.AppliedMoveList[moveIndex];
                    if (appliedMove.DisplayStatusEffectIcon && CheckModifierTag(modifierTag, appliedMove.StatusEffectTag))
                    {
                        targetList.Add(new CombatantModifierPair(combatant, appliedMove));
                        numModifiers--;
                    }
                }
            }
        }

        // The random trim happens only in the overall mode. In perCharacter mode the per-combatant
        // caps already bound the result.
        if (amount < targetList.Count && !perCharacter)
        {
            // Since we have more targets than the ability calls for, we should only keep the random
            // amount, specified by the ability.
            IRandomNumberGenerator randomNumberGen = CombatUtils.BattleRandomNumberGenerator;
            while (targetList.Count > amount)
            {
                // For example, with amount 2 and 5 matches, three random removals leave 2 entries,
                // still in their original relative order.
                int randomIndex = randomNumberGen.Range(0, targetList.Count);
                targetList.RemoveAt(randomIndex);
            }
        }

        return targetList;
    }

    /// <summary>
    /// Applies the same tag, icon, type and stat filters as GetModifiersFromCombatants but with no
    /// count limit and no random trimming. It returns every match, grouped by combatant, with
    /// modifiers before applied moves. The list is newly allocated and belongs to the caller.
    /// </summary>
    public static List<CombatantModifierPair> GetCombatantsWithModsAndMoves(List<CombatantInstance> combatants,
        CombatAbility.StatusEffectTagOptions modifierTag, CombatAbility.ModifierKindOptions modifierKind, 
        string modifierType, HeroStat stat)
    {
        List<CombatantModifierPair> targetList = new List<CombatantModifierPair>();

        // Iterate over combatants and collect their matching
        // modifiers.
        for (int combatantIndex = 0, cnt = combatants.Count; combatantIndex < cnt; combatantIndex++)
        {
            CombatantInstance combatant = combatants[combatantIndex];

            // Skip dead characters.
            if (combatant.IsDead)
            {
                continue;
            }

            // Check normal modifiers.
            if (modifierKind == CombatAbility.ModifierKindOptions.All || modifierKind == CombatAbility.ModifierKindOptions.Modifier)
            {
                for (int modIndex = 0; modIndex < combatant.ModifierList.Count; modIndex++)
                {
                    CharacterModifier characterModifier = combatant.ModifierList[modIndex];
                    CombatAbility.StatusEffectTagType statusEffectTag = characterModifier.Modifier.Tag;
                    if (characterModifier.Modifier.DisplayStatusEffectIcon && CheckModifierTag(modifierTag, statusEffectTag))
                    {
                        // Filter modifiers, by modifier-type. (Passing in an empty string, means don't filter.)
                        if(!string.IsNullOrEmpty(modifierType) && modifierType != characterModifier.Modifier.Type)
                        {
                            continue;
                        }

                        // We also want to filter StatModifier's by specific Hero stat.
                        if(modifierType == typeof(StatModifier).Name)
                        {
                            StatModifier statModifier = characterModifier.Modifier as StatModifier;
                            if(stat != HeroStat.Any && stat != statModifier.Stat)
                            {
                                continue;
                            }
                        }

                        targetList.Add(new CombatantModifierPair(combatant, characterModifier));
                    }
                }
            }

            // Check applied move effects.
            if (modifierKind == CombatAbility.ModifierKindOptions.All || modifierKind == CombatAbility.ModifierKindOptions.Move)
            {
                for (int moveIndex = 0; moveIndex < combatant.AppliedMoveList.Count; moveIndex++)
                {
                    MoveInstance appliedMove = combatant.AppliedMoveList[moveIndex];
                    if (appliedMove.DisplayStatusEffectIcon && CheckModifierTag(modifierTag, appliedMove.StatusEffectTag))
                    {
                        targetList.Add(new CombatantModifierPair(combatant, appliedMove));
                    }
                }
            }
        }

        return targetList;
    }


}
