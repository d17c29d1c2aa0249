/// <summary>
/// Grants currency, then fights one battle of the scheduled Essential live event. Nothing is run when no
/// such event is scheduled.
/// </summary>
public class QALiveEventEssentialTest : ISmokeStrategy
{
	public void ProgramTool(SmokeTool smokeTool)
	{
		string cardName = SmokeStrategySteps.LiveEventCardName("Essential");
		if (cardName == null)
		{
			return;
		}

		smokeTool.BeginCommanding(SmokeTool.ExecutionType.SingleShot);
		smokeTool.WaitForWatchtowerLoad();
		smokeTool.DebugGrantCurrency();
		SmokeStrategySteps.PlayLiveEventBattle(smokeTool, cardName);
		smokeTool.EndAndExecute();
	}
}
