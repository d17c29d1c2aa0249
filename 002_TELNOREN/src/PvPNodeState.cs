/// <summary>
/// PvP node states: empty, target found, conquesting, paused, grace period, harvestable and on
/// cooldown.
/// </summary>
public enum PvPNodeState
{
	Empty,
	TargetFound,
	Conquesting,
	Paused,
	GracePeriod,
	Harvestable,
	OnCooldown
}
