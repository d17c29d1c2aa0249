/// <summary>
/// A simple wrapper struct to keep Alliance's relevant data together.
/// </summary>
public struct AllianceScoreRank
{
    public int AllianceScore;
    public int AllianceRank;
}
