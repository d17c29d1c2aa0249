/*
 * Applies a tint, contrast, vignette and animated grain to a camera image by blitting it through a
 * material. OnStart finds the shader if none is assigned and caches the property IDs.
 * CheckResources needs those IDs, so it must run after OnStart; each time its checks pass, it
 * copies the public settings into the material. Update picks a fresh random noise offset every
 * frame, and RenderImageEffect applies that offset and blits source to destination.
 * OnImageEffectDestroy releases the material.
 */
using UnityEngine;

public class TintGrainImageEffect : BaseImageEffect
{
    public float timeScale = 100.0f;
    public float noiseTextureScale = 8.0f;
    public float intensityMultiplier = 3.0f;
    public float noiseStrength = 1.0f;
    public float vignetteRadius = 128.0f;
    public float vignetteStrength = 1.0f;
    public Color toneMappingColor = Color.white;
    public float contrast = 1.0f;
    public Texture noiseTexture;
    public Material tintGrainMaterial;
    public Shader tintGrainShader;

    /// <summary>
    /// Update writes this offset and RenderImageEffect reads it. Each frame replaces the value
    /// rather than adding to it.
    /// </summary>
    private Vector2 _grainNoiseUVOffset = Vector2.zero;

    /// <summary>
    /// Shader property IDs are filled in OnStart and stay zero until then.
    /// </summary>
    private int _ColorBuffer;
    private int _intensityMultiplier;
    private int _noiseStrength;
    private int _vignetteRadius;
    private int _vignetteStrength;
    private int _toneColor;
    private int _noiseTex;
    private int _contrast;

    protected override void OnStart()
    {
        if (tintGrainShader == null)
        {
            tintGrainShader = Shader.Find("TELNOREN/ImageEffects/TintGrain");
        }

        _ColorBuffer = Shader.PropertyToID("_ColorBuffer");
        _intensityMultiplier = Shader.PropertyToID("_intensityMultiplier");
        _noiseStrength = Shader.PropertyToID("_noiseStrength");
        _vignetteRadius = Shader.PropertyToID("_VignetteRadius");
        _vignetteStrength = Shader.PropertyToID("_VignetteStrength");
        _toneColor = Shader.PropertyToID("_ToneColor");
        _noiseTex = Shader.PropertyToID("_NoiseTex");
        _contrast = Shader.PropertyToID("_Contrast");
    }

    protected override void OnImageEffectDestroy()
    {
        DestroyObject(ref tintGrainMaterial);
    }

    protected override bool CheckResources()
    {
        var resources = true;
        resources = resources && CheckRenderTargetSupport(false);
        resources = resources && CheckMaterialAndShader(ref tintGrainMaterial, tintGrainShader);

        // This only warns, so the resource check still passes when the noise texture uses another
        // filter mode.
        if (noiseTexture != null && noiseTexture.filterMode != FilterMode.Point)
        {
            Debug.LogWarning("Noise Texture for TintGrain Image Effect does not use point filtering");
        }

        if (resources)
        {
            tintGrainMaterial.SetFloat(_intensityMultiplier, intensityMultiplier);
            tintGrainMaterial.SetFloat(_noiseStrength, noiseStrength);
            tintGrainMaterial.SetFloat(_vignetteRadius, vignetteRadius);
            tintGrainMaterial.SetFloat(_vignetteStrength, vignetteStrength);
            tintGrainMaterial.SetVector(_toneColor, toneMappingColor);
            tintGrainMaterial.SetFloat(_contrast, contrast);
            tintGrainMaterial.SetTexture(_noiseTex, noiseTexture);

            var noiseTextureScaleX = noiseTextureScale;
            // The Y scale follows the screen aspect so grain cells stay square. At 1920x1080 with
            // a scale of 8, X is 8 and Y is 4.5.
            var noiseTextureScaleY = ((float)Screen.height / (float)Screen.width) * noiseTextureScale;
            Vector2 noiseTextureScaleValues = new Vector2(noiseTextureScaleX, noiseTextureScaleY);

            // This uses the property name string, not the cached ID.
            tintGrainMaterial.SetTextureScale("_NoiseTex", noiseTextureScaleValues);
        }

        return resources;
    }

    protected void Update()
    {
        int noiseGrainNoiseUVRange = 100;
        // At 60 fps with timeScale 100, the factor is about 0.0167 * 10 * 100 ≈ 16.7.
        var timeScaleFactor = Time.deltaTime * 10 * timeScale;
        // Integer Random.Range excludes its maximum, so the ratio falls in [-1, 0.99] in steps of
        // 0.01 before it is scaled by the factor.
        _grainNoiseUVOffset.x = ((float)Random.Range(-noiseGrainNoiseUVRange, noiseGrainNoiseUVRange) / (float)noiseGrainNoiseUVRange) * timeScaleFactor;
        _grainNoiseUVOffset.y = ((float)Random.Range(-noiseGrainNoiseUVRange, noiseGrainNoiseUVRange) / (float)noiseGrainNoiseUVRange) * timeScaleFactor;
    }

    public override void OnQualitySettingsChanged(QualitySettingsManager qualitySettings)
    {
    }

    protected override void RenderImageEffect(RenderTexture source, RenderTexture destination)
    {
        // Without a material nothing is blitted, so destination is left unwritten.
        if (tintGrainMaterial != null)
        {
            tintGrainMaterial.SetTextureOffset("_NoiseTex", _grainNoiseUVOffset);
            // Source is bound as _ColorBuffer and also, through Blit, as the main texture.
            tintGrainMaterial.SetTexture(_ColorBuffer, source);
            Graphics.Blit(source, destination, tintGrainMaterial);
        }
    }
}
