using System;
using System.Diagnostics;
using System.Text;
using UnityEngine;

/// <summary>
/// Assert throws and Warn logs a Unity warning. Both skip null arguments and join the rest with no
/// separator. For example, ("a", null, 5) gives "a5".
/// </summary>
public static class DebugUtils
{
	/// <summary>
	/// Assert the specified condition if is false.
	/// No parameters for performance.
	/// </summary>
	/// <param name="condition">Condition for the Assert method.</param>
	[DebuggerHidden]
	[Conditional("DEBUG")]
	public static void Assert(bool condition)
	{
		Assert(condition, null, null, null, null, null, null, null);
	}


	/// <summary>
	/// Assert the specified condition and p1 if the condition is false.
	/// One parameter for performance.
	/// </summary>
	/// <param name="condition">Condition for the Assert method.</param>
	/// <param name="p1">the string to log.</param>
	[DebuggerHidden]
	[Conditional("DEBUG")]
	public static void Assert(bool condition, object p1)
	{
		Assert(condition, p1, null, null, null, null, null, null);
	}

	/// <summary>
	/// Assert the specified condition and p1 p2 if the condition is false.
	/// Two parameters for performance.
	/// </summary>
	/// <param name="condition">Condition for the Assert method.</param>
	/// <param name="p1">the string to log.</param>
	/// <param name="p2">the string to log.</param>
	[DebuggerHidden]
	[Conditional("DEBUG")]
	public static void Assert(bool condition, object p1, object p2)
	{
		Assert(condition, p1, p2, null, null, null, null, null);
	}

	/// <summary>
	/// Assert the specified condition and p1 p2 p3 if the condition is false.
	/// Three parameters for performance.
	/// </summary>
	/// <param name="condition">Condition for the Assert method.</param>
	/// <param name="p1">the string to log.</param>
	/// <param name="p2">the string to log.</param>
	/// <param name="p3">the string to log.</param>
	[DebuggerHidden]
	[Conditional("DEBUG")]
	public static void Assert(bool condition, object p1, object p2, object p3)
	{
		Assert(condition, p1, p2, p3, null, null, null, null);
	}

	/// <summary>
	/// Assert the specified condition and p1 p2 p3 p4 if the condition is false.
	/// Four parameters for performance.
	/// </summary>
	/// <param name="condition">Condition for the Assert method.</param>
	/// <param name="p1">the string to log.</param>
	/// <param name="p2">the string to log.</param>
	/// <param name="p3">the string to log.</param>
	/// <param name="p4">the string to log.</param>
	[DebuggerHidden]
	[Conditional("DEBUG")]
	public static void Assert(bool condition, object p1, object p2, object p3, object p4)
	{
		Assert(condition, p1, p2, p3, p4, null, null, null);
	}

	/// <summary>
	/// Assert the specified condition and p1 p2 p3 p4 p5 if the condition is false.
	/// Five parameters for performance.
	/// </summary>
	/// <param name="condition">Condition for the Assert method.</param>
	/// <param name="p1">the string to log.</param>
	/// <param name="p2">the string to log.</param>
	/// <param name="p3">the string to log.</param>
	/// <param name="p4">the string to log.</param>
	/// <param name="p5">the string to log.</param>
	[DebuggerHidden]
	[Conditional("DEBUG")]
	public static void Assert(bool condition, object p1, object p2, object p3, object p4, object p5)
	{
		Assert(condition, p1, p2, p3, p4, p5, null, null);
	}

	/// <summary>
	/// Assert the specified condition and p1 p2 p3 p4 p5 p6 if the condition is false.
	/// Six parameters for performance.
	/// </summary>
	/// <param name="condition">Condition for the Assert method.</param>
	/// <param name="p1">the string to log.</param>
	/// <param name="p2">the string to log.</param>
	/// <param name="p3">the string to log.</param>
	/// <param name="p4">the string to log.</param>
	/// <param name="p5">the string to log.</param>
	/// <param name="p6">the string to log.</param>
	[DebuggerHidden]
	[Conditional("DEBUG")]
	public static void Assert(bool condition, object p1, object p2, object p3, object p4, object p5, object p6)
	{
		Assert(condition, p1, p2, p3, p4, p5, p6, null);
	}

	/// <summary>
	/// This is the actual Assert with no performance tweaks.
	/// </summary>
	/// <param name="condition">Condition for the Assert method</param>
	/// <param name="p1">the string to log</param>
	/// <param name="p2">the string to log</param>
	/// <param name="p3">the string to log</param>
	/// <param name="p4">the string to log</param>
	/// <param name="p5">the string to log</param>
	/// <param name="p6">the string to log</param>
	/// <param name="p7">the string to log</param>
	[DebuggerHidden]
	[Conditional("DEBUG")]
	public static void Assert(bool condition, object p1, object p2, object p3, object p4, object p5, object p6, object p7)
	{
		if (!condition)
		{
			StringBuilder builder = new StringBuilder();
			if (p1 != null)
			{
				builder.Append(p1.ToString());
			}

			if (p2 != null)
			{
				builder.Append(p2.ToString());
			}

			if (p3 != null)
			{
				builder.Append(p3.ToString());
			}

			if (p4 != null)
			{
				builder.Append(p4.ToString());
			}

			if (p5 != null)
			{
				builder.Append(p5.ToString());
			}

			if (p6 != null)
			{
				builder.Append(p6.ToString());
			}

			if (p7 != null)
			{
				builder.Append(p7.ToString());
			}

			// A plain Exception is thrown so that a failed assert stops the caller, in DEBUG
			// builds only.
			throw new Exception(builder.ToString());
		}
	}

