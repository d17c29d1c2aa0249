/*
 * Gives camera post-processing components a shared lifecycle. Awake runs the subclass's OnStart
 * and then its CheckResources, and keeps the result. OnRenderImage forwards to RenderImageEffect
 * only when that result was true. Subclasses supply setup, teardown, the reaction to quality
 * settings and the drawing itself. They use the helpers here to check shaders, create materials
 * and free Unity objects.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public abstract class BaseImageEffect : MonoBehaviour
{
    bool _isSupported;
    public bool IsSupported { get { return _isSupported; } }

    protected void Awake()
    {
        OnStart();
        // OnStart runs first so that subclasses can look up shaders and property IDs before
        // CheckResources validates them. The flag is assigned only here, so it reflects the state
        // at Awake.
        _isSupported = CheckResources();
        DebugUtils.Warn(_isSupported, "Failed to load resources of image effect ", GetType().Name);
    }

    public abstract void OnQualitySettingsChanged(QualitySettingsManager qualitySettings);
    protected abstract void OnStart();
    protected abstract void OnImageEffectDestroy();
    protected abstract bool CheckResources();

    protected abstract void RenderImageEffect(RenderTexture source, RenderTexture destination);

    protected void OnDestroy()
    {
        OnImageEffectDestroy();
    }

    protected void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // When resources failed, RenderImageEffect is skipped and this method writes nothing to
        // destination.
        if (_isSupported)
        {
            RenderImageEffect(source, destination);
        }
    }
    /// <summary>
    /// If the shader is null or unsupported, this returns false and leaves the material untouched.
    /// Otherwise it creates the material through the ref, hidden and not saved, or switches an
    /// existing one to this shader. Owners must free that material themselves, for example with
    /// DestroyObject.
    /// </summary>
    public static bool CheckMaterialAndShader(ref Material material, Shader shader)
    {
        if (shader == null)
        {
            DebugUtils.Warn(false, "No shader provided");
            return false;
        }

        if (!shader.isSupported)
        {
            DebugUtils.Warn(false, "Shader not supported: ", shader.name);
            return false;
        }

        if (material == null)
        {
            material = new Material(shader) { hideFlags = HideFlags.HideAndDontSave };
        }
        else if (material.shader != shader)
        {
            material.shader = shader;
        }
        return true;
    }

    public bool CheckRenderTargetSupport(bool requireDepth = false)
    {
        if (!SystemInfo.supportsRenderTextures || !SystemInfo.supportsImageEffects)
        {
            return false;
        }
        if (requireDepth && !SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.Depth))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Nulls the caller's field after destroying it, so a second call on the same field does
    /// nothing.
    /// </summary>
    protected void DestroyObject<T>(ref T mat) where T : UnityEngine.Object
    {
        if (mat != null)
        {
            Destroy(mat);
            mat = null;
        }
    }
}
