/// <summary>
/// Plays every move of every store hero in the choreography tool, recording each move's peak
/// overdraw and particle systems and each hero's model.
/// </summary>
public class ChoreographyProfileSmokeStrategy : ISmokeStrategy
{
	public void ProgramTool(SmokeTool smokeTool)
	{
		smokeTool.BeginCommanding(SmokeTool.ExecutionType.SingleShot);
		SmokeStrategySteps.ProfileAllChoreographies(smokeTool);
		smokeTool.EndAndExecute();
	}
}
