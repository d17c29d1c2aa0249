/*
 * Chooses a move through an AI profile and then picks a target for it. TryMakeDecision collects
 * the available moves and the move history, selects an AI set from those moves, builds a profile
 * mask, and asks the battle model for a profile selection that names a move type. That type is
 * resolved to one of the caster's moves, and the candidate targets are narrowed to valid live
 * ones. When the selection is flagged optimal and the move has an AI ability prototype, the
 * prototype's search conditions pick the target. Otherwise a random valid target is drawn.
 */
using System.Collections.Generic;
using UnityEngine;

public class AICharacterControllerV2 : AbstractCharacterController 
{
    public override CharacterControllerType Type
    {
        get { return CharacterControllerType.AICharacterControllerV2; }
    }

    public override void Setup()
    {

    }

    /// <summary>
    /// Returns false only while paused. Otherwise it always returns true, even when PriorityTarget
    /// ends up null.
    /// </summary>
    public override bool TryMakeDecision(GlobalConfigManager globalConfig, BattleModel battleModel, 
        CombatantInstance combatant, List<CombatantInstance> potentialTargets, ref CharacterControllerDecision decision)
    {
        if (battleModel.Paused)
        {
            return false;
        }


        AIDebug.Log(combatant.ProtoId + " is choosing an ability");
        // Attempt to find a move that can be used by this combatant, we need at least one target
        //  that can be real or filled with the teamate (fake combatant).
        List<MoveInstance> availableMoves = CombatUtils.GetMoveList();

        List<MoveHistory> history = CombatUtils.GetMoveHistoryList();
        battleModel.GetMovesHistory(history);

        List<CombatantInstance> noTargets = CombatUtils.GetCombatantList();
        // This list is allocated directly rather than taken from the pool, so it is not returned
        // below.
        List<CombatantInstance> currentCombatants = new List<CombatantInstance>();
        battleModel.GetAllCurrentCombatants(currentCombatants);
        combatant.FindAvailableAIMoves(availableMoves, potentialTargets, history);

        //Pull an aiSet from the moves list
        AISet moveSet = CombatUtils.SelectAISet(availableMoves);

        //Build a mask for the decision
        AIProfileMask mask = AIMoveCancelFilter.BuildAiProfileMask(combatant, currentCombatants, potentialTargets, history, availableMoves);
        //This line sets an abilityResultData object decided by the battle
        var decisionResult = battleModel.GetAIProfileSelection(combatant.GetAIProfileID(), moveSet, mask);

        MoveInstance selectedMove = combatant.GetSelectableMoveByType(decisionResult.moveType);
        DebugUtils.Assert(selectedMove != null, combatant.ProtoId, " AICharacterControllerV2 unable to select a proper ability!");
        //Set the move
        decision.Move = selectedMove;
        List<CombatantInstance> attackableTargets = CombatUtils.GetCombatantList();
        // The candidates are first narrowed by the selected move's target type into
        // attackableTargets. FilterAliveTargets then writes the survivors into noTargets, and that
        // is the only list either target picker sees.
        TargetUtils.GetTargetsByTargetType(combatant, selectedMove.TargetType, potentialTargets, attackableTargets);
        TargetUtils.FilterAliveTargets(selectedMove, attackableTargets, noTargets);

        AIDebug.Log("Selected Ability: " + selectedMove.Id);
        // Both conditions are needed because the optimal path reads the move's AI ability
        // prototype.
        if (decisionResult.optimal && selectedMove.AIAbilityProto != null) {
            //Set the target via the AI
            AIDebug.Log("Getting Optimal Target");
            decision.PriorityTarget = GetOptimalTarget(combatant, selectedMove, noTargets);
            // PriorityTarget can be null when no target survives filtering.
            AIDebug.Log("Chose target: " + decision.PriorityTarget?.ProtoId);
        } else {
            AIDebug.Log("Getting Random Target");
            decision.PriorityTarget = GetRandomTarget(combatant, selectedMove, noTargets);
            AIDebug.Log("Chose target: " + decision.PriorityTarget?.ProtoId);
        }

        CombatUtils.PutCombatantList(noTargets);
        CombatUtils.PutCombatantList(attackableTargets);
        CombatUtils.PutMoveList(availableMoves);
        CombatUtils.PutMoveHistoryList(history);
        // The decision should now be made, return true and exit
        return true;
    }

