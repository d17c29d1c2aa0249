using System.Collections.Generic;

/// <summary>
/// The record of one executed move: the battle queues these for playback and the requirements
/// and target modifiers read the earlier ones (execInfo.history) to see who did what to whom.
/// combatantSnapshots is filled once by CombatUtils.AddCombatantSnapshotsToHistory.
/// </summary>
public class MoveHistory
{
	public string actorId;
	public string targetId;
	public string moveId;
	public string choreographyId;
	public MoveExecutionType executionType;
	public MoveModel move;
	public List<AbilityHistory> abilityHistoryList = new List<AbilityHistory>();
	public Dictionary<string, CombatantSnapshot> combatantSnapshots;
}
