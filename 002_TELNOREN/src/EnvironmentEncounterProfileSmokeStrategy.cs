using System.Collections.Generic;

/// <summary>
/// Loads, in the choreography tool, the arena scene and room of every scripted battle and measures
/// the level geometry of each.
/// </summary>
public class EnvironmentEncounterProfileSmokeStrategy : ISmokeStrategy
{
	public void ProgramTool(SmokeTool smokeTool)
	{
		ProtoDBManager protoDB = RalveRen.Instance.GetProtoDB();
		List<ScriptedBattlePrototype> battles = protoDB.GetAllPrototypesForCategory<ScriptedBattlePrototype>();
		HashSet<string> layers = SmokeStrategySteps.EnvironmentLayers();
		HashSet<string> profiled = new HashSet<string>();

		smokeTool.BeginCommanding(SmokeTool.ExecutionType.SingleShot);
		smokeTool.ForceSmokeState(typeof(ChoreographyToolSmokeState).FullName);
		for (int i = 0; i < battles.Count; ++i)
		{
			if (string.IsNullOrEmpty(battles[i].Arena))
			{
				continue;
			}
			ArenaPrototype arena = protoDB.GetPrototype<ArenaPrototype>(battles[i].Arena);
			// Each scene and room pair is measured once, however many battles use it.
			if (arena == null || !profiled.Add(arena.SceneAsset + "/" + battles[i].Room))
			{
				continue;
			}
			smokeTool.LoadScene(arena.SceneAsset, battles[i].Room);
			smokeTool.WaitForSeconds(SmokeStrategySteps.SETTLE_SECS);
			smokeTool.ProfileEnvironment(layers);
		}
		smokeTool.EndAndExecute();
	}
}
