/// <summary>
/// Campaign affinity. None is 0, followed by Mystical, Physical, Energy and Ascension.
/// </summary>
public enum CampaignAffinity
{
	None,
	Mystical,
	Physical,
	Energy,
	Ascension
}
