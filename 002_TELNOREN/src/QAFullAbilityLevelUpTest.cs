/// <summary>
/// Unlocks every store hero, grants materials and currency and maxes out every hero's abilities,
/// then checks a hero's profile.
/// </summary>
public class QAFullAbilityLevelUpTest : ISmokeStrategy
{
	public void ProgramTool(SmokeTool smokeTool)
	{
		smokeTool.BeginCommanding(SmokeTool.ExecutionType.SingleShot);
		smokeTool.WaitForWatchtowerLoad();
		smokeTool.DebugUnlockCharacters();
		smokeTool.DebugGiveMaterials();
		smokeTool.DebugGrantCurrency();
		smokeTool.DebugLevelUpSkills();
		smokeTool.GoToHeroesScreen();
		smokeTool.GoToHeroProfile();
		smokeTool.SaveScreenshot();
		smokeTool.GoHome();
		smokeTool.EndAndExecute();
	}
}
