/// <summary>
/// Grants currency, opens the store, buys energy and looks through the store's tabs.
/// </summary>
public class QAStoreBuyAllTest : ISmokeStrategy
{
	/// <summary>
	/// Random tabs visited; a tab can come up more than once.
	/// </summary>
	private const int TAB_VISITS = 5;

	public void ProgramTool(SmokeTool smokeTool)
	{
		smokeTool.BeginCommanding(SmokeTool.ExecutionType.SingleShot);
		smokeTool.WaitForWatchtowerLoad();
		smokeTool.DebugGrantCurrency();
		smokeTool.GoToStore();
		smokeTool.PurchaseEnergy();
		for (int i = 0; i < TAB_VISITS; ++i)
		{
			smokeTool.GoToRandomStoreTab();
			smokeTool.SaveScreenshot();
		}
		smokeTool.GoHome();
		smokeTool.EndAndExecute();
	}
}
