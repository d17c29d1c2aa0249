/*
 * Formats messages with string.Format and passes them to the onLog handler if one is set; being
 * DEBUG-conditional, calls vanish from builds without that symbol.
 */
using UnityEngine;

namespace UISystem
{
public static class Log
{
	public static System.Action<string> onLog = null;

	[System.Diagnostics.Conditional("DEBUG")]
	public static void Print(string format, params object[] argv)
	{
		if (onLog != null)
		{
			onLog(string.Format(format, argv));
		}
	}

	[System.Diagnostics.Conditional("DEBUG")]
	public static void PrintError(string format, params object[] argv)
	{
		if (onLog != null)
		{
			onLog("<color=#ff0000>" + string.Format(format, argv) + "</color>");
		}
	}
}
}
