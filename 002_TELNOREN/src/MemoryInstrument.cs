/*
 * Reads total allocated memory each run and appends it when forced, when nothing is recorded yet,
 * or when it changed.
 */
using UnityEngine;

public class MemoryInstrument : HardwareStatsTool.Instrument 
{
	public override void Run(RecordMode recordMode)
	{
		float measurement = RenderingInstrumentation.GetTotalAllocatedMemory ();
		if (recordMode == HardwareStatsTool.Instrument.RecordMode.ForceRecord || !HasMeasurements () || LastMeasurement () != measurement) {
			AddMeasurement (measurement);
		}
	}

}
