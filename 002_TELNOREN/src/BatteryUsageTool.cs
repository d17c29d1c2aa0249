using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Utility for measuring device power consumption. Note that this class doesn't behave similarly on all platforms
/// because some platforms do bulk approximations of power consumption (e.g. Android. We encourage using this class
/// on the device type in which you are interested.
/// </summary>
/// <example>
/// 		BatteryUsageTool batteryTool = FindObjectOfType<BatteryUsageTool>();
/// 		float duration =  batteryTool.EstimateTotalBatteryDurationImmediate();
/// 		RenderingInstrumentation.Log("Estimated battery duration at current drainage is:"+duration);
/// 		
/// 		// You can log your power consumption to file (CSV) using the following code:
/// 		CSVFileBuilder csvFile = new CSVFileBuilder();
/// 		List<BatteryUsageTool.TimeBatteryPair> log = batteryTool.BatteryLogs;
/// 		for( int i=0; i<log.Count; ++i )
/// 			csvFile.AddRow( log[i] );
/// 
/// 		RenderingInstrumentation.WriteFileToTELNORENDirectory( "batteryLog.csv", "TELNORENBattery", csvFile.ToString() );
/// </example>
public class BatteryUsageTool : MonoBehaviour
{
	/// <summary>
	/// Calculating means there are fewer than two samples yet. Unknown means the last two samples
	/// share a timestamp.
	/// </summary>
	public enum BatteryDischargeRate { Unknown, Calculating, Charging, Low, Medium, High }

	private float _elapsed;
	public float updateIntervalSecs = 60.0f; // every 1 minute
	/// <summary>
	/// This is returned in place of a duration when there are under two samples, the samples share
	/// a timestamp, or the level hasn't changed.
	/// </summary>
	public readonly float INVALID_TIME = -1.0f;

	public interface BatteryObserver
	{
		void OnBatteryReadingUpdated(BatteryUsageTool tool, float reading);
	}
	List<BatteryObserver> _observers = new List<BatteryObserver> ();

	public void AddObserver(BatteryObserver obs)
	{
		if (!_observers.Contains (obs))
			_observers.Add (obs);
	}

	public void RemoveObserver(BatteryObserver obs)
	{
		if (_observers.Contains (obs))
			_observers.Remove (obs);
	}

	private void NotifyBatteryChanged(float measurement)
	{
		for (int i = 0; i < _observers.Count; ++i)
			_observers[i].OnBatteryReadingUpdated (this, measurement);
	}

	public class TimeBatteryPair
	{
		public TimeBatteryPair(float timestamp, float batteryLevel)
		{
			_timestamp = timestamp;
			_batteryLevel = batteryLevel;
		}

		public float TimeStamp {
			get { return _timestamp; }
		}

		public float BatteryLevel {
			get { return _batteryLevel; }
		}

		private float _timestamp;
		private float _batteryLevel;

	}

	private List<TimeBatteryPair> _batteryLog;

	/// <summary>
	/// This list is null until Start runs. Nothing in this class adds entries to it.
	/// </summary>
	public List<TimeBatteryPair> BatteryLogs {
		get { return _batteryLog; }
	}

	// Use this for initialization
	private void Start()
	{	
		_batteryLog = new List<TimeBatteryPair>();
	}

	// Update is called once per frame
	private void Update()
	{	
	}

	/// <summary>
	/// Estimates the remaining battery duration based on the last two samples. Note that this estimation
	/// can vary widely.
	/// </summary>
	/// <returns>The total battery duration immediate (in seconds), -1 if samples are not sufficient to make an estimate.</returns>
	public float EstimateTotalBatteryDurationImmediate()
	{
		TimeBatteryPair sample0, sample1;
		if (GetLastTwoSamples (out sample0, out sample1)) {
			return EstimateBatteryDurationSecsForSamples(sample0, sample1);
		}
		return INVALID_TIME;
	}

	/// <summary>
	/// Estimates the total battery duration based on all samples taken (batteryDurationEstimate.Count >= 2).
	/// </summary>
	/// <returns>The total battery duration complete session.</returns>
	public float EstimateTotalBatteryDurationCompleteSession()
	{
		TimeBatteryPair start, end;
		if (GetFirstAndLastSamples (out start, out end)) {
			return EstimateBatteryDurationSecsForSamples (start, end);
		}
		return INVALID_TIME;
	}

