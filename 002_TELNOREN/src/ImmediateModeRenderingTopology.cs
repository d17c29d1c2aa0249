/// <summary>
/// Immediate-mode topology: None, which is 0, Line or Triangle.
/// </summary>
public enum ImmediateModeRenderingTopology
{
	None,
	Line,
	Triangle
}
