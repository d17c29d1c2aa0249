/// <summary>
/// Plays the campaign from wherever the player is, battle after battle on auto, until stopped or a
/// step fails.
/// </summary>
public class QAFullCampaignTest : ISmokeStrategy
{
	public void ProgramTool(SmokeTool smokeTool)
	{
		smokeTool.BeginCommanding(SmokeTool.ExecutionType.Continuous, SmokeTool.ErrorHandlingMode.Halt);
		smokeTool.WaitForWatchtowerLoad();
		SmokeStrategySteps.PlayCampaignBattle(smokeTool);
		smokeTool.EndAndExecute();
	}
}
