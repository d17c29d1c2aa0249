/// <summary>
/// Grants currency, then fights one battle of every live event scheduled in the event menu.
/// </summary>
public class QALiveEventsFullTest : ISmokeStrategy
{
	public void ProgramTool(SmokeTool smokeTool)
	{
		int eventCount = SmokeStrategySteps.LiveEventCount();

		smokeTool.BeginCommanding(SmokeTool.ExecutionType.SingleShot);
		smokeTool.WaitForWatchtowerLoad();
		smokeTool.DebugGrantCurrency();
		for (int i = 0; i < eventCount; ++i)
		{
			SmokeStrategySteps.PlayLiveEventBattle(smokeTool, SmokeStrategySteps.EventCardName(i));
		}
		smokeTool.EndAndExecute();
	}
}
