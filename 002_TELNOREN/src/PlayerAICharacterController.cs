/*
 * Picks an AI move for a player-side combatant. It gathers the available AI moves using the
 * battle's move history, tries them from the end of the list backwards, and takes the first one
 * that can execute and yields at least one target, using that target as the priority target. The
 * pooled lists and execution info taken from CombatUtils are returned before the method exits.
 */
using System.Collections.Generic;

public class PlayerAICharacterController : AICharacterController
{
    public PlayerAICharacterController()
    {
    }

    public override CharacterControllerType Type
    {
        get { return CharacterControllerType.PlayerAICharacterController; }
    }

    public override bool TryMakeDecision(GlobalConfigManager globalConfig, BattleModel battleModel, CombatantInstance combatant,
        List<CombatantInstance> potentialTargets, ref CharacterControllerDecision decision)
    {
        MoveInstance move = null;
        List<CombatantInstance> targets = CombatUtils.GetCombatantList();

        bool foundMove = false;

        List<MoveInstance> availableMoves = CombatUtils.GetMoveList();
        List<MoveHistory> moveHistory = CombatUtils.GetMoveHistoryList();
        battleModel.GetMovesHistory(moveHistory);
        combatant.FindAvailableAIMoves(availableMoves, potentialTargets, moveHistory);

        int moveCount = availableMoves.Count;

        MoveExecutionInfo execInfo = CombatUtils.GetMoveExecutionInfo();
        execInfo.Setup(combatant, potentialTargets, null, moveHistory,
            combatant, combatant, MoveExecutionType.Selected, false);

        // Walks the moves from last to first; with three available moves it tries indices 2, 1 and
        // then 0, and stops at the first that qualifies.
        while (!foundMove && moveCount > 0)
        {
            moveCount--;
            move = availableMoves[moveCount];

            if (move.CanExecute(execInfo))
            {
                FindTargets(globalConfig, move, combatant, potentialTargets, targets);

                if (targets.Count > 0)
                {
                    foundMove = true;
                }
            }
        }

        if (foundMove)
        {
            decision.Move = move;

            if (targets.Count > 0)
            {
                decision.PriorityTarget = targets[0];
            }
        }

        CombatUtils.PutMoveExecutionInfo(execInfo);
        CombatUtils.PutMoveList(availableMoves);
        CombatUtils.PutCombatantList(targets);
        CombatUtils.PutMoveHistoryList(moveHistory);

        // Returns true even when no move qualified; in that case decision is left unchanged.
        return true;
    }
}
