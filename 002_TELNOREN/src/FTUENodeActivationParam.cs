/// <summary>
/// Sent with the "NodeActivated" tutorial trigger when a map node opens: which node of which map
/// and campaign, and the map manager that shows it.
/// </summary>
public class FTUENodeActivationParam
{
	public MapManager mapManager;
	public string CampaignId;
	public string MapId;
	public string NodeId;
}
