/*
 * Forwards messages to Unity's Debug log. Log and EditorLog carry Conditional("DEBUG"), so calls
 * to them, together with their argument expressions, are dropped from builds without that symbol.
 * Warnings, errors and exceptions always pass through.
 */
using System;
using UnityEngine;

public class LoggingManager
{
	public LoggingManager ()
	{
	}

	[System.Diagnostics.Conditional("DEBUG")]
	public static void Log(System.Object logMessage)
	{
		Debug.Log (logMessage);
	}

	public static void LogWarning(System.Object logMessage)
	{
		Debug.LogWarning (logMessage);
	}

	public static void LogError(System.Object logMessage)
	{
		Debug.LogError (logMessage);
	}

	[System.Diagnostics.Conditional("DEBUG")]
	public static void EditorLog(System.Object logMessage)
	{
	}

	public static void LogException(System.Exception exception)
	{
		Debug.LogException(exception);
	}
}
