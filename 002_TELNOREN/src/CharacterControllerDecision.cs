/*
 * Holds a controller's chosen move and priority target and runs them. A null Move means skip, and
 * ExecuteDecision then returns null without executing anything.
 */
using System.Collections.Generic;

/// <summary>
/// Decision made by character controller.
/// </summary>
public class CharacterControllerDecision 
{
	public MoveInstance Move { get; set; }
	public CombatantInstance PriorityTarget { get; set; }
	public bool Skip { get { return Move == null; } }

	public CharacterControllerDecision()
	{
	}

	// Setup
	public void Setup()
	{
		Move = null;
		PriorityTarget = null;
	}

	// Teardown
	public void Teardown()
	{
		Move = null;
		PriorityTarget = null;
	}

	// Execute decision.
	public MoveHistory ExecuteDecision(CombatantInstance actor, List<CombatantInstance> potentialTargets, List<MoveHistory> history)
	{
		MoveHistory move = null;

		if(Move != null)
		{
			// TryExecute gets a pooled copy of potentialTargets rather than the caller's list. The
			// copy and the execution info go back to their pools once TryExecute returns.
			List<CombatantInstance> targets = CombatUtils.GetCombatantList();
			targets.AddRange(potentialTargets);

			MoveExecutionInfo execInfo = CombatUtils.GetMoveExecutionInfo();
			execInfo.Setup(actor, targets, PriorityTarget, history, actor, actor, MoveExecutionType.Selected, false);
			move = Move.TryExecute(execInfo);
			CombatUtils.PutMoveExecutionInfo(execInfo);

			CombatUtils.PutCombatantList(targets);
		}

		return move;
	}
}
