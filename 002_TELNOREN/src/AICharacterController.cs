/* 
    Test Class, this emulates the current random target/random move that we have now.
*/

using System.Collections.Generic;
using UnityEngine;
using static CombatUtils;

/// <summary>
/// Picks a move and a target without scoring moves against each other. TryMakeDecision takes the
/// first move, counting from the end of the available list, that can execute and for which
/// FindTargets finds at least one target. The targets come from fixed rules keyed on the move's
/// first ability type.
/// </summary>
public class AICharacterController : AbstractCharacterController
{
    private static Dictionary<string, int> bbk;
    public override CharacterControllerType Type
    {
        get { return CharacterControllerType.AICharacterController; }
    }

    /// <summary>
    /// Returns false only while the battle is paused. Otherwise it returns true even when no move
    /// qualifies, and in that case decision is left as it was. Every list and the execution info
    /// are borrowed from the CombatUtils pools and handed back before returning.
    /// </summary>
    public override bool TryMakeDecision(GlobalConfigManager globalConfig, BattleModel battleModel, CombatantInstance combatant, List<CombatantInstance> potentialTargets, ref CharacterControllerDecision decision)
    {
        if (battleModel.Paused)
        {
            return false;
        }

        // Attempt to find a move that can be used by this combatant, we need at least one target
        //  that can be real or filled with the teamate (fake combatant).
        MoveInstance move = null;

        // One target list is shared by every candidate move and is never cleared between them.
        // This works because the loop only goes on to another move while the list is still empty.
        List<CombatantInstance> targets = CombatUtils.GetCombatantList();
        bool foundMove = false;

        List<MoveHistory> history = GetMoveHistoryList();
        battleModel.GetMovesHistory(history);

        List<MoveInstance> availableMoves = GetMoveList();
        combatant.FindAvailableAIMoves(availableMoves, potentialTargets, history);
        int numMoves = availableMoves.Count;

        MoveExecutionInfo moveExecInfo = GetMoveExecutionInfo();
        // One execution info, set up with the caster as both source and owner and with no chosen
        // target, is used for the CanExecute check of every candidate move.
        moveExecInfo.Setup(combatant, potentialTargets, null, history, combatant, combatant, MoveExecutionType.Selected, false);

        // Walks the list backwards, so with three moves it tries index 2, then 1, then 0. A later
        // entry in availableMoves therefore always beats an earlier one.
        while (!foundMove && numMoves > 0)
        {
            numMoves -= 1;
            move = availableMoves[numMoves];

            if (move.CanExecute(moveExecInfo))
            {
                FindTargets(globalConfig, move, combatant, potentialTargets, targets);
                if (targets.Count > 0)
                {
                    foundMove = true;
                }
            }
        }
        // The execution info is only needed for CanExecute, so it goes back to its pool as soon as
        // the search ends.
        PutMoveExecutionInfo(moveExecInfo);

        // When nothing qualified, move still holds the last move tried, so the decision is written
        // only under foundMove.
        if (foundMove)
        {
            decision.Move = move;
            if (targets.Count > 0)
            {
                // Just using the first target, no smarts in this class
                decision.PriorityTarget = targets[0];
            }
        }

        // The decision keeps the combatant reference, not the list, so the pooled lists can be
        // returned once the fields are set.
        PutMoveList(availableMoves);
        PutCombatantList(targets);
        PutMoveHistoryList(history);

        // The decision should now be made, return true and exit
        return true;
    } 

