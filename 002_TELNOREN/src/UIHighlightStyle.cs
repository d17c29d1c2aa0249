/// <summary>
/// The shape of the hole the highlight cuts around its target.
/// </summary>
public enum UIHighlightStyle
{
	Circle,
	Oval,
	Square,
}
