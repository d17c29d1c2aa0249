/*
 * AI controller for an enraged combatant. If the combatant has an enrage target, it picks the
 * first executable Basic move and aims it at that target. Without an enrage target it returns true
 * with an empty decision, which is a skip.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class EnrageCharacterController : AICharacterController
{

	// Returns Type of controller.
	public override CharacterControllerType Type { get { return CharacterControllerType.EnrageCharacterController; } }

	// Try to make a decisions.
	public override bool TryMakeDecision(GlobalConfigManager globalConfig, BattleModel battleModel, CombatantInstance combatant, List<CombatantInstance> potentialTargets, ref CharacterControllerDecision decision)
	{
		decision.Move = null;
		decision.PriorityTarget = null;

		CombatantInstance enrageTarget = combatant.GetEnrageTarget(potentialTargets);
		if(enrageTarget == null)
		{
			return true;
		}

		// All three pooled lists and the execution info are returned at the end. The loop exits
		// with break rather than return, so those releases always run.
		List<MoveInstance> availableMoves = CombatUtils.GetMoveList();
		List<MoveInstance> basicMoves = CombatUtils.GetMoveList();
		List<MoveHistory> history = CombatUtils.GetMoveHistoryList();
		battleModel.GetMovesHistory(history);
		combatant.FindAvailableAIMoves(availableMoves, potentialTargets, history);
		CombatUtils.FilterAbilitiesByAbilityType(CombatAbility.AbilityMoveType.Basic, availableMoves, basicMoves);

		MoveExecutionInfo execInfo = CombatUtils.GetMoveExecutionInfo();
		// The enrage target is set as the priority target, so CanExecute judges each move with
		// that target in place.
		execInfo.Setup(combatant, potentialTargets, enrageTarget, history, combatant, combatant, MoveExecutionType.Selected, false);

		// Basic moves are tried in the order FindAvailableAIMoves produced them. If none can
		// execute, Move stays null and the turn is a skip even though true is returned.
		for (int i = 0; i < basicMoves.Count; ++i)
		{
			MoveInstance move = basicMoves[i];
			if(move.CanExecute(execInfo))
			{
				decision.Move = move;
				decision.PriorityTarget = enrageTarget;
				break;
			}
		}
        
		CombatUtils.PutMoveExecutionInfo(execInfo);
		CombatUtils.PutMoveList(basicMoves);
		CombatUtils.PutMoveList(availableMoves);
		CombatUtils.PutMoveHistoryList(history);

		return true;
	}
	
}
