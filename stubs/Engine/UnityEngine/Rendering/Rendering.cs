// Stand-in for the Unity engine (UnityEngine.Rendering): render settings that nothing draws with.
namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
	public enum ReflectionProbeUsage { Off = 0, BlendProbes = 1, BlendProbesAndSkybox = 2, Simple = 3 }
	public enum CameraEvent { BeforeDepthTexture = 0, AfterDepthTexture = 1, BeforeImageEffects = 18, AfterImageEffects = 19, AfterEverything = 20 }

	public class CommandBuffer : System.IDisposable
	{
		public string name { get; set; }
		public void Clear() { }
		public void Release() { }
		public void Dispose() { }
	}
}
