/// <summary>
/// Which way a combat action faces: team facing, target, origin or center.
/// </summary>
public enum CombatActionFacing
{
	TeamFacing,
	Target,
	Origin,
	Center
}
