/// <summary>
/// Checks the generic trigger command: presses the campaign map's fight button by its type and
/// name instead of through the map state, then builds a team on the screen it opens.
/// </summary>
public class QATestButton : ISmokeStrategy
{
	public void ProgramTool(SmokeTool smokeTool)
	{
		smokeTool.BeginCommanding(SmokeTool.ExecutionType.SingleShot);
		smokeTool.WaitForWatchtowerLoad();
		smokeTool.GoToCampaignMap();
		smokeTool.WaitForSeconds(SmokeStrategySteps.SETTLE_SECS);
		smokeTool.TriggerObject(typeof(BattleButton).FullName, "FightButton", 0, "OnClick", typeof(SuperTeamSmokeState).FullName);
		smokeTool.BuildRandomSuperteam();
		smokeTool.SaveScreenshot();
		smokeTool.GoHome();
		smokeTool.EndAndExecute();
	}
}
