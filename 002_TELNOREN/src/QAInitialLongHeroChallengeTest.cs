/// <summary>
/// With no cheats, fights the first hero challenge in the event menu battle after battle, until
/// stopped or a step fails.
/// </summary>
public class QAInitialLongHeroChallengeTest : ISmokeStrategy
{
	public void ProgramTool(SmokeTool smokeTool)
	{
		smokeTool.BeginCommanding(SmokeTool.ExecutionType.Continuous, SmokeTool.ErrorHandlingMode.Halt);
		smokeTool.WaitForWatchtowerLoad();
		SmokeStrategySteps.PlayLiveEventBattle(smokeTool, SmokeStrategySteps.EventCardName(0));
		smokeTool.EndAndExecute();
	}
}
