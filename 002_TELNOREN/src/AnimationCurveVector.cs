/*
 * Reads three curves as the x, y and z of a Vector3 at one normalized time. Resolved evaluates
 * lazily and caches the vector. ChangeTime, SwapOutCurves and Modify clear the cache, so one
 * instance can be reused across many times, as the camera gizmo drawing does. Modify writes the
 * components back to the keys at the current time.
 */
using UnityEngine;

public class AnimationCurveVector : AnimationCurveMulticomponent
{
    public AnimationCurveVector(
        AnimationCurve x, 
        AnimationCurve y, 
        AnimationCurve z, 
        float timePercent) : base(timePercent)
    {
        AssignCurves(new[] { x, y, z }, Components);
    }

    static readonly private int Components = 3;
    private bool _isResolved = false;
    private Vector3 _resolved = Vector3.zero;

    /// <summary>
    /// Unlike the quaternion wrapper, the curve values are used as they are, with no normalization.
    /// </summary>
    public Vector3 Resolved
    {
        get { 
            if (!_isResolved)
            {
                _isResolved = true;
                float c0 = _curves[0].Evaluate(_timePercent);
                float c1 = _curves[1].Evaluate(_timePercent);
                float c2 = _curves[2].Evaluate(_timePercent);
                _resolved.Set(c0, c1, c2);
            }
            return _resolved;
        }
    }
    
    public void ChangeTime(float timePercent)
    {
        _timePercent = timePercent;
        _isResolved = false;
    }
    
    public void SwapOutCurves(AnimationCurve x, AnimationCurve y, AnimationCurve z)
    {
        AssignCurves(new[] { x, y, z }, Components);
        _isResolved = false;
    }
    
    public void Modify(Vector3 newVector)
    {
        _isResolved = false;
        ModifyComponent(0, newVector.x);
        ModifyComponent(1, newVector.y);
        ModifyComponent(2, newVector.z);
    }
}
