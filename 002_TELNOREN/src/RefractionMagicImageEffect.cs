/*
 * Composites stencil-based effects over the camera image. First a pass-through copy goes into a
 * temporary texture. Then come optional fog, an outline overlay from an OutlineSlotManager on the
 * same object, and refraction distortion from a RefractiveMeshRenderer. The result is copied to
 * destination. Each step draws into the same temporary with the source bound as _ColorBuffer and
 * the source's depth buffer attached, so later steps draw over earlier ones. Missing materials are
 * created from shaders found by name and are then owned and destroyed here. Assigned materials are
 * kept but switched to the expected shader if they use another.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class RefractionMagicImageEffect : BaseImageEffect
{
    public bool enableFogOfWar = false;
    public Material refractionMagicMaterial;
    public Material fumosFogMaterial;
    public Material outlineMaterial;
    private Material blurMaterial;

    private Material _passThroughBlitMaterial;

    /// <summary>
    /// The ownership flags record which materials were created here. Only those are destroyed, so
    /// materials assigned from outside are left alone.
    /// </summary>
    private bool _ownRefractionMagicMat = false;
    private bool _ownFumosFogMat = false;
    private bool _ownOutlineMat = false;
    private int _distortionBufferLoc;
    private int _colorBufferLoc;
    private int _outlineBufferLoc;

    protected override void OnStart()
    {
    }

    protected override void OnImageEffectDestroy()
    {
        DestroyObject(ref _passThroughBlitMaterial);
        if (_ownRefractionMagicMat)
        {
            DestroyObject(ref refractionMagicMaterial);
            refractionMagicMaterial = null;
        }

        if (_ownFumosFogMat)
        {
            DestroyObject(ref fumosFogMaterial);
            fumosFogMaterial = null;
        }

        if (_ownOutlineMat) {
            DestroyObject(ref outlineMaterial);
            outlineMaterial = null;
        }
    }

    protected override bool CheckResources()
    {
        bool supported = true;
        supported = supported && CheckRenderTargetSupport();

        Shader shader = Shader.Find("TELNOREN/ImageEffects/RefractionPostProc");
        // This must be read before CheckMaterialAndShader fills a null field. Because of the &&
        // chain, once a check fails the later materials are not created, though their ownership
        // flags are still set.
        _ownRefractionMagicMat = refractionMagicMaterial == null;
        supported = supported && CheckMaterialAndShader(ref refractionMagicMaterial, shader);

        Shader passThroughShader = Shader.Find("TELNOREN/ImageEffects/PassThroughStencil");
        supported = supported && CheckMaterialAndShader(ref _passThroughBlitMaterial, passThroughShader);

        Shader fumosFogShader = Shader.Find("TELNOREN/ImageEffects/FumosStencil");
        _ownFumosFogMat = fumosFogMaterial == null;
        supported = supported && CheckMaterialAndShader(ref fumosFogMaterial, fumosFogShader);

        Shader outlineShader = Shader.Find("TELNOREN/ImageEffects/PassThroughStencilOutline");
        _ownOutlineMat = outlineMaterial == null;
        supported = supported && CheckMaterialAndShader(ref outlineMaterial, outlineShader);

        Shader blurMaterialShader = Shader.Find("TELNOREN/Rendering/Gaussian Blur Horizontal Vertical");
        supported = supported && CheckMaterialAndShader(ref blurMaterial, blurMaterialShader);

        if (supported)
        {
            // The IDs are fetched only when every check passed, which is also the only case in
            // which RenderImageEffect runs.
            _distortionBufferLoc = Shader.PropertyToID("_DistortionBuffer");
            _colorBufferLoc = Shader.PropertyToID("_ColorBuffer");
            _outlineBufferLoc = Shader.PropertyToID("_OutlineTexture");
        }
        return supported;
    }

    public override void OnQualitySettingsChanged(QualitySettingsManager qualitySettings)
    {
    }

    protected override void RenderImageEffect(RenderTexture source, RenderTexture destination)
    {
        // A 32-bit ARGB temporary at source size collects every pass before the final copy.
        RenderTexture flipped = RenderTexture.GetTemporary(source.width, source.height, 32, RenderTextureFormat.ARGB32);

        Blit(source, flipped, _passThroughBlitMaterial);
        if (enableFogOfWar)
        {
            Blit(source, flipped, fumosFogMaterial);
        }
        var outlineManager = GetComponent<OutlineSlotManager>();
        // The outline overlay runs only when the manager is present, active and has slots, and it
        // reads the manager's back buffer.
        if (IsNonNullActive(outlineManager) && outlineManager.HasOutlineObjects())
        {
            outlineMaterial.SetTexture(_outlineBufferLoc, outlineManager.RenderTexture);
            Blit(source, flipped, outlineMaterial);
        }
        var refraction = GetComponent<RefractiveMeshRenderer>();
        if (IsNonNullActive(refraction))
        {
            refractionMagicMaterial.SetTexture(_distortionBufferLoc, refraction.RenderTexture);
            Blit(source, flipped, refractionMagicMaterial);
        }
        // Copies the composited result out, after which the temporary is released.
        Graphics.Blit(flipped, destination);
        RenderTexture.ReleaseTemporary(flipped);
    }

    private void Blit(RenderTexture src, RenderTexture dest, Material mat)
    {
        // The source's depth buffer is bound alongside dest's colour so the stencil shaders can
        // test against the scene's depth and stencil.
        Graphics.SetRenderTarget(dest.colorBuffer, src.depthBuffer);
        mat.SetPass(0);
        mat.SetTexture(_colorBufferLoc, src);
        Graphics.Blit(src, mat);
    }

    private bool IsNonNullActive(MonoBehaviour b)
    {
        // The Unity null comparison also treats destroyed components as null.
        return b != null && b.isActiveAndEnabled;
    }
}
