/// <summary>
/// Difficulty of a campaign map, as the mode numbers CampaignMap and CampaignManager take: 0 is the
/// normal map, 1 the hard one.
/// </summary>
public enum CampaignMapType
{
	Normal = 0,
	Hard = 1
}
