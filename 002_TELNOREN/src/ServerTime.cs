/// <summary>
/// Shares one writable static long across the program, starting at zero.
/// </summary>
public static class ServerTime
{
	public static long Now = 0L;
}
