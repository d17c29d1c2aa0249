/// <summary>
/// Grants currency, then fights one battle of the scheduled Unliving live event. Nothing is run when no
/// such event is scheduled.
/// </summary>
public class QALiveEventUnlivingTest : ISmokeStrategy
{
	public void ProgramTool(SmokeTool smokeTool)
	{
		SmokeStrategySteps.ProgramLiveEventTest(smokeTool, "Unliving");
	}
}
