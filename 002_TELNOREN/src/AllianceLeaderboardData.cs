/// <summary>
/// Used to fill leaderboards of alliance ranking across the game.
/// </summary>
public struct AllianceLeaderboardData
{
    #region Properties
    public string AllianceName;
    public AllianceEmblemData AllianceEmblem;
    public int AllianceRank;
    public long LeaderboardPoints;
    public bool IsYourAlliance;
    #endregion
}