    /*
     * Rule based target finding for the AI, that are primarily used to override the basic
     * random selection logic.
     */
    public virtual void FindTargets(GlobalConfigManager globalConfig, MoveInstance move, CombatantInstance combatant, List<CombatantInstance> potentialTargets, List<CombatantInstance> foundTargets)
    {
        // Record the target type for this move since it will be used to find the initial targets.
        var targetSelf = move.TargetType == CombatAbility.AbilityTargetType.TargetSelf;
        // A friendly move includes the caster among its candidates unless its target type is
        // Teammate or FriendlyAOEExcludeSelf. Enemy moves never set this flag.
        var includeSelfFriendly = move.TargetsFriendly && (move.TargetType != CombatAbility.AbilityTargetType.Teammate && move.TargetType != CombatAbility.AbilityTargetType.FriendlyAOEExcludeSelf);

        // Every branch only appends to foundTargets. An ability type with no case logs an error
        // and adds nothing, so TryMakeDecision goes on to the next move.
        switch (move.FirstAbilityType)
        {
            // This move's first ability is the damage combat ability
            case "DamageCombatAbility":
                FindDamageCombatAbilityTarget(globalConfig.attackMatchups, move.TargetsAoE, combatant, potentialTargets, foundTargets);
                break;

            // This move's first ability is ApplyMove, which is generally used to apply either a damage or heal move
            case "ApplyMoveCombatAbility":
                // The referenced move is loaded by id, and its first ability decides between
                // damage and heal targeting. The AoE flag still comes from the outer move. Any
                // other applied type adds no targets.
                ApplyMoveCombatAbility applyMove = move.Abilities[0] as ApplyMoveCombatAbility;
                string moveId = applyMove.MoveId;
                MoveInstance appliedMove = combatant.LoadMoveFromCache(moveId);
                if (appliedMove.FirstAbilityType == "DamageCombatAbility")
                {
                    FindDamageCombatAbilityTarget(globalConfig.attackMatchups, move.TargetsAoE, combatant, potentialTargets, foundTargets);
                }
                else if (appliedMove.FirstAbilityType == "HealCombatAbility")
                {
                    FindHealCombatAbilityTarget(globalConfig.targetHealPercentage, targetSelf, includeSelfFriendly, move.TargetsAoE, combatant, potentialTargets, foundTargets);
                }
                break;

            // Target with the addition of a shield, either self or friendly
            case "AddShieldAbility":
                // Shields first go to allies that are below the heal threshold. If none are below
                // it, the general target search lets the shield land on any valid live target.
                FindHealCombatAbilityTarget(globalConfig.targetHealPercentage, targetSelf, includeSelfFriendly, move.TargetsAoE, combatant, potentialTargets, foundTargets);
                // Nobody found with health to try and heal, kinda a hack, let any potential target be this move's target.
                if (foundTargets.Count == 0)
                {
                    FindPotentialTargets(targetSelf, move.TargetsFriendly, includeSelfFriendly, move.TargetsAoE, combatant, potentialTargets, foundTargets);
                }
                break;

            // Target with the addition of heal, either self or friendly
            case "HealCombatAbility":
                FindHealCombatAbilityTarget(globalConfig.targetHealPercentage, targetSelf, includeSelfFriendly, move.TargetsAoE, combatant, potentialTargets, foundTargets);
                break;

            // *Note: Abilities below use the inheritance tree from Modifiers, where StatModifiers
            //          are also used on Immunity, Invisibility and Taunt.  This is why we have to 
            //          check these here, and assume that a StatModifier is StatModifier only.
            case "ApplyModifierAbility":
                {
                    ApplyModifierAbility applyMod = move.Abilities[0] as ApplyModifierAbility;
                    if (applyMod != null)
                    {
                        bool isStatMod = applyMod.Modifier is StatModifier;
                        bool isInvisMod = applyMod.Modifier is InvisibilityModifier;
                        bool isImmMod = applyMod.Modifier is ImmunityModifier;
                        bool isTauntMod = applyMod.Modifier is TauntModifier;
                        // Stat, invisibility and immunity modifiers always look for targets. A
                        // taunt modifier does so only when ShouldUseTaunt agrees. Any other
                        // modifier type leaves foundTargets empty, so this move is skipped.
                        if (isStatMod || isInvisMod || isImmMod || (isTauntMod && ShouldUseTaunt(combatant, potentialTargets)))
                        {
                            FindPotentialTargets(targetSelf, move.TargetsFriendly, includeSelfFriendly, move.TargetsAoE, combatant, potentialTargets, foundTargets);
                        }
                    }
                }
                break;
            // Target this combatant and potential allies that are dead
            case "ReviveCombatAbility":
                FindReviveCombatAbilityTarget(move.TargetsAoE, includeSelfFriendly, combatant, potentialTargets, foundTargets);
                break;
            case "RemoveByTagAbility":
                {
                    RemoveByTagAbility removeByTagAbility = move.Abilities[0] as RemoveByTagAbility;
                    if (removeByTagAbility != null)
                    {
                        // Passing true for AoE collects every valid live candidate rather than one
                        // random pick. Single-target moves then narrow this to the combatant
                        // carrying the most modifiers with the ability's tag. If the helper
                        // returns null, the whole candidate list is left in place.
                        FindPotentialTargets(targetSelf, move.TargetsFriendly, includeSelfFriendly, true, combatant, potentialTargets, foundTargets);
                        if (!move.TargetsAoE)
                        {
                            var bestTarget = CombatSimHelpers.GetCombatantWithMostModifiers(foundTargets, removeByTagAbility.ModifierTag, HeroStat.Any);
                            if (bestTarget != null)
                            {
                                foundTargets.Clear();
                                foundTargets.Add(bestTarget);
                            }
                        }
                    }
                }
                break;
            case "QueueMoveCombatAbility":
                {
                    QueueMoveCombatAbility queueMoveCombatAbility = move.Abilities[0] as QueueMoveCombatAbility;
                    if (queueMoveCombatAbility != null)
                    {
                        // For a single-target move, the one kept is drawn with the battle random
                        // generator, over whatever the general search returned.
                        FindPotentialTargets(targetSelf, move.TargetsFriendly, includeSelfFriendly, move.TargetsAoE, combatant, potentialTargets, foundTargets);
                        if (!move.TargetsAoE)
                        {
                            // Random Target
                            CombatantInstance target = null;
                            if (foundTargets.Count > 0)
                            {
                                target = foundTargets[CombatUtils.BattleRandomNumberGenerator.Range(0, foundTargets.Count)];
                                foundTargets.Clear();
                                foundTargets.Add(target);
                            }
                        }
                    }
                }
                break;
            case "StealModifierAbility":
                {
                    StealModifierAbility stealModMove = move.Abilities[0] as StealModifierAbility;
                    if (stealModMove != null)
                    {
                        // This follows the same rule as the remove-by-tag case, but uses the steal
                        // ability's modifier tag.
                        FindPotentialTargets(targetSelf, move.TargetsFriendly, includeSelfFriendly, true, combatant, potentialTargets, foundTargets);
                        if (!move.TargetsAoE)
                        {
                            var bestTarget = CombatSimHelpers.GetCombatantWithMostModifiers(foundTargets, stealModMove.ModifierTag, HeroStat.Any);
                            if (bestTarget != null)
                            {
                                foundTargets.Clear();
                                foundTargets.Add(bestTarget);
                            }
                        }
                    }
                }
                break;
            default:
                Debug.LogError("move.FirstAbilityType [" + move.FirstAbilityType + "] is not supported in FindTargets");
                break;
        }
    }

