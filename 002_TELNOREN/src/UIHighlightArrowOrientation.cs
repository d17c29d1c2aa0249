/// <summary>
/// Which side of the highlighted object the tutorial arrow points from.
/// </summary>
public enum UIHighlightArrowOrientation
{
	Top,
	Bottom,
	Left,
	Right,
}
