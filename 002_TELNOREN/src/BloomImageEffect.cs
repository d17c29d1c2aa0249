/*
 * Adds bloom to the camera image. A bright pass copies the image into a buffer a quarter of the
 * source size per side. Alternating horizontal and vertical blur passes then soften that buffer. A
 * final add or screen pass combines it with the original, which is bound as _ColorBuffer.
 * Threshold, intensity and blur size reach the material only in CheckResources, so edits made
 * after Awake do not reach the shader. The quality extra "CameraBloom" turns the component on and
 * off.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class BloomImageEffect : BaseImageEffect
{
    /// <summary>
    /// The values are the material pass indices used by the final blit: 0 adds and 1 screens.
    /// </summary>
    public enum BlurBlendMode
    {
        Add = 0,
        Screen = 1,
    }

    public Shader bloomShader;

    private Material _bloomMaterial;

    public float bloomThreashold = 0.5f;
    public Color bloomThreasholdColor = Color.white;
    public float bloomIntensity = 1f;
    public Color bloomIntensityColor = Color.white;
    public int bloomBlurIterations = 1;
    public BlurBrightPass brightPass = BlurBrightPass.Normal;
    public BlurBlendMode blendMode;
    public float blurSize = 1f;

    int _ColorBuffer;
    int _Threashold, _Intensity, _BlurSize;

    /// <summary>
    /// The values are the shader pass indices (2 to 4) used for the bright-pass extraction.
    /// </summary>
    public enum BlurBrightPass
    {
        Normal = 2,
        Luminance = 3,
        Dot = 4,
    }

    /// <summary>
    /// The values are the pass indices for the two halves of each blur iteration.
    /// </summary>
    public enum BlurDirection
    {
        Horizontal = 5,
        Vertical = 6,
    }

    protected override void OnStart()
    {
        // A disabled component skips the property ID and shader lookups. OnQualitySettingsChanged
        // calls OnStart again when it re-enables the component.
        if (!enabled)
        {
            return;
        }
        _ColorBuffer = Shader.PropertyToID("_ColorBuffer");
        _Threashold = Shader.PropertyToID("_Threashold");
        _Intensity = Shader.PropertyToID("_Intensity");
        _BlurSize = Shader.PropertyToID("_BlurSize");
        if (bloomShader == null)
        {
            bloomShader = Shader.Find("TELNOREN/Image Effects/Bloom");
        }
    }

    protected override void OnImageEffectDestroy()
    {
        DestroyObject(ref _bloomMaterial);
    }

    protected override bool CheckResources()
    {
        bool supported = true;
        supported = supported && CheckRenderTargetSupport();
        supported = supported && CheckMaterialAndShader(ref _bloomMaterial, bloomShader);
        if (supported)
        {
            // Color times float scales all four channels, so a threshold of 0.5 with white becomes
            // (0.5, 0.5, 0.5, 0.5).
            _bloomMaterial.SetColor(_Threashold, bloomThreashold * bloomThreasholdColor);
            _bloomMaterial.SetColor(_Intensity, bloomIntensity * bloomIntensityColor);
            _bloomMaterial.SetFloat(_BlurSize, blurSize);
            // Keeps the blur loop between 1 and 10 iterations: 0 becomes 1 and 25 becomes 10.
            bloomBlurIterations = Mathf.Clamp(bloomBlurIterations, 1, 10);
        }
        return supported;
    }

    public override void OnQualitySettingsChanged(QualitySettingsManager qualitySettings)
    {
        int bloomEnabled;
        // An extra value of 1 enables bloom and any other value disables it. If the key is absent,
        // nothing changes.
        if (qualitySettings.GetExtra("CameraBloom", out bloomEnabled))
        {
            var wasEnabled = enabled;
            enabled = bloomEnabled == 1;
            // Setup or teardown runs only when the enabled state actually flips, so applying the
            // same setting twice does nothing.
            if (wasEnabled != enabled)
            {
                if (enabled)
                {
                    OnStart();
                }
                else
                {
                    OnImageEffectDestroy();
                }
            }
        }
    }

    protected override void RenderImageEffect(RenderTexture source, RenderTexture destination)
    {
        // Returns before drawing when the material is missing or has too few passes, leaving
        // destination untouched.
        if (_bloomMaterial == null || _bloomMaterial.passCount < 6)
        {
            return;
        }

        // Two right shifts make the working size a quarter per side, for example 1920x1080 to
        // 960x540 to 480x270.
        int rtW = source.width >> 1, rtH = source.height >> 1;
        int rtW2 = rtW >> 1, rtH2 = rtH >> 1;
        const RenderTextureFormat format = RenderTextureFormat.Default;
        var buffer = RenderTexture.GetTemporary(rtW2, rtH2, 0, format);
        Graphics.Blit(source, buffer, _bloomMaterial, (int)brightPass);
        for (int i = 0; i < bloomBlurIterations; i++)
        {
            var temp = RenderTexture.GetTemporary(rtW2, rtH2, 0, format);
            Graphics.Blit(buffer, temp, _bloomMaterial, (int)BlurDirection.Horizontal);
            // Each half-step renders into a fresh temporary and releases the previous one. Only
            // one buffer is held between steps, and buffer always names the latest result.
            RenderTexture.ReleaseTemporary(buffer);
            buffer = temp;
            temp = RenderTexture.GetTemporary(rtW2, rtH2, 0, format);
            Graphics.Blit(buffer, temp, _bloomMaterial, (int)BlurDirection.Vertical);
            RenderTexture.ReleaseTemporary(buffer);
            buffer = temp;
        }
        // The unblurred source is bound as _ColorBuffer so that the blend pass can combine it with
        // the blurred buffer.
        _bloomMaterial.SetTexture(_ColorBuffer, source);
        Graphics.Blit(buffer, destination, _bloomMaterial, (int)blendMode);
        RenderTexture.ReleaseTemporary(buffer);

    }
}
