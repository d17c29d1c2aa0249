/*
 * Pulses the alpha of the attached widget with a sine wave, forcing its colour to white, using the
 * global button glow settings.
 */
using UnityEngine;

public class PulsingGlowSprite : MonoBehaviour
{
    private float _pulseTime;

    private float _glowAdditiveComponent;
    private float _glowDivisorComponent = 1f;
    private float _glowPulseSpeed;

    private UIWidget _target;

    void Start()
    {
        GlobalConfigManager globalConfig = RalveRen.Instance.GetGlobalConfig();
        // Alpha swings between buttonGlowPulseMin and twice that value. With a min of 0.4 the
        // centre is 0.6 and the amplitude 0.2, so alpha runs from 0.4 to 0.8.
        _glowAdditiveComponent = globalConfig.buttonGlowPulseMin + (globalConfig.buttonGlowPulseMin/2);
        _glowDivisorComponent = globalConfig.buttonGlowPulseMin / 2;
        _glowPulseSpeed = globalConfig.buttonGlowPulseSpeed;
        
        _target = GetComponent<UIWidget>();
    }
    public void Update()
    {
        if (_target != null)
        {
            _pulseTime += Time.deltaTime;
            float alpha = _glowAdditiveComponent + Mathf.Sin(_pulseTime * _glowPulseSpeed) * _glowDivisorComponent;
            Color color = Color.white;
            color.a = alpha;
            _target.color = color;
        }
    }
}
