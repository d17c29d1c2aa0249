/// <summary>
/// Points at which a move can execute, listed from BeginBattle to EndBattle.
/// </summary>
public enum MoveExecutionType
{
	None,
	BeginBattle,
	Alive,
	BeginEncounter,
	BeginTurn,
	Selected,
	OnExecution,
	EndTurn,
	Death,
	Revive,
	EndEncounter,
	EndBattle
}
