/// <summary>
/// Strategy that programs a SmokeTool.
/// </summary>
public interface ISmokeStrategy
{
	void ProgramTool(SmokeTool smokeTool);
}
