/// <summary>
/// Grants currency, then fights one battle of the scheduled Fearsome live event. Nothing is run when no
/// such event is scheduled.
/// </summary>
public class QALiveEventFearsomeTest : ISmokeStrategy
{
	public void ProgramTool(SmokeTool smokeTool)
	{
		SmokeStrategySteps.ProgramLiveEventTest(smokeTool, "Fearsome");
	}
}
