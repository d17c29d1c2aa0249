/// <summary>
/// Waits until the watchtower's UI exists, then hands over to WatchtowerSmokeState. Every smoke
/// run starts here.
/// </summary>
public class WaitForWatchtowerLoadSmokeState : WaitForObjectCreationSmokeState<WatchtowerUIController, WatchtowerSmokeState>
{
	public WaitForWatchtowerLoadSmokeState(SmokeTool smokeTool) : base(smokeTool)
	{
	}
}
