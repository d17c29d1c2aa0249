using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The time is stamped when the pair is built, from realtimeSinceStartup, so it's in seconds and
/// keeps counting while the game is paused.
/// </summary>
public class TimeValuePair<T>: ICSVConvertible, IJsonConvertible
{
	public TimeValuePair(T value)
	{	
		_time = Time.realtimeSinceStartup;
		_value = value;
	}

	public float TimeMinutes {
		get { return _time/60.0f; }
	}

	public float TimeSeconds {
		get { return _time; }
	}

	public T Value {
		get { return _value; }
	}

	/// <summary>
	/// Use the timepair to string for comma delimited format csv.
	/// </summary>
	/// <returns>Time in seconds as float, converted to string followed by value</returns>
	public string ToCSV()
	{
		System.Text.StringBuilder builder = new System.Text.StringBuilder ();
		builder.Append (_time.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append (",").Append (System.Convert.ToString(_value, System.Globalization.CultureInfo.InvariantCulture));
		return builder.ToString ();
	}

	/// <summary>
	/// Returns a json object with two keys: "time" and "value".
	/// </summary>
	/// <returns>The json.</returns>
	public Json.Builder ToJson()
	{
		Json.Builder builder = new Json.Builder ();
		builder["time"] = (Json.Builder)_time;
		// The value is stored as its string form, so numbers come out as JSON strings.
		builder["value"] = (Json.Builder)_value.ToString();
		return builder;
	}
	
	private float _time;
	private T _value;
	
}



/// <summary>
/// A hardware usage utility. Note that the tool isn't fully implemented yet.
/// </summary>
public class HardwareStatsTool 
{	
	public HardwareStatsTool()
	{
		_events = new List<TimeValuePair<string>> ();
		_instruments = new List<Instrument> ();
	}

	public void AddInstrument(Instrument instrument)
	{
		_instruments.Add (instrument);
	}

	public void RemoveInstrument(Instrument instrument)
	{
		_instruments.Remove (instrument);
	}

	public List<Instrument> Instruments {
		get{ return _instruments; }
	}

	private List<Instrument> _instruments;
	private List<TimeValuePair<string>> _events;

	/// <summary>
	/// Records an application event by appending a string to _events
	/// </summary>
	/// <param name="eventName">Event name.</param>
	public void RecordAppEvent(string eventName)
	{
		_events.Add (new TimeValuePair<string>(eventName));
	}
	
	public List<TimeValuePair<string>> RecordedEvents {
		get { return _events; }
	}

	/// <summary>
	/// Runs the instruments once. Use for debugging or proper benchmarking
	/// </summary>
	public void RunInstrumentsOnce()
	{
		for (int i = 0; i < _instruments.Count; i++) 
		{
			_instruments[i].Run (Instrument.RecordMode.ForceRecord);
		}
	}
		
	/// <summary>
	/// The coroutine loops forever and stops only when the runner is stopped or destroyed.
	/// </summary>
	public void StartInstruments(MonoBehaviour coroutineRunner, float updateIntervalSecs = 60.0f)
	{
		coroutineRunner.StartCoroutine (RunInstrumentsCR (updateIntervalSecs));
	}

	private IEnumerator RunInstrumentsCR(float updateIntervalSecs)
	{
		while (true)
		{
			for (int i = 0; i < _instruments.Count; i++) 
			{
				// RecordIfChanged adds a sample only when the reading differs from the last one,
				// so a steady value leaves gaps in time.
				_instruments[i].Run (Instrument.RecordMode.RecordIfChanged);
			}
			
			// 1 minute gaps
			yield return TimeCache.WaitForSeconds (updateIntervalSecs);
		}
	}

	/// <summary>
	/// This only writes each measurement to the debug log as CSV. Events are not included.
	/// </summary>
	public void Persist()
	{
		for (int i = 0; i < _instruments.Count; i++) 
		{
			Instrument instrument = _instruments[i];
			for (int j = 0; j < instrument.Measurements.Count; j++) {
				Debug.Log(instrument.GetType().FullName+": "+instrument.Measurements[j].ToCSV());
			}

		}
	}

	public abstract class Instrument{

		public enum RecordMode
		{
			RecordIfChanged,
			ForceRecord
		}

		public interface Observer
		{
			void OnMeasurementTaken(Instrument instrument, float measurement);
		}

		private List<Observer> _observers = new List<Observer>();

		public void AddObserver(Observer obs) {
			// prevent duplicates.
			if (_observers.Find (registeredObserver => registeredObserver == obs) == null) {
				_observers.Add (obs);
			}
		}

		public void RemoveObserver(Observer obs)
		{
			_observers.Remove (obs);
		}

		protected void NotifyMeasurement(float measurement)
		{
			for (int i = 0; i < _observers.Count; ++i)
				_observers[i].OnMeasurementTaken(this, measurement);
		}

		protected List<TimeValuePair<float>> _measurements = new List<TimeValuePair<float>> ();

		public List<TimeValuePair<float>> Measurements {
			get { return _measurements; }
		}
	
		protected void AddMeasurement(float measurement)
		{
			_measurements.Add (new TimeValuePair<float>(measurement));
			NotifyMeasurement (measurement);
		}

		protected bool HasMeasurements()
		{
			return _measurements.Count > 0;
		}

		protected float LastMeasurement()
		{
			// This throws when there are no measurements, so check HasMeasurements first.
			return _measurements[_measurements.Count-1].Value;
		}

		public abstract void Run(RecordMode recordMode);
	}
}
