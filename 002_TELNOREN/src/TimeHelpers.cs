using System;
using System.Text;

/// <summary>
/// Times as the server gives them (whole seconds since 1970-01-01 UTC) and the text the screens
/// show for them.
/// </summary>
public static class TimeHelpers
{
	#region Constants

	public const long minute = 60L;
	public const long hour = 60L * minute;
	public const long day = 24L * hour;

	private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	#endregion

	#region Conversions

	/// <summary>The UTC date and time of a unix time.</summary>
	public static DateTime FromUnixTime(this long unixTime)
	{
		return Epoch.AddSeconds(unixTime);
	}

	public static long ToUnixTime(DateTime time)
	{
		return (long)(time.ToUniversalTime() - Epoch).TotalSeconds;
	}

	/// <summary>The start (00:00 UTC) of the day that holds unixTime.</summary>
	public static long GetMidnightFor(long unixTime)
	{
		long midnight = unixTime - (unixTime % day);
		// Times before 1970 have a negative remainder; step back to the day's start.
		return unixTime < 0 && unixTime % day != 0 ? midnight - day : midnight;
	}

	/// <summary>The start (1st, 00:00 UTC) of the month that holds unixTime, moved by monthOffset months.</summary>
	public static long GetStartOfMonthFor(long unixTime, int monthOffset)
	{
		DateTime date = FromUnixTime(unixTime);
		DateTime start = new DateTime(date.Year, date.Month, 1, 0, 0, 0, DateTimeKind.Utc).AddMonths(monthOffset);
		return ToUnixTime(start);
	}

	#endregion

	#region Text

	/// <summary>
	/// A time left as localized "d hh" (a day or more) or "hh mm" / "mm" (less); under a minute
	/// reads as one minute, and a negative time as none.
	/// </summary>
	public static string FormatTimeRemaining(LocalizationManager loc, long seconds)
	{
		TimeSpan span = TimeSpan.FromSeconds(Math.Max(0L, seconds));
		StringBuilder text = new StringBuilder();
		if (span.TotalDays >= 1)
		{
			text.Append(loc.T("tf_time_d", "d", ((int)span.TotalDays).ToString()));
			text.Append(" ");
			text.Append(loc.T("tf_time_hh", "hh", span.Hours.ToString()));
			return text.ToString();
		}
		if (span.TotalHours >= 1)
		{
			text.Append(loc.T("tf_time_hh", "hh", span.Hours.ToString()));
			text.Append(" ");
		}
		text.Append(loc.T("tf_time_mm", "mm", Math.Max(1, span.Minutes).ToString()));
		return text.ToString();
	}

	/// <summary>
	/// How long ago, in the largest unit only ("d", "hh" or "mm", at least one minute). The time is
	/// first rounded down to whole steps of stepSeconds, so the text changes at most once a step.
	/// </summary>
	public static string FormatTimeAgoShort(LocalizationManager loc, long secondsAgo, int stepSeconds)
	{
		long seconds = Math.Max(0L, secondsAgo);
		if (stepSeconds > 1)
		{
			seconds -= seconds % stepSeconds;
		}
		if (seconds >= day)
		{
			return loc.T("tf_time_d", "d", (seconds / day).ToString());
		}
		if (seconds >= hour)
		{
			return loc.T("tf_time_hh", "hh", (seconds / hour).ToString());
		}
		return loc.T("tf_time_mm", "mm", Math.Max(1L, seconds / minute).ToString());
	}

	/// <summary>A time left as "h:mm:ss" (hours not capped at 24); negative reads as 0:00:00.</summary>
	public static string GetHMSString(long seconds)
	{
		long s = Math.Max(0L, seconds);
		return string.Format("{0}:{1:00}:{2:00}", s / hour, (s % hour) / minute, s % minute);
	}

	#endregion
}
