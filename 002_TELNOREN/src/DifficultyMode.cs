/// <summary>
/// Mode numbers of a campaign map as CampaignMap.GetModeForMapID gives them.
/// </summary>
public static class DifficultyMode
{
	public const int Normal = 0;
	public const int Hard = 1;
}
