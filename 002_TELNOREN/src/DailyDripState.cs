/// <summary>
/// Daily drip states: active, in cooldown, or full.
/// </summary>
public enum DailyDripState
{
	Active,
	InCooldown,
	Full
}
