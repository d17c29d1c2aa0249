/*
 * Renders three textures and three colors through the TextureCombine shader into a single texture.
 * Construction builds a disabled orthographic camera, a material for that shader, a
 * width-by-height quad on the given layer, and an ARGB32 render buffer. BuildTexture sets the
 * material inputs, renders the quad into the buffer, and reads the result back into a
 * caller-supplied Texture2D. NewCompatibleTexture can create that Texture2D with a matching size,
 * format and mipmap setting. Release, reached through OnDestroy, destroys the created objects;
 * since this class is not a MonoBehaviour, OnDestroy runs only when called explicitly.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class TextureBuilderEngine {

	public struct CombinedTextureDescriptor {
		public Texture texture0, texture1, texture2;

		public Color color0, color1, color2;
	}

	#region Private properties

	private GameObject _cameraGo;					
	private Camera _camera;						   
	private GameObject _meshGo;						   		   
	private int _width, _height;						   
	private Material _material;						
	private int _tex0Loc, _tex1Loc, _tex2Loc;		   
	private int _color0Loc, _color1Loc, _color2Loc;	   
	private RenderTexture _renderBuffer;
	private bool _mipmappingEnabled;

	#endregion

	public TextureBuilderEngine(int width, int height, string layer, bool mipmapping) {
		Initialize(width, height, layer, mipmapping);
	}

	/// <summary>
	/// Static, so one flag is shared by every instance; Initialize sets it true and Release sets it
	/// false.
	/// </summary>
	static bool _globalLock = false;
	public void OnDestroy() {
		Release();
	}
	private void Initialize(int width, int height, string layer, bool mipmapping) {
		_globalLock = true;

		_width = width;
		_height = height;
		_mipmappingEnabled = mipmapping;

		//------------------------------------------------
		// Create Camera
		//------------------------------------------------ 
		_cameraGo = new GameObject("_TextureBuilder_Camera");
		_camera = _cameraGo.AddComponent<Camera>();
		// Disabled so the camera renders only when BuildTexture calls Render, not every frame.
		_camera.enabled = false;
		_camera.backgroundColor = new Color (0.0f, 0.0f, 0.0f, 0.0f);
		_camera.clearFlags = CameraClearFlags.SolidColor;
		_camera.orthographic = true;
		// Maps x from 0 to width and y from 0 to height onto the viewport, so one unit is one
		// pixel; at 256x128 the quad corner (256,128) lands on the top-right pixel.
		_camera.projectionMatrix = Matrix4x4.Ortho (0.0f, width, 0.0f, height, -1.0f, 1.0f);
		// These planes match the Ortho depth range of -1 to 1, and the quad at z 0 lies between
		// them.
		_camera.nearClipPlane = -1.0f;
		_camera.farClipPlane = 1.0f;

		//------------------------------------------------
		// Create Material
		//------------------------------------------------
		Shader shader = Shader.Find("TELNOREN/Rendering/TextureCombine");
		_material = new Material(shader);

		_tex0Loc = Shader.PropertyToID("_Texture0");
		_tex1Loc = Shader.PropertyToID("_Texture1");
		_tex2Loc = Shader.PropertyToID("_Texture2");
		
		_color0Loc = Shader.PropertyToID("_Color0");
		_color1Loc = Shader.PropertyToID("_Color1");
		_color2Loc = Shader.PropertyToID("_Color2");

		//------------------------------------------------
		// Create Mesh
		//------------------------------------------------
		_meshGo = new GameObject("_TextureBuilder_Mesh");
		MeshRenderer meshRenderer = _meshGo.AddComponent<MeshRenderer> ();
		meshRenderer.sharedMaterial = _material;
		meshRenderer.shadowCastingMode = ShadowCastingMode.Off;	
		meshRenderer.receiveShadows = false;					
		meshRenderer.reflectionProbeUsage = ReflectionProbeUsage.Off;

		Mesh mesh = new Mesh ();
		mesh.name = _meshGo.name;
	
		Vector3[] vertices = new Vector3[4];
		vertices[0] = new Vector3(0.0f, 0.0f, 0.0f);
		vertices[1] = new Vector3(width, 0.0f, 0.0f);
		vertices[2] = new Vector3(width, height, 0.0f);
		vertices[3] = new Vector3(0.0f, height, 0.0f);
		mesh.vertices = vertices;

		Vector2[] uvs = new Vector2[4];
		uvs[0] = new Vector2(0.0f, 0.0f);
		uvs[1] = new Vector2(1.0f, 0.0f);
		uvs[2] = new Vector2(1.0f, 1.0f);
		uvs[3] = new Vector2(0.0f, 1.0f);
		mesh.uv = uvs;

		// Two triangles, 0-1-2 and 2-3-0, cover the whole quad.
		int[] triangles = new int[6];
		triangles[0] = 0;
		triangles[1] = 1;
		triangles[2] = 2;
		triangles[3] = 2;
		triangles[4] = 3;
		triangles[5] = 0;
		mesh.SetIndices(triangles, MeshTopology.Triangles, 0);
		// Passing true frees the CPU-side copy of the mesh, so scripts can no longer read or
		// change it.
		mesh.UploadMeshData(true);
		
		MeshFilter meshFilter = _meshGo.AddComponent<MeshFilter> ();
		meshFilter.sharedMesh = mesh;
		
		_meshGo.layer = LayerMask.NameToLayer(layer);
		// The culling mask holds only the quad's layer, so other objects on that camera's view
		// never reach the output.
		_camera.cullingMask = 1 << _meshGo.layer;

		// Depth bits of 0 give no depth buffer, which one flat quad does not need.
		_renderBuffer = new RenderTexture (width, height, 0, RenderTextureFormat.ARGB32);
	}

	private void Release()
	{
		Object.Destroy (_cameraGo);
		Object.Destroy (_meshGo);
		Object.Destroy (_material);
		Object.Destroy (_renderBuffer);
		_cameraGo 		= null;
		_meshGo 		= null;
		_material 		= null;
		_renderBuffer	= null;

		_globalLock = false;
	}

	#region API

	/// <summary>
	/// Generates a texture compatible with this TextureBuilderEngine configuration.
	/// </summary>
	/// <returns>The compatible texture.</returns>
	public Texture2D NewCompatibleTexture()
	{
		return new Texture2D (_width, _height, TextureFormat.ARGB32, _mipmappingEnabled);
	}

	/// <summary>
	/// Build the specified texture using the specified descriptor, destination receives the result.
	/// </summary>
	/// <param name="descriptor">Descriptor.</param>
	/// <param name="destination">Destination.</param>
	public void BuildTexture(CombinedTextureDescriptor descriptor, Texture2D destination)
	{
		// Configure material
		ConfigureMaterialFromDescriptor (_material, descriptor);

		_camera.targetTexture = _renderBuffer;
		// Making the buffer active is what lets ReadPixels below copy from it instead of the
		// screen.
		RenderTexture.active = _renderBuffer;

		_camera.Render ();

		// Copies the whole buffer to the destination's origin, so the destination needs at least
		// width by height pixels, as NewCompatibleTexture provides.
		destination.ReadPixels (new Rect (0.0f, 0.0f, _width, _height), 0, 0, _mipmappingEnabled);
		destination.Apply(_mipmappingEnabled);
		
		// Both targets are reset to null so later rendering returns to the screen.
		RenderTexture.active = null;
		_camera.targetTexture = null;
	}

	#endregion

	#region Configuration Utilities

	/// <summary>
	/// Uses the property IDs cached in Initialize rather than looking names up on every build.
	/// </summary>
	private void ConfigureMaterialFromDescriptor(Material mat, CombinedTextureDescriptor desc)
	{
		mat.SetTexture (_tex0Loc, desc.texture0);
		mat.SetTexture (_tex1Loc, desc.texture1);
		mat.SetTexture (_tex2Loc, desc.texture2);

		mat.SetColor (_color0Loc, desc.color0);
		mat.SetColor (_color1Loc, desc.color1);
		mat.SetColor (_color2Loc, desc.color2);
	}

	#endregion
}
