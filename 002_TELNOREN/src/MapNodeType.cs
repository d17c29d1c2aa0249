/// <summary>
/// Map node kinds: PvE, PvP, live event or survival mode.
/// </summary>
public enum MapNodeType
{
	PvE,
	PvP,
	LiveEvent,
	SurvivalMode
}
