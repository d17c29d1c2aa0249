/*
 * Reads processor usage percent each run, appending it when forced, when nothing is recorded yet,
 * or when it differs from the last.
 */
using UnityEngine;

public class CPUInstrument : HardwareStatsTool.Instrument 
{
	public override void Run(RecordMode recordMode)
	{
		float measurement = RenderingInstrumentation.GetProcessorInfoUsagePercent ();
		if (recordMode == HardwareStatsTool.Instrument.RecordMode.ForceRecord || !HasMeasurements () || LastMeasurement () != measurement) {
			AddMeasurement (measurement);
		}
	}
}
