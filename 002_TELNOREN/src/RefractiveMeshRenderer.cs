/*
 * Renders the objects on one chosen layer into an offscreen texture once per frame, using a
 * replacement shader and a hidden second camera. That camera copies the main camera's settings
 * right before each render. Start creates the camera disabled and allocates a screen-sized pair of
 * textures. OnPreRender flips the pair and renders into the front buffer, while the RenderTexture
 * property exposes the back buffer. DoubleBufferedRenderTexture owns the two textures and the flag
 * that chooses which one is the front.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class RefractiveMeshRenderer : MonoBehaviour
{
    public LayerMask refractiveLayer;

    private Camera _cameraComponent;
    private Camera _refractiveCameraComponent;
    private GameObject _refractiveCam;
    private Color _clearColor = new Color(0.5f, 0.5f, 1.0f);
    
    private Shader _writeDistortionShader;
    private DoubleBufferedRenderTexture _renderTexture;

    /// <summary>
    /// After OnPreRender runs for frame N, this is the texture rendered on frame N-1, because Flip
    /// has already swapped the roles.
    /// </summary>
    public RenderTexture RenderTexture {
        get { return _renderTexture.BackBuffer; }
    }
    
    public void Start()
    {
        _cameraComponent = GetComponent<Camera>();

        _refractiveCam = new GameObject("RefractiveCamera");
        _refractiveCameraComponent = _refractiveCam.AddComponent<Camera>();
        _refractiveCameraComponent.cullingMask = refractiveLayer.value;
        // The textures are sized to the screen as it is when Start runs, with a 24-bit depth
        // buffer.
        _renderTexture = new DoubleBufferedRenderTexture(Screen.width, Screen.height, 24, RenderTextureFormat.ARGB32);

        // Disabled so the camera renders only when OnPreRender calls RenderWithShader explicitly.
        _refractiveCameraComponent.enabled = false;
        _writeDistortionShader = Shader.Find("TELNOREN/Rendering/Refraction Write Normal");
    }

    public void OnDestroy() {
        if (_renderTexture != null) {
            _renderTexture.Release();
            _renderTexture = null;
        }

        if (_refractiveCam != null) {
            DestroyObject(_refractiveCam);
            _refractiveCam = null;
        }
        _refractiveCameraComponent = null;
    }

    public void OnPreRender() {

        _refractiveCameraComponent.CopyFrom(_cameraComponent);
        // CopyFrom overwrites every camera setting, including the culling mask, so the layer
        // filter must be applied again afterwards.
        _refractiveCameraComponent.cullingMask = refractiveLayer.value;

        _renderTexture.Flip();
        _refractiveCameraComponent.targetTexture = _renderTexture.FrontBuffer;
        // Background colour and clear flags are also set after CopyFrom, so the texture is cleared
        // to _clearColor instead of the main camera's background.
        _refractiveCameraComponent.backgroundColor = _clearColor;
        _refractiveCameraComponent.clearFlags = CameraClearFlags.SolidColor;
        
        // Objects are drawn with the found shader, matched by their "RenderType" tag. Because Flip
        // ran first, this overwrites the texture that was the back buffer on the previous frame.
        _refractiveCameraComponent.RenderWithShader(_writeDistortionShader, "RenderType");
    }
}

public class DoubleBufferedRenderTexture
{
    /// <summary>
    /// Creates two textures with identical size and format. A non-empty name labels them, for
    /// example "Water" gives "Water[0]" and "Water[1]". _useFirst starts true, so index 0 is the
    /// first front buffer.
    /// </summary>
    public DoubleBufferedRenderTexture(int width, int height, int depthStencil, RenderTextureFormat format, string name = "")
    {
        _buffers = new RenderTexture[2];
        for (var ii = 0; ii < _buffers.Length; ++ii)
        {
            _buffers[ii] = new RenderTexture(width, height, depthStencil, format);
            if (name != string.Empty)
            {
                _buffers[ii].name = name + "[" + ii + "]";
            }
        }
        _useFirst = true;
    }

    /// <summary>
    /// After this call the instance must not be used again, because every other member reads
    /// _buffers.
    /// </summary>
    public void Release()
    {
        for (var ii = 0; ii < _buffers.Length; ++ii)
        {
            _buffers[ii].DiscardContents();
            Object.DestroyObject(_buffers[ii]);
        }

        _buffers = null;
    }

    public void Flip() { _useFirst = !_useFirst; }

    /// <summary>
    /// Binds each texture in turn as the render target and clears both depth and colour, so the
    /// last buffer stays bound afterwards.
    /// </summary>
    public void ClearBuffers(Color clearColor)
    {
        for (var ii = 0; ii < _buffers.Length; ii++)
        {
            Graphics.SetRenderTarget(_buffers[ii]);
            GL.Clear(true, true, clearColor);
        } 
    }

    public FilterMode FilterMode
    {
        set
        {
            for (var ii = 0; ii < _buffers.Length; ii++)
            {
                _buffers[ii].filterMode = value;
            }
        }
        // Reads only the first buffer, since the setter keeps both buffers equal.
        get { return _buffers[0].filterMode; }
    }

    public RenderTexture FrontBuffer
    {
        get { return _buffers[_useFirst ? 0 : 1]; }
    }

    public RenderTexture BackBuffer
    {
        get { return _buffers[_useFirst ? 1 : 0]; }
    }

    private RenderTexture[] _buffers;
    private bool _useFirst;
}