    /// <summary>
    /// Counts the caster's faction in potentialTargets. Teammates exclude the caster, while taunt
    /// modifiers are counted on everyone in the faction, the caster included. The result is true
    /// only when nobody taunts and at least one teammate exists. Example: the caster and two allies
    /// with no taunts gives true. If the caster alone already taunts, the result is false.
    /// </summary>
    private bool ShouldUseTaunt(CombatantInstance combatant, List<CombatantInstance> potentialTargets)
    {
        string tauntModifierTypeName = typeof(TauntModifier).Name;
        int tauntTotal = 0;
        int teammates = 0;
        for (int i = 0; i < potentialTargets.Count; i++)
        {
            if (potentialTargets[i].FactionID == combatant.FactionID)
            {
                if(potentialTargets[i].Id != combatant.Id)
                {
                    teammates++;
                }

                for (int j = 0; j < potentialTargets[i].ModifierList.Count; j++)
                {
                    if (potentialTargets[i].ModifierList[j].Modifier.HasModifierTypeInTree(tauntModifierTypeName)){
                        tauntTotal++;
                    }
                }
            }
        }
        return tauntTotal == 0 && teammates > 0;
    }

    /// <summary>
    /// A self-targeting move returns the caster alone, with no alive check. Friendly moves search
    /// allies whatever the AoE flag is. Enemy moves use the whole-team search for AoE and the
    /// single-target search otherwise.
    /// </summary>
    private void FindPotentialTargets(bool targetSelf, bool targetFriendly, bool includeSelfFriendly, bool targetAoE, CombatantInstance combatant, List<CombatantInstance> potentialTargets, List<CombatantInstance> foundTargets)
    {
        if (targetSelf)
        {
            foundTargets.Add(combatant);
            return;
        }

        List<CombatantInstance> noTargets = CombatUtils.GetCombatantList();
        if (targetFriendly)
        {
            TargetUtils.FindFriendlyTargets(combatant, potentialTargets, noTargets, includeSelfFriendly);
        }
        else if (targetAoE)
        {
            TargetUtils.FindEnemyTargets(combatant, potentialTargets, noTargets);
        }
        else
        {
            TargetUtils.FindEnemySingleTargets(combatant, potentialTargets, noTargets);
        }

        // Make sure we are only targeting alive combatants
        TargetUtils.FilterTargetsByAliveStatus(CombatAbility.TargetStatusType.Alive, noTargets);

        // AoE keeps every live candidate. A single-target move keeps one, picked with
        // UnityEngine.Random.Range, whose int overload excludes the upper bound. The battle random
        // generator is not used here.
        if (targetAoE)
        {
            foundTargets.AddRange(noTargets);
        }
        else if (noTargets.Count > 0)
        {
            // Random target
            int index = Random.Range(0, noTargets.Count);
            foundTargets.Add(noTargets[index]);
        }

        PutCombatantList(noTargets);
    }

