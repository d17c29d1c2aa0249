using UnityEngine;

/// <summary>
/// Instrument that measures the brightness level of the device.
/// </summary>
public class BrightnessInstrument : HardwareStatsTool.Instrument 
{
	public override void Run(RecordMode recordMode)
	{
		// Records on ForceRecord, on the first reading, or when the brightness differs from the
		// last stored value.
		float measurement = RenderingInstrumentation.GetDeviceBrightnessLevel ();
		if (recordMode == HardwareStatsTool.Instrument.RecordMode.ForceRecord || !HasMeasurements () || LastMeasurement () != measurement) {
			AddMeasurement (measurement);
		}
	}

}
