/// <summary>
/// Distance options for a combat action, listed from OnTopOf through Closest, Close and Far to
/// Furthest.
/// </summary>
public enum CombatActionOffset
{
	OnTopOf,
	Closest,
	Close,
	Far,
	Furthest
}
