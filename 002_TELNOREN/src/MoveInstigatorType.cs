/// <summary>
/// Who instigates a move: self, team, teammate, enemy team or all.
/// </summary>
public enum MoveInstigatorType
{
	Self,
	Team,
	Teammate,
	EnemyTeam,
	All
}
