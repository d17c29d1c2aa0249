using System.Collections.Generic;

/// <summary>
/// Used to keep the rewards and the title of the popup data to fill the leaderboard rewards popup hint.
/// </summary>
public struct AllianceLeaderboardRewardsData
{
    public List<Reward> Rewards;
    public string Title;
}
