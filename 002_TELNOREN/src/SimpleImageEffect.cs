/*
 * Applies pass 0 of an assigned shader to the camera image. When downSample is n > 0, the shader
 * writes into a texture shrunk by 2^n per side. That texture is then plainly copied to
 * destination, where it is scaled back up.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class SimpleImageEffect : BaseImageEffect
{
    public Shader shader;

    private Material _shaderMaterial;

    public int downSample = 0;

    protected override void OnStart()
    {
    }

    protected override void OnImageEffectDestroy()
    {
        DestroyObject(ref _shaderMaterial);
    }

    protected override bool CheckResources()
    {
        bool supported = true;
        supported = supported && CheckRenderTargetSupport();
        supported = supported && CheckMaterialAndShader(ref _shaderMaterial, shader);
        return supported;
    }

    public override void OnQualitySettingsChanged(QualitySettingsManager qualitySettings)
    {
    }

    protected override void RenderImageEffect(RenderTexture source, RenderTexture destination)
    {
        if (downSample > 0)
        {
            // Debug.Assert is stripped from non-development builds, so values above 8 are not
            // caught there.
            Debug.Assert(downSample <= 8);

            // Each shift halves a side, so downSample 2 turns 1920x1080 into 480x270. The
            // temporary keeps the source format and has no depth buffer.
            RenderTexture smaller = RenderTexture.GetTemporary(source.width >> downSample, source.height >> downSample, 0, source.format);

            Graphics.Blit(source, smaller, _shaderMaterial, 0);
            Graphics.Blit(smaller, destination);

            RenderTexture.ReleaseTemporary(smaller);
        }
        else
        {
            Graphics.Blit(source, destination, _shaderMaterial, 0);
        }
    }
}
