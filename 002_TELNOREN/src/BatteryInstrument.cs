/*
 * Samples the device battery level each run, recording it when forced, when nothing is recorded
 * yet, or when it changed.
 */
using UnityEngine;

public class BatteryInstrument : HardwareStatsTool.Instrument 
{
	public override void Run(RecordMode recordMode)
	{
		float reading = RenderingInstrumentation.GetDeviceBatteryLevel ();
		if (recordMode == HardwareStatsTool.Instrument.RecordMode.ForceRecord || !HasMeasurements () || LastMeasurement () != reading) {
			AddMeasurement (reading);
		}
	}
}
