/// <summary>
/// Encapsulates all required data needed per an individual character to fill the cells of a leaderboard.
/// </summary>
public struct AllianceContributorEntry
{
    #region Individual Properties
    public string Username;
    public string UserId;
    public long CompletedActions;
    public int Rank;
    public int LeaderLevel;
    public CharacterInstance Leader;
    #endregion
}
