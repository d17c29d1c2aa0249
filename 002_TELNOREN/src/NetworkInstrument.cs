using UnityEngine;

/// <summary>
/// Hardware instrument used for measuring network speed. Currently NOT IMPLEMENTED.
/// </summary>
public class NetworkInstrument : HardwareStatsTool.Instrument 
{
	/// <summary>
	/// This never records, so its Measurements list stays empty.
	/// </summary>
	public override void Run(RecordMode recordMode)
	{
	}
}
