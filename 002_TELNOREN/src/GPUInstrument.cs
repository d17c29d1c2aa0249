/*
 * Reads GPU usage percent each run, appending it when forced, when nothing is recorded yet, or
 * when it changed.
 */
using UnityEngine;

public class GPUInstrument : HardwareStatsTool.Instrument 
{
	public override void Run(RecordMode recordMode)
	{
		float measurement = RenderingInstrumentation.GetGPUUsagePercent ();
		if (recordMode == HardwareStatsTool.Instrument.RecordMode.ForceRecord || !HasMeasurements () || LastMeasurement () != measurement) {
			AddMeasurement (measurement);
		}
	}
}
