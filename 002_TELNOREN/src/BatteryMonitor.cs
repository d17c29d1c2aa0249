/// <summary>
/// Watches a BatteryUsageTool while battery monitoring is on and logs each reading it reports.
/// It registers itself with the tool when made; the app removes it when monitoring stops.
/// </summary>
public class BatteryMonitor : BatteryUsageTool.BatteryObserver
{
	#region Private fields

	private float _lastReading = -1f;

	#endregion

	public BatteryMonitor(BatteryUsageTool tool)
	{
		if (tool != null)
		{
			tool.AddObserver(this);
		}
	}

	public void OnBatteryReadingUpdated(BatteryUsageTool tool, float reading)
	{
		_lastReading = reading;
		LoggingManager.Log("Battery reading: " + reading);
	}
}