	/// <summary>
	/// Warn the specified condition if is false.
	/// No parameters for performance.
	/// </summary>
	/// <param name="condition">Condition for the Warn method.</param>
	[DebuggerHidden]
	[Conditional("DEBUG")]
	public static void Warn(bool condition)
	{
		Warn(condition, null, null, null, null, null, null, null);
	}

	/// <summary>
	/// Warn the specified condition and p1 if the condition is false.
	/// One parameter for performance.
	/// </summary>
	/// <param name="condition">Condition for the Warn method.</param>
	/// <param name="p1">the string to log.</param>
	[DebuggerHidden]
	[Conditional("DEBUG")]
	public static void Warn(bool condition, object p1)
	{
		Warn(condition, p1, null, null, null, null, null, null);
	}

	/// <summary>
	/// Warn the specified condition and p1 p2 if the condition is false.
	/// Two parameters for performance.
	/// </summary>
	/// <param name="condition">Condition for the Warn method.</param>
	/// <param name="p1">the string to log.</param>
	/// <param name="p2">the string to log.</param>
	[DebuggerHidden]
	[Conditional("DEBUG")]
	public static void Warn(bool condition, object p1, object p2)
	{
		Warn(condition, p1, p2, null, null, null, null, null);
	}

	/// <summary>
	/// Warn the specified condition and p1 p2 p3 if the condition is false.
	/// Three parameters for performance.
	/// </summary>
	/// <param name="condition">Condition for the Warn method.</param>
	/// <param name="p1">the string to log.</param>
	/// <param name="p2">the string to log.</param>
	/// <param name="p3">the string to log.</param>
	[Conditional("DEBUG")]
	public static void Warn(bool condition, object p1, object p2, object p3)
	{
		Warn(condition, p1, p2, p3, null, null, null, null);
	}

	/// <summary>
	/// Warn the specified condition and p1 p2 p3 p4 if the condition is false.
	/// Four parameters for performance.
	/// </summary>
	/// <param name="condition">Condition for the Warn method.</param>
	/// <param name="p1">the string to log.</param>
	/// <param name="p2">the string to log.</param>
	/// <param name="p3">the string to log.</param>
	/// <param name="p4">the string to log.</param>
	[DebuggerHidden]
	[Conditional("DEBUG")]
	public static void Warn(bool condition, object p1, object p2, object p3, object p4)
	{
		Warn(condition, p1, p2, p3, p4, null, null, null);
	}

	/// <summary>
	/// Warn the specified condition and p1 p2 p3 p4 p5 if the condition is false.
	/// Five parameters for performance.
	/// </summary>
	/// <param name="condition">Condition for the Warn method.</param>
	/// <param name="p1">the string to log.</param>
	/// <param name="p2">the string to log.</param>
	/// <param name="p3">the string to log.</param>
	/// <param name="p4">the string to log.</param>
	/// <param name="p5">the string to log.</param>
	[DebuggerHidden]
	[Conditional("DEBUG")]
	public static void Warn(bool condition, object p1, object p2, object p3, object p4, object p5)
	{
		Warn(condition, p1, p2, p3, p4, p5, null, null);
	}

	/// <summary>
	/// Warn the specified condition and p1 p2 p3 p4 p5 p6 if the condition is false.
	/// Six parameters for performance.
	/// </summary>
	/// <param name="condition">Condition for the Warn method.</param>
	/// <param name="p1">the string to log.</param>
	/// <param name="p2">the string to log.</param>
	/// <param name="p3">the string to log.</param>
	/// <param name="p4">the string to log.</param>
	/// <param name="p5">the string to log.</param>
	/// <param name="p6">the string to log.</param>
	[DebuggerHidden]
	[Conditional("DEBUG")]
	public static void Warn(bool condition, object p1, object p2, object p3, object p4, object p5, object p6)
	{
		Warn(condition, p1, p2, p3, p4, p5, p6, null);
	}

	/// <summary>
	/// This is the actual Warn with no performance tweaks.
	/// </summary>
	/// <param name="condition">Condition for the Warn method.</param>
	/// <param name="p1">the string to log.</param>
	/// <param name="p2">the string to log.</param>
	/// <param name="p3">the string to log.</param>
	/// <param name="p4">the string to log.</param>
	/// <param name="p5">the string to log.</param>
	/// <param name="p6">the string to log.</param>
	/// <param name="p7">the string to log.</param>
	[DebuggerHidden]
	[Conditional("DEBUG")]
	public static void Warn(bool condition, object p1, object p2, object p3, object p4, object p5, object p6, object p7)
	{
		if (!condition)
		{
			StringBuilder builder = new StringBuilder();
			if (p1 != null)
			{
				builder.Append(p1.ToString());
			}

			if (p2 != null)
			{
				builder.Append(p2.ToString());
			}

			if (p3 != null)
			{
				builder.Append(p3.ToString());
			}

			if (p4 != null)
			{
				builder.Append(p4.ToString());
			}

			if (p5 != null)
			{
				builder.Append(p5.ToString());
			}

			if (p6 != null)
			{
                builder.Append(p6.ToString());
			}

			if (p7 != null)
			{
                builder.Append(p7.ToString());
			}

			// Warn never throws, and execution continues after the log.
			UnityEngine.Debug.LogWarning(builder.ToString());
		}
	}
}
