/// <summary>
/// Grants currency, then fights one battle of the scheduled Physical live event. Nothing is run when no
/// such event is scheduled.
/// </summary>
public class QALiveEventPhysicalTest : ISmokeStrategy
{
	public void ProgramTool(SmokeTool smokeTool)
	{
		SmokeStrategySteps.ProgramLiveEventTest(smokeTool, "Physical");
	}
}
