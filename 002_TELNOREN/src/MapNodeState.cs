/// <summary>
/// Map node progress: available, locked, complete or fully complete. Available is 0.
/// </summary>
public enum MapNodeState
{
	Available,
	Locked,
	Complete,
	FullyComplete
}
