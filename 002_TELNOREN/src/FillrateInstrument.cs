/*
 * Records one screen-coverage reading per Run: Run attaches a FillrateTool to the main camera and
 * listens, and the first coverage callback applies the record-if-forced-or-changed rule, then
 * removes the tool.
 */
using UnityEngine;

public class FillrateInstrument : HardwareStatsTool.Instrument, FillrateTool.FillrateObserver
{
		/// <summary>
		/// Kept from Run for the later callback, which receives no mode of its own.
		/// </summary>
		RecordMode _recordMode;

		public override void Run (RecordMode recordMode)
		{
				_recordMode = recordMode;
				SetupFillrateTool ();
		}

		public void OnFillrateChanged (float fillrate)
		{
				if (_recordMode == HardwareStatsTool.Instrument.RecordMode.ForceRecord || !HasMeasurements () || LastMeasurement () != fillrate) {
						AddMeasurement (fillrate);
				}
				TeardownFillrateTool ();
		}

		private void SetupFillrateTool ()
		{
				Camera camera = Camera.main;
				// With no main camera, nothing is attached and this Run records nothing.
				if (camera != null) {
						FillrateTool.SharedInstance = camera.gameObject.AddComponent<FillrateTool> ();
						FillrateTool.SharedInstance.AddObserver (this);
				}
		}

		private void TeardownFillrateTool ()
		{
				if (FillrateTool.SharedInstance != null) {
						FillrateTool.SharedInstance.RemoveObserver (this);
						Object.Destroy (FillrateTool.SharedInstance);
						FillrateTool.SharedInstance = null;
				}
		}
}
