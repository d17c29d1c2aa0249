/// <summary>
/// Grants currency, opens the Void (the daily spin) from its watchtower room and spins it a
/// thousand times with currency.
/// </summary>
public class QAVoidScaner1000Test : ISmokeStrategy
{
	private const int SPINS = 1000;

	public void ProgramTool(SmokeTool smokeTool)
	{
		smokeTool.BeginCommanding(SmokeTool.ExecutionType.SingleShot);
		smokeTool.WaitForWatchtowerLoad();
		smokeTool.DebugGrantCurrency();
		SmokeStrategySteps.OpenVoid(smokeTool);
		for (int i = 0; i < SPINS; ++i)
		{
			SmokeStrategySteps.SpinVoid(smokeTool);
		}
		smokeTool.GoHome();
		smokeTool.EndAndExecute();
	}
}
