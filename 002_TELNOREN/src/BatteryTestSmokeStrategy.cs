/// <summary>
/// Drains the battery the way a player would: plays campaign battles on auto over and over,
/// sampling the battery level before and after each one.
/// </summary>
public class BatteryTestSmokeStrategy : ISmokeStrategy
{
	public void ProgramTool(SmokeTool smokeTool)
	{
		smokeTool.AddProfilingInstrument(new BatteryInstrument());

		smokeTool.BeginCommanding(SmokeTool.ExecutionType.Continuous);
		smokeTool.WaitForWatchtowerLoad();
		smokeTool.ProfileHardware();
		SmokeStrategySteps.PlayCampaignBattle(smokeTool);
		smokeTool.WaitForSeconds(SmokeStrategySteps.SETTLE_SECS);
		smokeTool.ProfileHardware();
		smokeTool.EndAndExecute();
	}
}
