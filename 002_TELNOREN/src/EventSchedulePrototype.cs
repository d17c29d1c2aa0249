using Json;

/// <summary>
/// Live event schedule, category "EventSchedule": the campaign it opens and closes ("CampaignId").
/// The schedule messages carry it, so a screen can tell whether a message is about its campaign.
/// </summary>
public class EventSchedulePrototype : Prototype
{
	public string CampaignId { get { return _campaignId; } }

	protected override void OnSetup()
	{
		_campaignId = FrameworkHelpers.GetNullableLowercasedString(_data["CampaignId"].AsString);
	}

	private string _campaignId;
}
