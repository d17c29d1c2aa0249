/// <summary>
/// Grants currency, then fights one battle of the scheduled Mystical live event. Nothing is run when no
/// such event is scheduled.
/// </summary>
public class QALiveEventMysticalTest : ISmokeStrategy
{
	public void ProgramTool(SmokeTool smokeTool)
	{
		string cardName = SmokeStrategySteps.LiveEventCardName("Mystical");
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
