/// <summary>
/// Leaderboard scopes: individual, within or across leagues, and tournament forms.
/// </summary>
public enum LeaderboardType
{
	Individual,
	IntraLeague,
	InterLeague,
	TournamentIndividual,
	TournamentLeague
}