    /// <summary>
    /// An AoE damage move takes every live enemy. A single-target move ranks the live enemies by
    /// damage matchup and then takes the one with the least current health within the best tier.
    /// </summary>
    private void FindDamageCombatAbilityTarget(CombatUtils.Matchup[] matchups, bool targetsWholeTeam, CombatantInstance combatant, List<CombatantInstance> potentialTargets, List<CombatantInstance> foundTargets)
    {
        List<CombatantInstance> noTargets = CombatUtils.GetCombatantList();
        if (targetsWholeTeam)
        {
            TargetUtils.FindEnemyTargets(combatant, potentialTargets, noTargets);
        }
        else
        {
            TargetUtils.FindEnemySingleTargets(combatant, potentialTargets, noTargets);
        }
        TargetUtils.FilterTargetsByAliveStatus(CombatAbility.TargetStatusType.Alive, noTargets);

        if (targetsWholeTeam)
        {
            for (int i = 0, count = noTargets.Count; i < count; ++i)
            {
                CombatantInstance target = noTargets[i];
                if (!target.IsDead)
                {
                    foundTargets.Add(target);
                }
            }
        }
        else
        {
            // The matchup is chosen by the caster's damage type and then indexed by each target's
            // damage type inside FindDamageTargets.
            Matchup m = GetMatchup(matchups, combatant);

            List<CombatantInstance> prioritizedTargets = CombatUtils.GetCombatantList();
            FindDamageTargets(m, combatant, noTargets, prioritizedTargets);

            CombatantInstance target = GetLowestStaminaTarget(prioritizedTargets);
            if (target != null)
            {
                foundTargets.Add(target);
            }
            PutCombatantList(prioritizedTargets);
        }

        PutCombatantList(noTargets);
    }

    /// <summary>
    /// Only allies below the heal threshold are eligible. An AoE heal takes all of them. Otherwise,
    /// and also for AoE when none qualify, the one with the lowest current health is taken, which
    /// adds nothing when the list is empty.
    /// </summary>
    private void FindHealCombatAbilityTarget(float targetPercentage, bool targetSelf, bool includeSelfFriendly, bool targetsWholeTeam, CombatantInstance combatant, List<CombatantInstance> potentialTargets, List<CombatantInstance> foundTargets)
    {
        List<CombatantInstance> noTargets = CombatUtils.GetCombatantList();
        TargetUtils.FindFriendlyTargets(combatant, potentialTargets, noTargets, includeSelfFriendly);

        List<CombatantInstance> prioritizedTargets = CombatUtils.GetCombatantList();
        FindHealableTargets(combatant, targetSelf, noTargets, targetPercentage, prioritizedTargets);
        if (targetsWholeTeam && prioritizedTargets.Count > 0)
        {
            foundTargets.AddRange(prioritizedTargets);
        }
        else
        {
            CombatantInstance target = GetLowestStaminaTarget(prioritizedTargets);
            if (target != null)
            {
                foundTargets.Add(target);
            }
        }

        PutCombatantList(prioritizedTargets);
        PutCombatantList(noTargets);
    }

    /// <summary>
    /// Allies are filtered down to dead ones. An AoE revive takes all of them, while a single
    /// revive takes the first dead one in list order.
    /// </summary>
    private void FindReviveCombatAbilityTarget(bool targetsWholeTeam, bool includeSelf, CombatantInstance combatant, List<CombatantInstance> potentialTargets, List<CombatantInstance> foundTargets)
    {
        List<CombatantInstance> noTargets = CombatUtils.GetCombatantList();
        TargetUtils.FindFriendlyTargets(combatant, potentialTargets, noTargets, includeSelf);
        TargetUtils.FilterTargetsByAliveStatus(CombatAbility.TargetStatusType.Dead, noTargets);
        if (targetsWholeTeam)
        {
            foundTargets.AddRange(noTargets);
        }
        else
        {
            var deadTarget = GetDeadTarget(noTargets);
            if (deadTarget != null)
            {
                foundTargets.Add(deadTarget);
            }
        }
        PutCombatantList(noTargets);
    }

