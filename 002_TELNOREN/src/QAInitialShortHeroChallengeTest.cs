/// <summary>
/// With no cheats, fights one battle of the first hero challenge in the event menu.
/// </summary>
public class QAInitialShortHeroChallengeTest : ISmokeStrategy
{
	public void ProgramTool(SmokeTool smokeTool)
	{
		smokeTool.BeginCommanding(SmokeTool.ExecutionType.SingleShot);
		smokeTool.WaitForWatchtowerLoad();
		SmokeStrategySteps.PlayLiveEventBattle(smokeTool, SmokeStrategySteps.EventCardName(0));
		smokeTool.EndAndExecute();
	}
}
