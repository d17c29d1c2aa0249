/// <summary>
/// Grants currency, then fights one battle of the scheduled Physical live event. Nothing is run when no
/// such event is scheduled.
/// </summary>
public class QALiveEventPhysicalTest : ISmokeStrategy
{
	public void ProgramTool(SmokeTool smokeTool)
	{
		string cardName = SmokeStrategySteps.LiveEventCardName("Physical");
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