	private float EstimateBatteryDurationSecsForSamples(TimeBatteryPair start, TimeBatteryPair end)
	{
		if (start.TimeStamp != end.TimeStamp) {
			// Slope is in percent per minute. Levels are scaled by 100, so they are taken as
			// fractions from 0 to 1. Timestamps are taken as seconds.
			float measurementRate = Slope(end.BatteryLevel*100.0f, start.BatteryLevel*100.0f, end.TimeStamp/60.0f, start.TimeStamp/60.0f);

			// If battery level isn't changing - then we don't really have a good estimate duration @_@...
			if (measurementRate != 0.0f) {

				// The calculation below is (0-current)/rate + currentTime
				// Where current is current battery level, 
				// rate is rate of change and 
				// currentTime is current elapsed time
				// The 0 reflects the remaining duration. Or when does battery reach 0?
				float result = (-start.BatteryLevel*100.0f/measurementRate) + (start.TimeStamp/60.0f);

				// Result is in minutes, convert to seconds for easier time estimation remaining.
				return result*60.0f;

			}
		}

		return INVALID_TIME;
	}

	private float Slope(float y1, float y0, float x1, float x0)
	{
		return (y1 - y0) / (x1 - x0);
	}

	private bool GetLastTwoSamples(out TimeBatteryPair sample0, out TimeBatteryPair sample1)
	{
		if (_batteryLog.Count >= 2) {
			int count = _batteryLog.Count;

			sample0 = _batteryLog [count - 2];
			sample1 = _batteryLog [count - 1];
			return true;
		}
		sample0 = null;
		sample1 = null; 
		return false;
	}

	private bool GetFirstAndLastSamples(out TimeBatteryPair start, out TimeBatteryPair end)
	{
		if (_batteryLog.Count >= 2) {
			start = _batteryLog [0];
			end = _batteryLog [_batteryLog.Count - 1]; 
			
			return true;

		}
		start = null;
		end = null;
		return false;
	}

	/// <summary>
	/// Unlike the estimators, this returns false instead of throwing when called before Start.
	/// </summary>
	public bool HasTimeEstimate()
	{
		return (_batteryLog != null && _batteryLog.Count >= 2);
	}

	/// <summary>
	/// Estimates the discharge rate as compared to ios see https://support.apple.com/en-us/HT201054. Note that
	/// this code doesn't use the same algorithm! This code simply compares the discharge rate to fixed cutoffs.
	/// It is merely for simple comparison.
	/// </summary>
	/// <returns>The discharge rate.</returns>
	public BatteryDischargeRate EstimateDischargeRate()
	{
		TimeBatteryPair sample0, sample1;
		if (GetLastTwoSamples(out sample0, out sample1)) {

			if(sample0.TimeStamp == sample1.TimeStamp){
				return BatteryDischargeRate.Unknown;
			}
					
			float measurementRate = Slope(sample1.BatteryLevel*100.0f, sample0.BatteryLevel*100.0f, sample1.TimeStamp/60.0f, sample0.TimeStamp/60.0f);
			// The slope is turned into an angle in degrees. Any angle of zero or more, which
			// includes a flat level, counts as Charging.
			float angle = Mathf.Atan(measurementRate)*180.0f/Mathf.PI;
			
			if(angle >= 0.0f)
			{
				return BatteryDischargeRate.Charging;
			}else if(0.0f>angle && angle >= -6.84f)
			{
				return BatteryDischargeRate.Low;
			}else if(-6.84f>angle && angle >= -12.68f)
			{
				return BatteryDischargeRate.Medium;
			}else
			{
				return BatteryDischargeRate.High;
			}

		}else{
			return BatteryDischargeRate.Calculating;
		}
	
	}

	/// <summary>
	/// Prints the battery log to the console.
	/// </summary>
	public void PrintBatteryLog()
	{
		RenderingInstrumentation.Log ("BatteryLog: Printing log:");
		for (int i = 0; i < _batteryLog.Count; ++i) {
			var entry = _batteryLog[i];
			RenderingInstrumentation.Log("BatteryLog: timestamp="+entry.TimeStamp+" batteryLevel="+entry.BatteryLevel);
		}
	}

}
