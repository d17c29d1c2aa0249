using UnityEngine;

public class OverdrawInstrument : HardwareStatsTool.Instrument, OverdrawCalculator.OverdrawObserver
{

	GameObject _overdrawCalculator;
	RecordMode _recordMode;

	/// <summary>
	/// Called from the calculator once a measurement is ready. It records a single value, tears
	/// everything down, and clears the static lock so a new Run can start.
	/// </summary>
	public void OnOverdrawChanged (float overdraw)
	{
		if (_recordMode == HardwareStatsTool.Instrument.RecordMode.ForceRecord || !HasMeasurements () || LastMeasurement () != overdraw) {
			AddMeasurement (overdraw);
		}
		TeardownOverdrawTool ();

		// The lock is static, so it is shared by every instance. While one run is pending, any Run
		// on any OverdrawInstrument is ignored.
		_locked = false; // unlock
	}

	// this is needed because every camera gets an overdraw shader. The actual CPU overhead
	// is miniscule. The GPU overhead of calculation is on the other hand huge. This is the
	// opposite of desired behavior for a simple test of comparison.
	//
	// now running the script twice wont exhibit weird behavior. The calculation is still run
	// twice, but the observer only receives one event from the FIRST overdraw run in the
	// call stack. See. :)
	private static bool _locked = false;

	public override void Run (RecordMode recordMode)
	{
		if (!_locked) {
			_locked = true;
			_recordMode = recordMode;
			SetupOverdrawTool ();
		}		
	}
		
	private void SetupOverdrawTool ()
	{
		// Passes null as the second argument. The tool goes on every active camera, and
		// TeardownOverdrawTool removes it from every active camera.
		OverdrawTool.AttachToCameras (Camera.allCameras, null);
		_overdrawCalculator = new GameObject ("Overdraw Calculator");
		OverdrawCalculator calc = _overdrawCalculator.AddComponent<OverdrawCalculator> ();
		calc.AddObserver (this);
	}

	private void TeardownOverdrawTool ()
	{		
		_overdrawCalculator.GetComponent<OverdrawCalculator> ().RemoveObserver (this);
		Object.Destroy (_overdrawCalculator);
		OverdrawTool.RemoveFromCameras (Camera.allCameras);
	}

}
