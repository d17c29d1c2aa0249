/// <summary>
/// Campaign kinds: Normal, live event, PvP or survival mode.
/// </summary>
public enum CampaignType
{
	Normal,
	LiveEvent,
	PvP,
	SurvivalMode
}
