// Stand-in for the Unity engine's rendering types (Camera, Renderer, Material, Shader, textures, meshes, Graphics): nothing is drawn; they keep the values set on them.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
	[Flags] public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }
	public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2, DeferredShading = 3 }
	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGB2101010 = 8, DefaultHDR = 9, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15, R8 = 16, ARGBInt = 17, RGInt = 18, RInt = 19 }
	public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7 }
	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
	public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
	public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }
	public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

	public class Camera : Behaviour
	{
		static Camera _main;
		public static Camera main
		{
			get
			{
				if (IsAlive(_main) && _main.isActiveAndEnabled) return _main;
				foreach (Camera c in allCameras) if (c.CompareTag("MainCamera")) return _main = c;
				return null;
			}
		}
		/// <summary>
		/// This is always the main camera, unlike Unity, where current is the camera now rendering
		/// and is null outside rendering callbacks.
		/// </summary>
		public static Camera current { get { return main; } }
		public static Camera[] allCameras { get { return FindObjectsOfType<Camera>(); } }
		public static int allCamerasCount { get { return allCameras.Length; } }

		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public float orthographicSize { get; set; } = 5f;
		public bool orthographic { get; set; }
		public float depth { get; set; }
		/// <summary>
		/// This is always the screen's width over its height, and a value that is set is dropped,
		/// unlike Unity, where setting aspect overrides it until ResetAspect.
		/// </summary>
		public float aspect { get { return (float)Screen.width / Screen.height; } set { } }
		public int cullingMask { get; set; } = -1;
		public int eventMask { get; set; } = -1;
		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public RenderTexture targetTexture { get; set; }
		public DepthTextureMode depthTextureMode { get; set; }
		public bool useOcclusionCulling { get; set; } = true;
		public bool clearStencilAfterLightingPass { get; set; }
		public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		/// <summary>
		/// These give the whole screen size whatever rect or targetTexture is set, unlike Unity,
		/// which measures the camera's own viewport.
		/// </summary>
		public int pixelWidth { get { return Screen.width; } }
		public int pixelHeight { get { return Screen.height; } }

		Matrix4x4? _projection;
		public Matrix4x4 projectionMatrix
		{
			get
			{
				if (_projection.HasValue) return _projection.Value;
				if (orthographic) return Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane);
				return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
			}
			set { _projection = value; }
		}
		public void ResetProjectionMatrix() { _projection = null; }
		/// <summary>World to camera space (camera looks down -Z).</summary>
		public Matrix4x4 worldToCameraMatrix
		{
			get { Matrix4x4 flip = Matrix4x4.Scale(new Vector3(1f, 1f, -1f)); return flip * transform.worldToLocalMatrix; }
		}
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 cam = worldToCameraMatrix.MultiplyPoint3x4(position);
			Vector4 clip = projectionMatrix * new Vector4(cam.x, cam.y, cam.z, 1f);
			if (clip.w == 0f) return new Vector3(0.5f, 0.5f, -cam.z);
			return new Vector3((clip.x / clip.w + 1f) * 0.5f, (clip.y / clip.w + 1f) * 0.5f, -cam.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 position) { Vector3 v = WorldToViewportPoint(position); return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z); }
		public Vector3 ViewportToWorldPoint(Vector3 p)
		{
			Matrix4x4 inv = (projectionMatrix * worldToCameraMatrix).inverse;
			Vector4 ndc = new Vector4(p.x * 2f - 1f, p.y * 2f - 1f, 0.95f, 1f);
			Vector4 w = inv * ndc;
			Vector3 dir = (new Vector3(w.x, w.y, w.z) / w.w - transform.position).normalized;
			return transform.position + dir * p.z;
		}
		public Vector3 ScreenToWorldPoint(Vector3 p) { return ViewportToWorldPoint(new Vector3(p.x / pixelWidth, p.y / pixelHeight, p.z)); }
		public Vector3 ScreenToViewportPoint(Vector3 p) { return new Vector3(p.x / pixelWidth, p.y / pixelHeight, p.z); }
		public Ray ViewportPointToRay(Vector3 p)
		{
			Vector3 far = ViewportToWorldPoint(new Vector3(p.x, p.y, 1f));
			// ViewportToWorldPoint at z 0 returns the camera position, so every orthographic ray
			// starts there; in Unity they start at different points across the near plane.
			return orthographic ? new Ray(ViewportToWorldPoint(new Vector3(p.x, p.y, 0f)), transform.forward) : new Ray(transform.position, far - transform.position);
		}
		public Ray ScreenPointToRay(Vector3 p) { return ViewportPointToRay(ScreenToViewportPoint(p)); }
		public void Render() { }
		public void RenderWithShader(Shader shader, string replacementTag) { }
		public void SetReplacementShader(Shader shader, string replacementTag) { }
		public void ResetReplacementShader() { }
		public void CopyFrom(Camera other)
		{
			// Only these settings and the position and rotation are copied; Unity's CopyFrom
			// copies all camera settings and also the layer and scene.
			fieldOfView = other.fieldOfView; nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane;
			orthographicSize = other.orthographicSize; orthographic = other.orthographic; depth = other.depth;
			cullingMask = other.cullingMask; backgroundColor = other.backgroundColor; clearFlags = other.clearFlags;
			targetTexture = other.targetTexture; rect = other.rect; renderingPath = other.renderingPath;
			transform.position = other.transform.position; transform.rotation = other.transform.rotation;
		}
		public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer) { }
		public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer) { }
	}

	public class Renderer : Component
	{
		Material[] _materials = new Material[] { new Material((Shader)null) };
		public bool enabled { get; set; } = true;
		/// <summary>
		/// This returns the stored instance itself, so material and sharedMaterial are one object,
		/// unlike Unity, where reading material gives this renderer its own copy.
		/// </summary>
		public Material material { get { return _materials.Length > 0 ? _materials[0] : null; } set { _materials = new[] { value }; } }
		public Material sharedMaterial { get { return material; } set { material = value; } }
		public Material[] materials { get { return _materials; } set { _materials = value ?? new Material[0]; } }
		public Material[] sharedMaterials { get { return _materials; } set { materials = value; } }
		/// <summary>
		/// This is a zero-size box at the position, unlike Unity, where the bounds enclose the
		/// drawn mesh in world space.
		/// </summary>
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
		/// <summary>
		/// This is true whenever the renderer is enabled and active, unlike Unity, where it is true
		/// only while some camera sees the renderer.
		/// </summary>
		public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public int lightmapIndex { get; set; } = -1;
		public Vector4 lightmapScaleOffset { get; set; } = new Vector4(1f, 1f, 0f, 0f);
		public bool receiveShadows { get; set; } = true;
		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
		public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
		MaterialPropertyBlock _block;
		public void SetPropertyBlock(MaterialPropertyBlock properties) { _block = properties; }
		public void GetPropertyBlock(MaterialPropertyBlock dest) { if (_block != null) dest.CopyFrom(_block); }
	}
	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh { get; set; } public Transform[] bones { get; set; } = new Transform[0]; }

	/// <summary>Named shader properties stored by name or id.</summary>
	public class PropertyStore
	{
		internal readonly Dictionary<int, object> _values = new Dictionary<int, object>();
		internal void Put(int id, object v) { _values[id] = v; }
		internal T Take<T>(int id, T fallback) { object v; return _values.TryGetValue(id, out v) && v is T ? (T)v : fallback; }
	}

	public class Material : Object
	{
		readonly PropertyStore _props = new PropertyStore();
		internal Material() { }	// a blank material (missing art)
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { shader = source.shader; foreach (KeyValuePair<int, object> kv in source._props._values) _props.Put(kv.Key, kv.Value); name = source.name; }
		public Material(string contents) { }
		public Shader shader { get; set; }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }
		public int renderQueue { get; set; } = 2000;
		public int passCount { get { return 1; } }
		public string[] shaderKeywords { get; set; } = new string[0];

		static int Id(string n) { return Shader.PropertyToID(n); }
		/// <summary>
		/// This is true only once a value has been set under the name, unlike Unity, where it is
		/// true for every property the shader declares.
		/// </summary>
		public bool HasProperty(string n) { return _props._values.ContainsKey(Id(n)); }
		public bool HasProperty(int id) { return _props._values.ContainsKey(id); }
		public void SetFloat(string n, float v) { _props.Put(Id(n), v); }
		public void SetFloat(int id, float v) { _props.Put(id, v); }
		public float GetFloat(string n) { return _props.Take(Id(n), 0f); }
		public float GetFloat(int id) { return _props.Take(id, 0f); }
		public void SetInt(string n, int v) { _props.Put(Id(n), (float)v); }
		public void SetInt(int id, int v) { _props.Put(id, (float)v); }
		public int GetInt(string n) { return (int)GetFloat(n); }
		public int GetInt(int id) { return (int)GetFloat(id); }
		public void SetColor(string n, Color v) { _props.Put(Id(n), v); }
		public void SetColor(int id, Color v) { _props.Put(id, v); }
		public Color GetColor(string n) { return _props.Take(Id(n), Color.white); }
		public Color GetColor(int id) { return _props.Take(id, Color.white); }
		public void SetVector(string n, Vector4 v) { _props.Put(Id(n), v); }
		public void SetVector(int id, Vector4 v) { _props.Put(id, v); }
		public Vector4 GetVector(string n) { return _props.Take(Id(n), Vector4.zero); }
		public Vector4 GetVector(int id) { return _props.Take(id, Vector4.zero); }
		public void SetTexture(string n, Texture v) { _props.Put(Id(n), v); }
		public void SetTexture(int id, Texture v) { _props.Put(id, v); }
		public Texture GetTexture(string n) { return _props.Take<Texture>(Id(n), null); }
		public Texture GetTexture(int id) { return _props.Take<Texture>(id, null); }
		public void SetMatrix(string n, Matrix4x4 v) { _props.Put(Id(n), v); }
		public void SetMatrix(int id, Matrix4x4 v) { _props.Put(id, v); }
		public Matrix4x4 GetMatrix(string n) { return _props.Take(Id(n), Matrix4x4.identity); }
		/// <summary>
		/// Offset and scale are kept under their own ids rather than in Unity's name + "_ST"
		/// vector, so GetVector of that name does not see them here.
		/// </summary>
		public void SetTextureOffset(string n, Vector2 v) { _props.Put(Id(n + "_ST_offset"), v); }
		public Vector2 GetTextureOffset(string n) { return _props.Take(Id(n + "_ST_offset"), Vector2.zero); }
		public void SetTextureScale(string n, Vector2 v) { _props.Put(Id(n + "_ST_scale"), v); }
		public Vector2 GetTextureScale(string n) { return _props.Take(Id(n + "_ST_scale"), Vector2.one); }
		/// <summary>
		/// Keywords are ignored and shaderKeywords stays as it was set, unlike Unity, which adds or
		/// removes the keyword there.
		/// </summary>
		public void EnableKeyword(string k) { }
		public void DisableKeyword(string k) { }
		public bool SetPass(int pass) { return true; }
		public void CopyPropertiesFromMaterial(Material m) { foreach (KeyValuePair<int, object> kv in m._props._values) _props.Put(kv.Key, kv.Value); }
	}

	public sealed class MaterialPropertyBlock
	{
		readonly PropertyStore _props = new PropertyStore();
		public bool isEmpty { get { return _props._values.Count == 0; } }
		public void Clear() { _props._values.Clear(); }
		internal void CopyFrom(MaterialPropertyBlock o) { foreach (KeyValuePair<int, object> kv in o._props._values) _props.Put(kv.Key, kv.Value); }
		public void SetFloat(string n, float v) { _props.Put(Shader.PropertyToID(n), v); }
		public void SetFloat(int id, float v) { _props.Put(id, v); }
		public void SetColor(string n, Color v) { _props.Put(Shader.PropertyToID(n), v); }
		public void SetColor(int id, Color v) { _props.Put(id, v); }
		public void SetVector(string n, Vector4 v) { _props.Put(Shader.PropertyToID(n), v); }
		public void SetVector(int id, Vector4 v) { _props.Put(id, v); }
		public void SetTexture(string n, Texture v) { _props.Put(Shader.PropertyToID(n), v); }
		public void SetTexture(int id, Texture v) { _props.Put(id, v); }
		public void SetMatrix(int id, Matrix4x4 v) { _props.Put(id, v); }
		public float GetFloat(int id) { return _props.Take(id, 0f); }
		public Color GetColor(int id) { return _props.Take(id, Color.white); }
	}

	public sealed class Shader : Object
	{
		static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
		static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();
		public static int globalMaximumLOD { get; set; } = int.MaxValue;
		public int maximumLOD { get; set; }
		public bool isSupported { get { return true; } }
		public static int PropertyToID(string name)
		{
			lock (_ids) { int id; if (!_ids.TryGetValue(name ?? "", out id)) _ids[name ?? ""] = id = _ids.Count + 1; return id; }
		}
		/// <summary>Every shader name finds a shader (shaders are not compiled here).</summary>
		public static Shader Find(string name)
		{
			// Unlike Unity, which returns null for a shader name it does not know.
			lock (_shaders) { Shader s; if (!_shaders.TryGetValue(name ?? "", out s)) _shaders[name ?? ""] = s = new Shader { name = name }; return s; }
		}
		public static void SetGlobalColor(string n, Color c) { }
		public static void SetGlobalColor(int id, Color c) { }
		public static void SetGlobalFloat(string n, float v) { }
		public static void SetGlobalVector(string n, Vector4 v) { }
		public static void SetGlobalTexture(string n, Texture t) { }
		public static void EnableKeyword(string k) { }
		public static void DisableKeyword(string k) { }
	}

	public class Texture : Object
	{
		public virtual int width { get; set; } = 2;
		public virtual int height { get; set; } = 2;
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; }
		public int anisoLevel { get; set; }
	}

	public class Texture2D : Texture
	{
		Color[] _pixels;
		public TextureFormat format { get; private set; }
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height, format, mipmap, false) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
		{
			this.width = width; this.height = height; this.format = format;
			_pixels = new Color[Math.Max(0, width * height)];
		}
		internal Texture2D() : this(2, 2) { }
		public static Texture2D whiteTexture { get { Texture2D t = new Texture2D(4, 4); for (int i = 0; i < t._pixels.Length; i++) t._pixels[i] = Color.white; return t; } }
		public static Texture2D blackTexture { get { Texture2D t = new Texture2D(4, 4); for (int i = 0; i < t._pixels.Length; i++) t._pixels[i] = Color.black; return t; } }
		/// <summary>
		/// Coordinates outside the texture are always clamped whatever wrapMode is, unlike Unity,
		/// which clamps or repeats them by the wrap mode.
		/// </summary>
		public Color GetPixel(int x, int y) { x = Mathf.Clamp(x, 0, width - 1); y = Mathf.Clamp(y, 0, height - 1); return _pixels.Length == 0 ? Color.clear : _pixels[y * width + x]; }
		public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) _pixels[y * width + x] = c; }
		public Color[] GetPixels() { return (Color[])_pixels.Clone(); }
		public void SetPixels(Color[] colors) { if (colors != null && colors.Length == _pixels.Length) _pixels = (Color[])colors.Clone(); }
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
		/// <summary>The screen is not drawn: reading it gives clear pixels.</summary>
		public void ReadPixels(Rect source, int destX, int destY) { }
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }
		public bool Resize(int w, int h) { width = w; height = h; _pixels = new Color[w * h]; return true; }
		/// <summary>
		/// Nothing is decoded and the size and pixels stay as they were, while Unity reads the
		/// image into the texture and resizes it.
		/// </summary>
		public bool LoadImage(byte[] data) { return data != null && data.Length > 0; }
		/// <summary>A PNG of the pixels (uncompressed deflate blocks).</summary>
		public byte[] EncodeToPNG() { return Png.Encode(width, height, _pixels); }
	}

	public class Cubemap : Texture { }

	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }
		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; this.depth = depth; this.format = format; }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth, format) { }
		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
		public bool generateMips { get; set; }
		public bool useMipMap { get; set; }
		public int antiAliasing { get; set; } = 1;
		bool _created;
		public RenderBuffer colorBuffer { get { return new RenderBuffer(); } }
		public RenderBuffer depthBuffer { get { return new RenderBuffer(); } }
		public bool Create() { _created = true; return true; }
		public bool IsCreated() { return _created; }
		public void Release() { _created = false; }
		public void DiscardContents() { }
		/// <summary>
		/// Each call makes a new texture and ReleaseTemporary does nothing, unlike Unity, which
		/// reuses released textures from a pool.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height) { return new RenderTexture(width, height, 0); }
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer) { return new RenderTexture(width, height, depthBuffer); }
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) { return new RenderTexture(width, height, depthBuffer, format); }
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite) { return new RenderTexture(width, height, depthBuffer, format); }
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite, int antiAliasing) { return new RenderTexture(width, height, depthBuffer, format); }
		public static void ReleaseTemporary(RenderTexture temp) { }
	}
	public struct RenderBuffer { }

	public sealed class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Vector2[] uv2 { get; set; } = new Vector2[0];
		public Color[] colors { get; set; } = new Color[0];
		public int[] triangles { get; set; } = new int[0];
		public int vertexCount { get { return vertices.Length; } }
		public int subMeshCount { get; set; } = 1;
		public Bounds bounds { get; set; }
		/// <summary>
		/// Topology and submesh are ignored and the indices replace the triangle list, unlike
		/// Unity, which stores them for that submesh with that topology.
		/// </summary>
		public void SetIndices(int[] indices, MeshTopology topology, int submesh) { triangles = indices; }
		public void UploadMeshData(bool markNoLogerReadable) { }
		public void RecalculateBounds()
		{
			if (vertices.Length == 0) { bounds = new Bounds(); return; }
			Bounds b = new Bounds(vertices[0], Vector3.zero);
			foreach (Vector3 v in vertices) b.Encapsulate(v);
			bounds = b;
		}
		/// <summary>
		/// Normals keep whatever was set, unlike Unity, which computes them from the triangles.
		/// </summary>
		public void RecalculateNormals() { }
		public void Clear() { vertices = new Vector3[0]; uv = new Vector2[0]; uv2 = new Vector2[0]; triangles = new int[0]; colors = new Color[0]; normals = new Vector3[0]; }
		/// <summary>Joins the meshes' vertices (moved by their matrices) and triangles.</summary>
		public void CombineMeshes(CombineInstance[] combine) { CombineMeshes(combine, true, true); }
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes) { CombineMeshes(combine, mergeSubMeshes, true); }
		/// <summary>
		/// mergeSubMeshes and subMeshIndex are ignored and only vertices, uv and triangles are
		/// joined, so normals, colors and uv2 keep their old values, unlike Unity, which combines
		/// those too.
		/// </summary>
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
		{
			List<Vector3> v = new List<Vector3>(); List<Vector2> u = new List<Vector2>(); List<int> t = new List<int>();
			foreach (CombineInstance c in combine)
			{
				if (c.mesh is null) continue;
				int offset = v.Count;
				foreach (Vector3 p in c.mesh.vertices) v.Add(useMatrices ? c.transform.MultiplyPoint3x4(p) : p);
				u.AddRange(c.mesh.uv);
				foreach (int i in c.mesh.triangles) t.Add(i + offset);
			}
			vertices = v.ToArray(); uv = u.ToArray(); triangles = t.ToArray();
			RecalculateBounds();
		}
	}

	public struct CombineInstance
	{
		public Mesh mesh { get; set; }
		public int subMeshIndex { get; set; }
		public Matrix4x4 transform { get; set; }
	}

	public sealed class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
		/// <summary>
		/// This returns the shared mesh itself, making one if there is none, unlike Unity, where
		/// reading mesh gives this filter its own copy of the shared mesh.
		/// </summary>
		public Mesh mesh { get { if (sharedMesh is null) sharedMesh = new Mesh(); return sharedMesh; } set { sharedMesh = value; } }
	}

	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { }
		public static void Blit(Texture source, Material mat) { }
		public static void Blit(Texture source, Material mat, int pass) { }
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera) { }
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex) { }
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties) { }
		public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer) { }
		public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties, bool castShadows = true, bool receiveShadows = true) { }
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties, bool castShadows, bool receiveShadows = true) { }
		public static void SetRenderTarget(RenderTexture rt) { RenderTexture.active = rt; }
		public static void SetRenderTarget(RenderBuffer colorBuffer, RenderBuffer depthBuffer) { }
	}

	public static class GL
	{
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth) { }
	}

	public class Light : Behaviour
	{
		public int cullingMask { get; set; } = -1;
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1f;
	}

	public class Skybox : Behaviour { public Material material { get; set; } }

	public class Font : Object
	{
		public Material material { get; set; } = new Material((Shader)null);
		public bool dynamic { get { return true; } }
		public int fontSize { get; set; } = 16;
		public Font() { }
		public Font(string name) { this.name = name; }
		public static Font CreateDynamicFontFromOSFont(string fontname, int size) { return new Font(fontname) { fontSize = size }; }
		public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size) { return new Font(fontnames != null && fontnames.Length > 0 ? fontnames[0] : "") { fontSize = size }; }
		public static string[] GetOSInstalledFontNames() { return new string[] { "Arial" }; }
	}

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum TextAlignment { Left, Center, Right }
	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
	public enum HorizontalWrapMode { Wrap = 0, Overflow = 1 }
	public enum VerticalWrapMode { Truncate = 0, Overflow = 1 }

	public sealed class TextMesh : Component
	{
		public string text { get; set; } = "";
		public Font font { get; set; }
		public int fontSize { get; set; }
		public float characterSize { get; set; } = 1f;
		public Color color { get; set; } = Color.white;
		public TextAnchor anchor { get; set; }
		public TextAlignment alignment { get; set; }
	}

	public sealed class Canvas : Behaviour { public RenderMode renderMode { get; set; } public int sortingOrder { get; set; } }

	public sealed class ParticleSystem : Component
	{
		bool _playing;
		public struct EmissionModule { public bool enabled { get; set; } }
		public EmissionModule emission { get; set; } = new EmissionModule { enabled = true };
		public int maxParticles { get; set; } = 1000;
		public float playbackSpeed { get; set; } = 1f;
		public Color startColor { get; set; } = Color.white;
		public float startSize { get; set; } = 1f;
		public float startSpeed { get; set; } = 5f;
		public float duration { get; set; } = 5f;
		public bool loop { get; set; } = true;
		public bool isPlaying { get { return _playing; } }
		public bool isStopped { get { return !_playing; } }
		public void Play() { _playing = true; }
		public void Play(bool withChildren) { _playing = true; }
		public void Stop() { _playing = false; }
		public void Stop(bool withChildren) { _playing = false; }
		/// <summary>
		/// Pause leaves isStopped true, unlike Unity, where a paused system is neither playing nor
		/// stopped.
		/// </summary>
		public void Pause() { _playing = false; }
		public void Clear() { }
		public void Simulate(float t) { }
	}
}
