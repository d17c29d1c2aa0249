/// <summary>
/// Input processor priorities spaced from 0 to 200, leaving gaps between the levels.
/// </summary>
public enum InputProcessorPriority
{
	CoreUISystem = 0,
	FTUE = 50,
	Cutscenes = 100,
	GlobalPopups = 200
}