    /// <summary>
    /// Returns the first entry, in array order, whose attacker equals the caster's damage type, or
    /// null when none does.
    /// </summary>
    private Matchup GetMatchup(Matchup[] matchups, CombatantInstance combatant)
    {
        Matchup m = null;

        for (int i = 0, count = matchups.Length; i < count; ++i)
        {
            Matchup match = matchups[i];

            if (match.attacker == combatant.DamageType)
            {
                m = match;
                break;
            }
        }
        return m;
    }

    /// <summary>
    /// Sorts each target by the severity the matchup gives its damage type, then adds only the best
    /// non-empty tier, Strong before Normal before Weak. Example: A is Strong, B is Weak and C is
    /// Strong, so foundTargets gets A and C. Any severity outside these three values is dropped.
    /// </summary>
    private void FindDamageTargets(Matchup matchups, CombatantInstance combatant, List<CombatantInstance> potentialTargets, List<CombatantInstance> foundTargets)
    {
        List<CombatantInstance> strongTargets = CombatUtils.GetCombatantList();
        List<CombatantInstance> normalTargets = CombatUtils.GetCombatantList();
        List<CombatantInstance> weakTargets = CombatUtils.GetCombatantList();

        for (int i = 0, count = potentialTargets.Count; i < count; ++i)
        {
            CombatantInstance target = potentialTargets[i];

            BattleManager.DamageType type = target.DamageType;
            CombatUtils.AttackSeverity severity = matchups.severity[type];
            switch (severity)
            {
                case AttackSeverity.Strong:
                    strongTargets.Add(target);
                    break;
                case AttackSeverity.Normal:
                    normalTargets.Add(target);
                    break;
                case AttackSeverity.Weak:
                    weakTargets.Add(target);
                    break;
            }
        }

        // Add the first array that has combatants in it.
        if (strongTargets.Count > 0)
        {
            foundTargets.AddRange(strongTargets);
        }
        else if (normalTargets.Count > 0)
        {
            foundTargets.AddRange(normalTargets);
        }
        else
        {
            foundTargets.AddRange(weakTargets);
        }

        PutCombatantList(weakTargets);
        PutCombatantList(normalTargets);
        PutCombatantList(strongTargets);
    }

    // We want to target the lowest stamina on the enemy team.
    private CombatantInstance GetLowestStaminaTarget(List<CombatantInstance> potentialTargets)
    {
        // Compares CurrentHealth. The strict greater-than keeps the earlier entry on ties, so
        // healths 50, 30, 30 pick the second entry. An empty list returns null.
        CombatantInstance target = null;
        for (int i = 0, count = potentialTargets.Count; i < count; ++i)
        {
            CombatantInstance potential = potentialTargets[i];
            if (target == null)
            {
                target = potential;
            }
            else if (target.CurrentHealth > potential.CurrentHealth)
            {
                target = potential;
            }
        }
        return target;
    }

    /// <summary>
    /// With targetSelf, only the caster is checked and the candidate list is ignored. A combatant
    /// qualifies only while alive and strictly below targetPercentage, in the same units as
    /// HealthPercentage.
    /// </summary>
    private void FindHealableTargets(CombatantInstance combatant, bool targetSelf, List<CombatantInstance> potentialTargets, float targetPercentage, List<CombatantInstance> foundTargets)
    {
        if (targetSelf)
        {
            if (!combatant.IsDead && combatant.HealthPercentage < targetPercentage)
            {
                foundTargets.Add(combatant);
            }
        }
        else
        {
            for (int i = 0, count = potentialTargets.Count; i < count; ++i)
            {
                CombatantInstance target = potentialTargets[i];
                if (!target.IsDead && target.HealthPercentage < targetPercentage)
                {
                    foundTargets.Add(target);
                }
            }
        }
    }

    /// <summary>
    /// Returns the first dead entry in list order, or null when all are alive.
    /// </summary>
    private CombatantInstance GetDeadTarget(List<CombatantInstance> potentialTargets)
    {
        CombatantInstance target = null;
        for (int i = 0, count = potentialTargets.Count; i < count; ++i)
        {
            CombatantInstance potential = potentialTargets[i];
            if (potential.IsDead)
            {
                target = potential;
                break;
            }
        }
        return target;
    }
}
