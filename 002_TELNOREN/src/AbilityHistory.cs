using System.Collections.Generic;

/// <summary>
/// The record of one ability of a move: which ability ran, its type name (compared by the battle,
/// e.g. "DeathCombatAbility"), its choreography, and one entry per target it acted on.
/// </summary>
public class AbilityHistory
{
	public CombatAbility ability;
	public string abilityType;
	public string choreographyId;
	public List<ExecutionHistory> executionList = new List<ExecutionHistory>();
}
