/// <summary>
/// Grants currency, then fights one battle of the scheduled Energy live event. Nothing is run when no
/// such event is scheduled.
/// </summary>
public class QALiveEventEnergyTest : ISmokeStrategy
{
	public void ProgramTool(SmokeTool smokeTool)
	{
		SmokeStrategySteps.ProgramLiveEventTest(smokeTool, "Energy");
	}
}
