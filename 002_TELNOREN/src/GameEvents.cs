/// <summary>
/// Names of system events raised for tracking.
/// </summary>
public static class GameEvents
{
	public static readonly string SYSTEM_TRACKEVENT_SPAWNCHARACTER = "SYSTEM_TRACKEVENT_SPAWNCHARACTER";
}
