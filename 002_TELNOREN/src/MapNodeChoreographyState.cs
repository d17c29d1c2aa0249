/// <summary>
/// Map node choreography progress: idle, running, complete, end.
/// </summary>
public enum MapNodeChoreographyState
{
	Idle,
	Running,
	Complete,
	End
}
