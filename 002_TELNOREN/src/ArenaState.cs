/// <summary>
/// Arena availability: Locked, which is 0 and the default, or Active.
/// </summary>
public enum ArenaState
{
	Locked,
	Active
}
