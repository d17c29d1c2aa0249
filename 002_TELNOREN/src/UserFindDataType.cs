/// <summary>
/// Kind of a "where to find it" entry.
/// </summary>
public enum UserFindDataType
{
	Store,
	Battle,
	Mission
}
