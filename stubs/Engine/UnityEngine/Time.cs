// Stand-in for the Unity engine (UnityEngine.Time): frame time taken from the real clock by FrameLoop.
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		static readonly Stopwatch _clock = Stopwatch.StartNew();
		static float _lastReal;

		public static float time { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		/// <summary>
		/// Returns the frame's delta unsmoothed, while Unity averages it over recent frames.
		/// </summary>
		public static float smoothDeltaTime { get { return deltaTime; } }
		public static float timeSinceLevelLoad { get { return time - _levelLoadTime; } }
		public static int frameCount { get; private set; }
		public static float timeScale { get; set; } = 1f;
		public static float maximumDeltaTime { get; set; } = 1f / 3f;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float fixedTime { get { return time; } }
		public static float realtimeSinceStartup { get { return (float)_clock.Elapsed.TotalSeconds; } }

		static float _levelLoadTime;
		internal static void LevelLoaded() { _levelLoadTime = time; }

		/// <summary>Advances the clocks to the real time now.</summary>
		internal static void BeginFrame()
		{
			float now = realtimeSinceStartup;
			float dt = frameCount == 0 ? 0f : now - _lastReal;
			_lastReal = now;
			if (dt > maximumDeltaTime) dt = maximumDeltaTime;
			unscaledDeltaTime = dt;
			unscaledTime += dt;
			deltaTime = dt * timeScale;
			time += deltaTime;
			frameCount++;
		}
	}
}
