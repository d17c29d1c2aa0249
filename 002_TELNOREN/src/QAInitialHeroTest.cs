/// <summary>
/// With no cheats, opens the profile of one of the heroes the player owns, measures its model and
/// takes a screenshot.
/// </summary>
public class QAInitialHeroTest : ISmokeStrategy
{
	public void ProgramTool(SmokeTool smokeTool)
	{
		smokeTool.BeginCommanding(SmokeTool.ExecutionType.SingleShot);
		smokeTool.WaitForWatchtowerLoad();
		smokeTool.GoToHeroesScreen();
		smokeTool.GoToHeroProfile();
		smokeTool.WaitForSeconds(SmokeStrategySteps.SETTLE_SECS);
		smokeTool.ProfileCharacter();
		smokeTool.SaveScreenshot();
		smokeTool.GoHome();
		smokeTool.EndAndExecute();
	}
}
