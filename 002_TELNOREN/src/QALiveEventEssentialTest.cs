/// <summary>
/// Grants currency, then fights one battle of the scheduled Essential live event. Nothing is run when no
/// such event is scheduled.
/// </summary>
public class QALiveEventEssentialTest : ISmokeStrategy
{
	public void ProgramTool(SmokeTool smokeTool)
	{
		SmokeStrategySteps.ProgramLiveEventTest(smokeTool, "Essential");
	}
}
