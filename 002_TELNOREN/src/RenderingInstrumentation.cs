using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;

/// <summary>
/// Device readings and device actions for the profiling instruments. A reading the device does not
/// offer is reported as UNAVAILABLE rather than made up.
/// </summary>
public static class RenderingInstrumentation
{
	#region Constants

	/// <summary>
	/// Returned by a reading this device cannot take.
	/// </summary>
	public const float UNAVAILABLE = -1f;

	private const string SCREENSHOT_FOLDER = "Screenshots";

	#endregion

	#region Fields

	private static TimeSpan _lastProcessorTime = TimeSpan.Zero;
	private static Stopwatch _processorClock;

	#endregion

	#region Public Methods

	public static void Log(string message)
	{
		LoggingManager.Log(message);
	}

	/// <summary>
	/// The device offers no battery reading.
	/// </summary>
	public static float GetDeviceBatteryLevel()
	{
		return UNAVAILABLE;
	}

	/// <summary>
	/// The device offers no screen brightness reading.
	/// </summary>
	public static float GetDeviceBrightnessLevel()
	{
		return UNAVAILABLE;
	}

	/// <summary>
	/// The device offers no GPU load reading.
	/// </summary>
	public static float GetGPUUsagePercent()
	{
		return UNAVAILABLE;
	}

	/// <summary>
	/// The share of all processors this process used since the previous call, in percent. The
	/// first call only starts the measurement and returns UNAVAILABLE.
	/// </summary>
	public static float GetProcessorInfoUsagePercent()
	{
		TimeSpan processorTime = Process.GetCurrentProcess().TotalProcessorTime;
		if (_processorClock == null)
		{
			_processorClock = Stopwatch.StartNew();
			_lastProcessorTime = processorTime;
			return UNAVAILABLE;
		}

		double elapsedMs = _processorClock.Elapsed.TotalMilliseconds;
		double usedMs = (processorTime - _lastProcessorTime).TotalMilliseconds;
		_processorClock.Reset();
		_processorClock.Start();
		_lastProcessorTime = processorTime;

		if (elapsedMs <= 0.0)
		{
			return UNAVAILABLE;
		}
		return (float)(usedMs / (elapsedMs * SystemInfo.processorCount) * 100.0);
	}

	/// <summary>
	/// Bytes currently held by the managed heap.
	/// </summary>
	public static float GetTotalAllocatedMemory()
	{
		return GC.GetTotalMemory(false);
	}

	/// <summary>
	/// The device has no NFC, so the file is left where it is and the log says so.
	/// </summary>
	public static void NFCSend(string filePath)
	{
		LoggingManager.LogWarning("NFC is not available on this device; the file stays at: " + filePath);
	}

	/// <summary>
	/// Writes the texture as a PNG into the app's screenshot folder, named by the time taken.
	/// </summary>
	public static void SaveTextureToCameraRoll(Texture2D texture)
	{
		if (texture == null)
		{
			return;
		}

		string folder = Path.Combine(Application.persistentDataPath, SCREENSHOT_FOLDER);
		Directory.CreateDirectory(folder);
		string path = Path.Combine(folder, "screenshot_" + DateTime.UtcNow.ToString("yyyyMMdd_HHmmss_fff") + ".png");
		File.WriteAllBytes(path, texture.EncodeToPNG());
		LoggingManager.Log("Saved screenshot to: " + path);
	}

	#endregion
}
