/*
 * Blurs the camera image with pass 0 and then pass 1 of blurShader, going through one intermediate
 * texture. No shader lookup happens here, so blurShader must be assigned or CheckResources fails.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class BlurImageEffect : BaseImageEffect
{
    public Shader blurShader;
    private Material _blurMaterial;

    protected override void OnStart()
    {
    }

    protected override void OnImageEffectDestroy()
    {
        DestroyObject(ref _blurMaterial);
    }

    protected override bool CheckResources()
    {
        bool supported = true;
        supported = supported && CheckRenderTargetSupport();
        supported = supported && CheckMaterialAndShader(ref _blurMaterial, blurShader);
        return supported;
    }

    public override void OnQualitySettingsChanged(QualitySettingsManager qualitySettings)
    {
    }

    protected override void RenderImageEffect(RenderTexture source, RenderTexture destination)
    {
        // The intermediate has the source's full size and format with no depth buffer, and it is
        // released after the second pass.
        RenderTexture half = RenderTexture.GetTemporary(source.width, source.height, 0, source.format);

        Graphics.Blit(source, half, _blurMaterial, 0);
        Graphics.Blit(half, destination, _blurMaterial, 1);
        RenderTexture.ReleaseTemporary(half);
    }
}
