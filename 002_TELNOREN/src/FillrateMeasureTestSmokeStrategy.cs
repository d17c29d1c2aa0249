/// <summary>
/// Visits the main screens and a campaign battle once, sampling fill rate, overdraw and memory on
/// each.
/// </summary>
public class FillrateMeasureTestSmokeStrategy : ISmokeStrategy
{
	/// <summary>
	/// Instruments are added before BeginCommanding. ProfileHardware is then called six times, each
	/// after a screen is reached: the watchtower once loaded, heroes, store, campaign map, the
	/// battle after beam-in, and the battle again after it ends. GoHome between visits starts each
	/// trip from the home screen.
	/// </summary>
	public void ProgramTool(SmokeTool smokeTool)
	{
		smokeTool.AddProfilingInstrument(new FillrateInstrument());
		smokeTool.AddProfilingInstrument(new OverdrawInstrument());
		smokeTool.AddProfilingInstrument(new MemoryInstrument());

		smokeTool.BeginCommanding(SmokeTool.ExecutionType.SingleShot);
		smokeTool.WaitForWatchtowerLoad();
		smokeTool.ProfileHardware();

		smokeTool.GoToHeroesScreen();
		smokeTool.ProfileHardware();
		smokeTool.GoHome();

		smokeTool.GoToStore();
		smokeTool.ProfileHardware();
		smokeTool.GoHome();

		smokeTool.GoToCampaignMap();
		smokeTool.ProfileHardware();
		smokeTool.GoToSuperTeamScreen();
		smokeTool.BuildRandomSuperteam();
		smokeTool.GoToBattle();
		smokeTool.WaitForBattleToLoad();
		smokeTool.WaitForBeamIn(SmokeStrategySteps.BEAM_IN_TIMEOUT_SECS);
		smokeTool.ProfileHardware();
		// Auto mode is switched on so the battle can end with no input.
		smokeTool.SetBattleAutoMode(true);
		smokeTool.WaitForBattleToEnd();
		smokeTool.ProfileHardware();
		smokeTool.GoHome();
		smokeTool.EndAndExecute();
	}
}
