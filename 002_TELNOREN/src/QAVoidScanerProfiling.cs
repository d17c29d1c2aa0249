/// <summary>
/// Opens the Void (the daily spin) and spins it once with currency, sampling CPU, GPU and memory
/// before, during and after.
/// </summary>
public class QAVoidScanerProfiling : ISmokeStrategy
{
	public void ProgramTool(SmokeTool smokeTool)
	{
		smokeTool.AddProfilingInstrument(new CPUInstrument());
		smokeTool.AddProfilingInstrument(new GPUInstrument());
		smokeTool.AddProfilingInstrument(new MemoryInstrument());

		smokeTool.BeginCommanding(SmokeTool.ExecutionType.SingleShot);
		smokeTool.WaitForWatchtowerLoad();
		smokeTool.DebugGrantCurrency();
		smokeTool.ProfileHardware();
		SmokeStrategySteps.OpenVoid(smokeTool);
		smokeTool.ProfileHardware();
		SmokeStrategySteps.SpinVoid(smokeTool);
		smokeTool.ProfileHardware();
		smokeTool.GoHome();
		smokeTool.ProfileHardware();
		smokeTool.EndAndExecute();
	}
}
