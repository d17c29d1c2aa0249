using UnityEngine;

public class CameraShakeEvent
{
    public static readonly float CameraShakeDefaultSpeedMultiplier = 1f;
    public static readonly float CameraShakeDefaultStrengthMultiplier = 1f;
    private float _timeElapsed = 0f;
    private float _totalTime;
    private float _dampen;
    public Axis[] _axes;

    public float PercentComplete
    {
        get
        {
            // A zero total time (zero frames) gives NaN or infinity before the clamp.
            return Mathf.Clamp01(_timeElapsed / _totalTime);
        }
    }

    public CameraShakeEvent(ChoreographyNodeCameraShake.ShakeData data) : this(data, data.frames) { }
    public CameraShakeEvent(ChoreographyNodeCameraShake.ShakeData data, int frames)
    {
        _timeElapsed = 0f;
        _dampen = data.dampen;
        // Duration in seconds is frames divided by the animation framerate.
        _totalTime = frames / (float)CharacterAnimationController.AnimationFramerate;
        // complexity 0 gives one axis; each added level adds a harmonic.
        int axisCount = data.complexity + 1;
        _axes = new Axis[axisCount];
        bool isPreset = false; // we currently only support creating instances for custom event and not a preset event type.
        for (int i = 0; i < axisCount; i++)
        {
            // Spreads axes over [0,1], e.g. 3 axes give 0, 0.5, 1.
            float normalizedComplexity = axisCount == 1 ? 0.0f : (float)i / (float)(axisCount - 1);
            float rotationZ;
            float rotationX;
            float instability;
            if (isPreset)
            {
                rotationZ = UnityEngine.Random.Range(0, Mathf.PI * 2f) * Mathf.Rad2Deg;
                rotationX = UnityEngine.Random.Range(0,data.instability) * Mathf.PI* 0.5f * Mathf.Rad2Deg;
                instability = UnityEngine.Random.Range(0,1 - data.smoothness);
            }
            // otherwise this is a custom event
            // for smoothness we need all of our values to sway closely together.
            else
            {
                rotationZ = (float) 0f * Mathf.Rad2Deg;
                rotationX = 0f * Mathf.Rad2Deg;
                // Each axis's phase grows with its index, so the harmonics do not start in step.
                instability = data.instability * (Mathf.PI * (i + 1));
            }
            Quaternion vibrationalQuaternion = Quaternion.LookRotation(data.vibrationalDirection);
            Quaternion rotatingAroundLocalZAxis = Quaternion.Euler(0, 0, rotationZ);
            Quaternion rotatingAroundLocalXAxis = Quaternion.Euler(rotationX, 0, 0);
            Quaternion finalRotation = vibrationalQuaternion * rotatingAroundLocalZAxis * rotatingAroundLocalXAxis;
            Vector3 normalDirection = (finalRotation * Vector3.forward).normalized;

            // Two elements influence the speed of the vibrations
            // a. a customized vibration speed influences the duration of a single shake
            // b. a speed default speed constant influenced by the complexity to ensure not all vibrations are perfectly aligned.
            // Note complexity starts at 0
            float speed = (i + 1) * data.speed * CameraShakeDefaultSpeedMultiplier;

            // an third element helps with minimizing the strength of each axis by the complexity of the event
            // The added algorithm normalizes the dampening effect on each input.
            float strength = data.strength / axisCount * Mathf.Lerp(1f, 1f - normalizedComplexity, data.smoothness) * CameraShakeDefaultStrengthMultiplier;
            // Strength is split evenly over the axes and, with more smoothness, reduced for higher
            // axes; e.g. smoothness 1 and 3 axes weights 1, 0.5, 0.
            float instabilityPhaseShift = instability;

            _axes[i] = new Axis(normalDirection, strength, speed, instabilityPhaseShift);
        }
    } // end of CameraShakeEvent constructor detailed

    // resets the camera shake usually for replay purposes.
    public void Reset()
    {
        _timeElapsed = 0;
    }

    public bool Update(float dt, ref Vector3 target)
    {
        // Offsets use the time from before this step, so the first update samples t = 0.
        float totalDt = _timeElapsed;
        _timeElapsed += dt;

        // 0 means we use the base case otherwise we factor in the dampening effect
        float normalizedX = Mathf.Clamp01(totalDt / _totalTime);
        float bonus = 1;
        // with a dampening factor,
        // Phase one: dampening effect, we don't add any elements to our ending target.
        if (_dampen < 1f)
        {

            // Phase two: DEBT payment, we need to give a boost to the ending effect.
            // Normalized _dampen x in [0..1]
            // Aim to graph something like the the ReLU function
            // As we move from [0,x] for some arbitrary x the bonus grows, but starts decaying from 1-x for x >= 1-x.
            bonus = Mathf.Lerp(1f - (normalizedX - _dampen) / (1f - _dampen), 1f, normalizedX < _dampen ? 1f : 0f);
        }

        // We call if off the individual axis elements
        for (int i = 0, I = _axes.Length; i < I; i++)
        {
            // target is used to converge to the desired position.
            Vector3 axisDelta = _axes[i].Update(totalDt);
            target += axisDelta * bonus;
        };
        // Done only once the start-of-step time passes the total, so one sample past the end is
        // still added.
        return totalDt > _totalTime;
    } // end of Update method


    public class Axis
    {
        private Vector3 _axis;
        private float _strength;
        private float _speed;
        private float _instability;

        public Axis(Vector3 axis, float strength, float speed, float instability)
        {
            _axis = axis;
            _strength = strength;
            _speed = speed;
            _instability = instability;
        }
        public Vector3 Update(float time)
        {
            // Each axis gives a sine offset along its direction, between -strength and +strength.
            float t = Mathf.Sin(_speed * time + _instability) * _strength;
            Vector3 target = _axis * t;
            return target;
        } // end of update
    } // end of axis
}
