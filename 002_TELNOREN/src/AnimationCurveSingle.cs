/*
 * Wraps a single curve read at one normalized time and caches the evaluated value until Modify
 * invalidates it. Its time is set only by the constructor.
 */
using UnityEngine;

public class AnimationCurveSingle : AnimationCurveMulticomponent
{
    private float _resolved;
    private bool _isResolved;

    public AnimationCurveSingle(AnimationCurve c, float timePercent) : base(timePercent)
    {
        AssignCurves(new[] { c }, Components);
    }

    
    static readonly private int Components = 1;
    
    public float Resolved
    {
        get { 
            if (!_isResolved)
            {
                _isResolved = true;
                float c = _curves[0].Evaluate(_timePercent);

                _resolved = c;
            }
            return _resolved;
        }
    }
    
    public void Modify(float val)
    {
        _isResolved = false;
        ModifyComponent(0, val);
    }
}
