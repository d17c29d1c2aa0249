/// <summary>
/// Content profile run of the Mar 2017 release: the heroes' models and moves in the choreography
/// tool. The data does not mark which content came with which release, so the run covers all the
/// current store heroes.
/// </summary>
public class Mar2017ContentProfileSmokeStrategy : ISmokeStrategy
{
	public void ProgramTool(SmokeTool smokeTool)
	{
		smokeTool.BeginCommanding(SmokeTool.ExecutionType.SingleShot);
		SmokeStrategySteps.ProfileAllChoreographies(smokeTool);
		smokeTool.EndAndExecute();
	}
}
