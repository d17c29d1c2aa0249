/*
 * Simple AI that walks the combatant's move list from last to first. It picks the first move that
 * can execute and for which FindTargets yields at least one target, then aims at the first target
 * found. If the chosen move's id is the FTUE end flag, it also trims potentialTargets and fires
 * the resign-defenders event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Super simple AI, picks the last available move that has targets.
/// </summary>
public class FTUEAICharacterController : AICharacterController
{

	// Returns Type of controller.
	public override CharacterControllerType Type { get { return CharacterControllerType.FTUEAICharacterController; } }

	// Try to make a decisions.
	public override bool TryMakeDecision(GlobalConfigManager globalConfig, BattleModel battleModel, CombatantInstance combatant, List<CombatantInstance> potentialTargets, ref CharacterControllerDecision decision)
	{
		int count = combatant.MoveList.Count;
		MoveInstance move = null;
		List<CombatantInstance> targets = CombatUtils.GetCombatantList();
		bool foundTarget = false;
		List<MoveHistory> history = CombatUtils.GetMoveHistoryList();
		battleModel.GetMovesHistory(history);
		MoveExecutionInfo execInfo = CombatUtils.GetMoveExecutionInfo();
		execInfo.Setup(combatant, potentialTargets, null, history, combatant, combatant, MoveExecutionType.Selected, false);

		// Example with three moves: count starts at 3 and is decremented before indexing, so moves
		// 2, 1 and 0 are tried in that order. If none qualifies, the decision is left as it was.
		while (!foundTarget && count > 0)
		{
			count--;
			move = combatant.MoveList[count];
			if (move.CanExecute(execInfo))
			{
				FindTargets(globalConfig, move, combatant, potentialTargets, targets);
				if (targets.Count > 0)
				{
					foundTarget = true;
				}
			}
		}

		if (foundTarget)
		{
			// The id comparison ignores case.
			if(move.Id.Equals(FTUESeenFlags.FTUEEnd, StringComparison.InvariantCultureIgnoreCase))
			{
				// This changes the caller's potentialTargets list, removing every combatant whose
				// ProtoId is not one of the two listed prototypes.
				potentialTargets.RemoveAll(x => x.ProtoId != "proto_superman_b" && x.ProtoId != "proto_lexluthor_b");			
				battleModel.EventManager.TriggerEvent(new ObjectEvent(BattleManager.ResignDefendersEvent, null));
			}

			decision.Move = move;
			if (targets.Count > 0)
			{
				decision.PriorityTarget = targets[0];
			}
		}
		CombatUtils.PutCombatantList(targets);
		CombatUtils.PutMoveHistoryList(history);
		CombatUtils.PutMoveExecutionInfo(execInfo);

		return true;
	}
}
