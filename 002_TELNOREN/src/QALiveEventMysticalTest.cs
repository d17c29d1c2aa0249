/// <summary>
/// Grants currency, then fights one battle of the scheduled Mystical live event. Nothing is run when no
/// such event is scheduled.
/// </summary>
public class QALiveEventMysticalTest : ISmokeStrategy
{
	public void ProgramTool(SmokeTool smokeTool)
	{
		SmokeStrategySteps.ProgramLiveEventTest(smokeTool, "Mystical");
	}
}
