/// <summary>
/// Opens PvP on its rewards tab and takes a screenshot of it.
/// </summary>
public class QAPvPRewardTest : ISmokeStrategy
{
	public void ProgramTool(SmokeTool smokeTool)
	{
		smokeTool.BeginCommanding(SmokeTool.ExecutionType.SingleShot);
		smokeTool.WaitForWatchtowerLoad();
		smokeTool.GoToPvP();
		smokeTool.WaitForSeconds(SmokeStrategySteps.SETTLE_SECS);
		smokeTool.SaveScreenshot();
		smokeTool.GoHome();
		smokeTool.EndAndExecute();
	}
}
