/// <summary>
/// Lengths of time in seconds.
/// </summary>
public static class DateTimeSpanUtils
{
	public const long SecondsInMinute = 60L;
	public const long SecondsInHour = 60L * SecondsInMinute;
	public const long SecondsInDay = 24L * SecondsInHour;
}
