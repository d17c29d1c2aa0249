/// <summary>
/// Performer states: loading, which is 0, normal, or dead.
/// </summary>
public enum PerformerState
{
	Loading,
	Normal,
	Dead
}
