/// <summary>
/// Campaign subtype: None, which is 0, or a character event or a legendary event.
/// </summary>
public enum CampaignSubType
{
	None,
	CharacterEvent,
	LegendaryEvent
}
