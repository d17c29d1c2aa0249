/*
 * Renders a light-space depth map every other frame from a private orthographic camera that looks
 * along lightDirection. The camera is fitted to the combined bounds of the registered ShadowCaster
 * objects. Registration and removal refit the camera, and removing the last caster clears the map
 * to infinite depth. Each rendered frame flips a double-buffered texture and renders into its
 * front buffer. A first pass covers all layers with a colour shader, and a second pass writes the
 * casters' depth without clearing. The result is then blurred through a half-size temporary
 * texture. Receivers read the back buffer together with the light matrices exposed as properties.
 */
using System.Collections.Generic;
using UnityEngine;

//! Renders a depth pass from the main light source's perspective for shadow 
//! receivers to use in a later stage.
//! @ingroup Rendering
public class ShadowMapper : MonoBehaviour 
{
    public LayerMask shadowCasterLayer;

    public int	shadowMapResolution = 512;
    public Vector3   lightDirection = new Vector3(-1.0f, -1.0f, -1.0f);
    /// <summary>
    /// Added to the fitted orthographic size to leave a small margin around the casters.
    /// </summary>
    public float orthoCamAdjustment = 0.01f;
    /// <summary>
    /// Distance multiplier along lightDirection used to back the camera away when it sits within
    /// the bounds' diagonal of their centre.
    /// </summary>
    public float shadowCameraBackUpFactor = 2.0f;
    
    /// <summary>
    /// White stands for infinite depth. It is used to clear the buffers and as the camera
    /// background.
    /// </summary>
    private static readonly Color kInfiniteDepthColor = Color.white;
    
    private Camera	 _mainCamera;
    private Camera	 _shadowCamera;
    private Shader	 _depthShader;
    private Material _blurMaterial;

    private DoubleBufferedRenderTexture _rt; 
    private Shader _casterOccluderShader;
    private List<ShadowCaster> _shadowCasters = new List<ShadowCaster>();
    /// <summary>
    /// Toggled before every check in LateUpdate. It starts true, so the first call renders and then
    /// every second call does.
    /// </summary>
    private bool _skipFrame = true;
    
    private void Initialize()
    {
        _mainCamera = GetComponent<Camera>();
        // The map is square at shadowMapResolution, with a 24-bit depth buffer.
        _rt = new DoubleBufferedRenderTexture(shadowMapResolution, shadowMapResolution, 24, RenderTextureFormat.ARGB32, "ShadowMappingLightTex");
        _rt.FilterMode = FilterMode.Bilinear;
        _rt.ClearBuffers(kInfiniteDepthColor);
        
        GameObject shadowCameraGO = new GameObject("ShadowMapping Camera");
        _shadowCamera = shadowCameraGO.AddComponent<Camera>();
        _shadowCamera.enabled = false;
        _shadowCamera.targetTexture = _rt.FrontBuffer;
        _shadowCamera.cullingMask = shadowCasterLayer.value;
        _shadowCamera.orthographic = true;
        _shadowCamera.orthographicSize = 2.0f;
        _shadowCamera.nearClipPlane = 0.3f;
        _shadowCamera.farClipPlane = 100.0f;
        _shadowCamera.backgroundColor = kInfiniteDepthColor;
        // A default placement is used until casters exist. With the default direction the camera
        // sits at (100, 101.5, 100) looking along (-1, -1, -1).
        _shadowCamera.transform.position = new Vector3(0.0f, 1.5f, 0.0f) - (lightDirection * 100);
        _shadowCamera.transform.LookAt(_shadowCamera.transform.position + lightDirection);

        if (_shadowCasters.Count > 0)
        {
            RepositionShadowCameraForCasters();
        }
        
        _depthShader = Shader.Find("TELNOREN/Rendering/Write Depth");

        Shader blurShader = Shader.Find("TELNOREN/Rendering/Gaussian Blur Horizontal Vertical");
        BaseImageEffect.CheckMaterialAndShader(ref _blurMaterial, blurShader);

        _casterOccluderShader = Shader.Find("TELNOREN/Rendering/Write Color");
    }

    private void ReleaseResources()
    {
        // Clearing _mainCamera makes LateUpdate call Initialize again on its next rendering frame.
        _mainCamera = null;

        if(_rt != null)
        {
            _rt.Release();
            _rt = null;
        }

        if(_shadowCamera)
        {
            DestroyObject(_shadowCamera.gameObject);
            _shadowCamera = null;
        }

        _depthShader = null;

        DestroyObject(_blurMaterial);
        _blurMaterial = null;
    }
    
    public void OnDestroy()
    {
        ReleaseResources();
    }
    
    public void OnQualitySettingsChanged(QualitySettingsManager qualitySettings)
    {
        int desiredLevel;
        // The component disables itself only when the "Shadows" extra is present and equals 0. Any
        // other value leaves it running.
        if (qualitySettings.GetExtra("Shadows", out desiredLevel) && desiredLevel==0)
        {
            enabled = false;
            ReleaseResources();
        }
    }

    public void RepositionShadowCameraForCasters()
    {
        // Min and max start at opposite extremes, so the first caster's bounds replace them.
        // Within this class it is only called when at least one caster is registered.
        Vector3 boundsMax = -Vector3.one * float.MaxValue;
        Vector3 boundsMin = Vector3.one * float.MaxValue;
        for(int i = 0; i < _shadowCasters.Count; ++i)
        {
            Bounds casterBounds = _shadowCasters[i].WorldSpaceBounds;
            boundsMax = Vector3.Max(boundsMax, casterBounds.max);
            boundsMin = Vector3.Min(boundsMin, casterBounds.min);
        }

        RepositionShadowCameraForBounds(boundsMin, boundsMax);
    }

