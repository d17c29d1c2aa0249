/// <summary>
/// Unlocks every store hero, then opens each one's profile, measures its model and takes a
/// screenshot.
/// </summary>
public class QAFullHeroModelsTest : ISmokeStrategy
{
	public void ProgramTool(SmokeTool smokeTool)
	{
		string[] characterIDs = SmokeStrategySteps.StoreCharacterProtoIDs();

		smokeTool.BeginCommanding(SmokeTool.ExecutionType.SingleShot);
		smokeTool.WaitForWatchtowerLoad();
		smokeTool.DebugUnlockCharacters();
		for (int i = 0; i < characterIDs.Length; ++i)
		{
			smokeTool.GoToHeroesScreen();
			smokeTool.GoToHeroProfileForId(characterIDs[i]);
			smokeTool.WaitForSeconds(SmokeStrategySteps.SETTLE_SECS);
			smokeTool.ProfileCharacter();
			smokeTool.SaveScreenshot();
			smokeTool.GoHome();
		}
		smokeTool.EndAndExecute();
	}
}
