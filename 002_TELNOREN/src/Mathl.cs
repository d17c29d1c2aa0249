/// <summary>
/// Min and Max on longs (server times and currency amounts), which the float math helpers would
/// round.
/// </summary>
public static class Mathl
{
	public static long Max(long a, long b)
	{
		return a > b ? a : b;
	}

	public static long Min(long a, long b)
	{
		return a < b ? a : b;
	}
}
