/// <summary>
/// Plays one single-player campaign battle, measuring the battle scene's geometry and the
/// device's CPU, GPU and memory along the way.
/// </summary>
public class GameSceneProfileSmokeStrategy : ISmokeStrategy
{
	public void ProgramTool(SmokeTool smokeTool)
	{
		smokeTool.AddProfilingInstrument(new CPUInstrument());
		smokeTool.AddProfilingInstrument(new GPUInstrument());
		smokeTool.AddProfilingInstrument(new MemoryInstrument());

		smokeTool.BeginCommanding(SmokeTool.ExecutionType.SingleShot);
		smokeTool.WaitForWatchtowerLoad();
		smokeTool.ProfileHardware();
		smokeTool.GoToCampaignMap();
		smokeTool.GoToSuperTeamScreen();
		smokeTool.BuildRandomSuperteam();
		smokeTool.GoToBattle();
		smokeTool.WaitForBattleToLoad();
		smokeTool.WaitForBeamIn(SmokeStrategySteps.BEAM_IN_TIMEOUT_SECS);
		smokeTool.ProfileEnvironment(SmokeStrategySteps.EnvironmentLayers());
		smokeTool.ProfileCharacter();
		smokeTool.ProfileHardware();
		smokeTool.SetBattleAutoMode(true);
		smokeTool.WaitForBattleToEnd();
		smokeTool.ProfileHardware();
		smokeTool.GoHome();
		smokeTool.EndAndExecute();
	}
}
