/// <summary>
/// How the map is returned to. None is 0.
/// </summary>
public enum ReturningToMapType
{
	None,
	BackButton,
	FromBattle,
	FromPvPBattle,
	FromFind
}
