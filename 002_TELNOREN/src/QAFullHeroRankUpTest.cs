/// <summary>
/// Unlocks every store hero and grants the shards and currency that ranking up costs, then checks
/// a hero's profile.
/// </summary>
public class QAFullHeroRankUpTest : ISmokeStrategy
{
	public void ProgramTool(SmokeTool smokeTool)
	{
		smokeTool.BeginCommanding(SmokeTool.ExecutionType.SingleShot);
		smokeTool.WaitForWatchtowerLoad();
		smokeTool.DebugUnlockCharacters();
		smokeTool.DebugGrantShards();
		smokeTool.DebugGrantCurrency();
		smokeTool.GoToHeroesScreen();
		smokeTool.GoToHeroProfile();
		smokeTool.SaveScreenshot();
		smokeTool.GoHome();
		smokeTool.EndAndExecute();
	}
}
