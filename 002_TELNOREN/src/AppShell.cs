/// <summary>
/// The directions a UI panel enters or leaves the screen in, passed to OnEnter/OnExit as ints.
/// </summary>
public static class AppShell
{
	public enum UITransition
	{
		None = 0,
		ForwardIn,
		ForwardOut,
		BackIn,
		BackOut
	}
}