    /// <summary>
    /// Filters again by target type, then applies the prototype's search conditions in order, each
    /// one narrowing the previous result. The loop stops as soon as one or no candidates remain.
    /// Example: four candidates, with the first condition leaving two and the second leaving one,
    /// ends the loop and selects that one. If a condition leaves none, the result is null.
    /// </summary>
    private CombatantInstance GetOptimalTarget(CombatantInstance combatant, MoveInstance ability, List<CombatantInstance> potentialTargets)
    {
        CombatantInstance selectedTarget = null;
        AIAbilityPrototype targetProto = ability.AIAbilityProto;


        AIDebug.Log($"Using ability AI {ability.AIAbilityProto.ProtoID}");
        List<CombatantInstance> firstFilterTargets = CombatUtils.GetCombatantList();
        List<CombatantInstance> lastFilterTargets = CombatUtils.GetCombatantList();
        TargetUtils.GetTargetsByTargetType(combatant, ability.TargetType, potentialTargets, firstFilterTargets);

        for (int i = 0; i < targetProto.SearchConditions.Count && firstFilterTargets.Count > 1; i++)
        {
            TargetUtils.FilterTargetsBySearchCondition(combatant, targetProto.SearchConditions[i], firstFilterTargets, lastFilterTargets);
            firstFilterTargets.Clear();
            firstFilterTargets.AddRange(lastFilterTargets);
            lastFilterTargets.Clear();
        }

        // lastFilterTargets is always empty at this point, because each pass clears it and it is
        // never filled otherwise, so this copies the final set.
        lastFilterTargets.AddRange(firstFilterTargets);

        if (lastFilterTargets.Count >= 1)
        {
            // This draw uses UnityEngine.Random, not the battle random generator that
            // GetRandomTarget uses.
            int index = Random.Range(0, lastFilterTargets.Count);
            selectedTarget = lastFilterTargets[index];
        }

        CombatUtils.PutCombatantList(firstFilterTargets);
        CombatUtils.PutCombatantList(lastFilterTargets);

        return selectedTarget;
    }

    /// <summary>
    /// Maps the target type to a candidate pool. All three enemy types use the single-target enemy
    /// search. Teammate, FriendlyRandom and FriendlyAOEExcludeSelf leave the caster out.
    /// FriendlySingle and FriendlyAOE keep the caster in. Any other type logs a message and yields
    /// null.
    /// </summary>
    private CombatantInstance GetRandomTarget(CombatantInstance combatant, MoveInstance move, List<CombatantInstance> potentialTargets)
    {
        CombatantInstance target = null;

        List<CombatantInstance> tempPotentialTargets = CombatUtils.GetCombatantList();

        switch (move.TargetType)
        {
            case CombatAbility.AbilityTargetType.EnemySingle:
            case CombatAbility.AbilityTargetType.EnemyRandom:
            case CombatAbility.AbilityTargetType.EnemyAOE:
                {
                    TargetUtils.FindEnemySingleTargets(combatant, potentialTargets, tempPotentialTargets);
                    break;
                }
            case CombatAbility.AbilityTargetType.FriendlyRandom:
            case CombatAbility.AbilityTargetType.FriendlyAOEExcludeSelf:
            case CombatAbility.AbilityTargetType.Teammate:
                {
                    TargetUtils.FindFriendlyTargets(combatant, potentialTargets, tempPotentialTargets, false);
                    break;
                }
            case CombatAbility.AbilityTargetType.FriendlySingle:
            case CombatAbility.AbilityTargetType.FriendlyAOE:
                {
                    TargetUtils.FindFriendlyTargets(combatant, potentialTargets, tempPotentialTargets, true);
                    break;
                }
            case CombatAbility.AbilityTargetType.TargetSelf:
                {
                    tempPotentialTargets.Add(combatant);
                    break;
                }
            default:
                {
                    LoggingManager.Log("AICharacterControllerV2::GetRandomTarget: type = " + move.TargetType + " is not supported.");
                    break;
                }
        }

        if (tempPotentialTargets.Count > 0)
        {
            int index = CombatUtils.BattleRandomNumberGenerator.Range(0, tempPotentialTargets.Count);
            target = tempPotentialTargets[index];
        }

        CombatUtils.PutCombatantList(tempPotentialTargets);

        return target;
    }

    public override void Teardown()
    {

    }
}
