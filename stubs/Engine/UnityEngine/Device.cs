// Stand-in for the Unity engine (UnityEngine.Screen, SystemInfo, QualitySettings, Network): a phone-sized screen and a plain device description.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Device values are fixed in this stub: the screen starts at 1920 by 1080 with one 60 Hz
	/// resolution, GetQualityLevel is always 0 and SetQualityLevel ignores its index, every texture
	/// format reports as supported, and deviceUniqueIdentifier is a random id written once to a
	/// file under persistentDataPath instead of one read from the device.
	/// </summary>
	public enum BlendWeights { OneBone = 1, TwoBones = 2, FourBones = 4 }
	public enum AnisotropicFiltering { Disable = 0, Enable = 1, ForceEnable = 2 }
	public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }

	public static class Screen
	{
		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;
		public static float dpi { get { return 320f; } }
		public static bool fullScreen { get; set; } = true;
		public static int sleepTimeout { get; set; }
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
		public static Resolution[] resolutions { get { return new[] { currentResolution }; } }
		public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; fullScreen = fullscreen; }
		public static void SetResolution(int w, int h, bool fullscreen, int preferredRefreshRate) { SetResolution(w, h, fullscreen); }
	}

	public static class SystemInfo
	{
		public static string deviceModel { get { return "Stand-in Android Device"; } }
		public static string deviceName { get { return Environment.MachineName; } }
		/// <summary>A stable id of the run folder, kept in a file there.</summary>
		public static string deviceUniqueIdentifier
		{
			get
			{
				lock (typeof(SystemInfo))
				{
					string dir = System.IO.Path.Combine(Application.persistentDataPath, "device");
					string file = System.IO.Path.Combine(dir, "device-id.txt");
					System.IO.Directory.CreateDirectory(dir);
					if (!System.IO.File.Exists(file)) System.IO.File.WriteAllText(file, Guid.NewGuid().ToString("N"));
					return System.IO.File.ReadAllText(file).Trim();
				}
			}
		}
		public static string operatingSystem { get { return "Android OS 7.0 / API-24"; } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
		public static int systemMemorySize { get { return 4096; } }
		public static int graphicsMemorySize { get { return 1024; } }
		public static string graphicsDeviceName { get { return "Stand-in GPU"; } }
		public static string graphicsDeviceVendor { get { return "Stand-in"; } }
		public static int graphicsDeviceID { get { return 0; } }
		public static string graphicsDeviceVersion { get { return "OpenGL ES 3.0"; } }
		public static bool supportsImageEffects { get { return true; } }
		public static bool supportsRenderTextures { get { return true; } }
		public static bool SupportsRenderTextureFormat(RenderTextureFormat format) { return true; }
		public static bool SupportsTextureFormat(TextureFormat format) { return true; }
	}

	public static class QualitySettings
	{
		public static BlendWeights blendWeights { get; set; } = BlendWeights.TwoBones;
		public static AnisotropicFiltering anisotropicFiltering { get; set; }
		public static int antiAliasing { get; set; }
		public static int masterTextureLimit { get; set; }
		public static int pixelLightCount { get; set; }
		public static int vSyncCount { get; set; }
		public static int GetQualityLevel() { return 0; }
		public static void SetQualityLevel(int index) { }
	}

	public struct NetworkPlayer
	{
		public string ipAddress { get { return "127.0.0.1"; } }
	}

	public static class Network
	{
		public static NetworkPlayer player { get { return new NetworkPlayer(); } }
	}
}