    public void RepositionShadowCameraForBounds(Vector3 min, Vector3 max)
    {
        // Worked example: min (0,0,0) and max (2,2,1) give a diagonal of 3 and a centre of
        // (1,1,0.5). The orthographic size becomes 1.5 + orthoCamAdjustment, which is 1.51 by
        // default.
        float dist = Vector3.Magnitude(max - min);
        
        Vector3 halfVec = (max + min) * 0.5f;
        float offset = dist * 0.5f / Mathf.Tan(45);

        _shadowCamera.transform.position = halfVec - (lightDirection * offset);
        _shadowCamera.transform.LookAt(halfVec);

        _shadowCamera.orthographicSize = (dist / 2.0f) + orthoCamAdjustment;

        // Test for camera inside / too-close to bounds and adjust appropriately
        float camDist = (_shadowCamera.transform.position - halfVec).magnitude;
        // The camera is compared against the full diagonal. If it is that close or closer, it is
        // moved further back against lightDirection.
        if (camDist <= dist)
        {
            _shadowCamera.transform.position -= (lightDirection * shadowCameraBackUpFactor);
        }
    }

    public void LateUpdate()
    {
        _skipFrame = !_skipFrame;

        if(_skipFrame)
            return;

        if (!isActiveAndEnabled)
            return;
        
        if(_shadowCasters.Count == 0)
            return;
            
        // Initialize also runs here after ReleaseResources, for example after OnDisable or a
        // quality change, once the component is active again.
        if(_mainCamera == null)
        {
            Initialize();
        }

        // Flipping before rendering means the front buffer is written this frame while
        // LightDepthTexture returns the back buffer.
        _rt.Flip();
        _shadowCamera.targetTexture = _rt.FrontBuffer;

        // All layers are drawn with the colour shader and _RenderColor set to white, so non-caster
        // geometry reads as infinite depth.
        _shadowCamera.clearFlags = CameraClearFlags.Skybox;
        Shader.SetGlobalColor("_RenderColor", kInfiniteDepthColor);
        // Render objects which are keeping the front camera from the shadows.
        _shadowCamera.cullingMask = -1; // all layers
        _shadowCamera.RenderWithShader(_casterOccluderShader, string.Empty);

        // Render depth of wards
        _shadowCamera.clearFlags = CameraClearFlags.Nothing;
        // Depth is written only for the caster layer, without clearing, on top of the first pass.
        _shadowCamera.cullingMask = shadowCasterLayer.value;
        _shadowCamera.RenderWithShader(_depthShader, string.Empty);

        // Blur pass 0 downsamples into a half-size texture, for example 256×256 for a 512 map, and
        // pass 1 writes back into the front buffer.
        RenderTexture blurTexture = RenderTexture.GetTemporary(shadowMapResolution / 2, shadowMapResolution / 2, 0, RenderTextureFormat.ARGB32);
        Graphics.Blit(_rt.FrontBuffer, blurTexture, _blurMaterial, 0);
        Graphics.Blit(blurTexture, _rt.FrontBuffer, _blurMaterial, 1);

        RenderTexture.ReleaseTemporary(blurTexture);        
    }

    public void OnEnable()
    {
        Initialize();
    }

    public void OnDisable()
    {
        ReleaseResources();
    }

    
    public void RegisterShadowCaster(ShadowCaster shadowCaster)
    {
        // Duplicates are ignored. The camera is refit only if it already exists, and Initialize
        // fits it later otherwise.
        if(!_shadowCasters.Contains(shadowCaster))
        {
            _shadowCasters.Add(shadowCaster);

            if(_shadowCamera != null)
            {
                RepositionShadowCameraForCasters();
            }
        }
    }

    public void RemoveShadowCaster(ShadowCaster shadowCaster)
    {
        if(_shadowCasters.Contains(shadowCaster))
        {
            _shadowCasters.Remove(shadowCaster);

            // With no casters left, both buffers are reset to infinite depth and no refit happens.
            if(_shadowCasters.Count == 0)
            {
                if(_rt != null)
                {
                    _rt.ClearBuffers(kInfiniteDepthColor);
                }
            }
            else if(_shadowCamera != null)
            {
                RepositionShadowCameraForCasters();
            }
        }
    }

    /// Returns the model-view-projection matrix used to generate the depth map.
    public Matrix4x4 LightMVP
    {
        get	{
            // Projection times view, so it transforms world space to the light's clip space.
            return _shadowCamera.projectionMatrix * _shadowCamera.worldToCameraMatrix;
        }
    }

    /// Returns the model-view matrix used to generate the depth map.
    public Matrix4x4 LightMV
    {
        get	{
            return _shadowCamera.worldToCameraMatrix;
        }
    }

    /// Returns the depth map in VRAM
    public RenderTexture LightDepthTexture
    {
        // This is the buffer not being rendered into during the current frame.
        get { return _rt.BackBuffer; }
    }
    
    /// Returns the inverse of the shadow camera's far plane
    public float LightInverseFarPlane
    {
        // Receivers can multiply by this value to normalise light-space depth.
        get { return 1f / _shadowCamera.farClipPlane; }
    }
}
