/// <summary>
/// Combat action motion: instant, a plain move, a smooth move, or quadratic or cubic ease-in or
/// ease-out.
/// </summary>
public enum CombatActionMotion
{
	Instant,
	Move,
	MoveSmooth,
	MoveQuadEaseIn,
	MoveQuadEaseOut,
	MoveCubicEaseIn,
	MoveCubicEaseOut
}
