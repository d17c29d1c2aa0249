/*
 * Reads four curves as the x, y, z and w of a rotation at one normalized time and scales the
 * result to unit length. The value is computed lazily and cached. ChangeTime, SwapOutCurves and
 * Modify each clear the cache, so the next read of Resolved evaluates the curves again. Modify
 * writes a quaternion's components back onto the keys that lie at the current time.
 */
using UnityEngine;

public class AnimationCurveQuaternion : AnimationCurveMulticomponent
{
    public AnimationCurveQuaternion(
        AnimationCurve x, 
        AnimationCurve y, 
        AnimationCurve z, 
        AnimationCurve w, 
        float timePercent) : base(timePercent)
    {
        AssignCurves(new[] { x, y, z, w }, Components);
    }

    static readonly private int Components = 4;
    private bool _isResolved = false;
    private Quaternion _resolved = Quaternion.identity;

    /// <summary>
    /// Evaluates each curve once per cache fill and divides by the vector length, so curve values
    /// that drift off unit length still yield a unit quaternion; e.g. values (0, 0, 0, 2) give
    /// scale 0.5 and the rotation (0, 0, 0, 1).
    /// </summary>
    public Quaternion Resolved
    {
        get { 
            if (!_isResolved)
            {
                _isResolved = true;
                float c0 = _curves[0].Evaluate(_timePercent);
                float c1 = _curves[1].Evaluate(_timePercent);
                float c2 = _curves[2].Evaluate(_timePercent);
                float c3 = _curves[3].Evaluate(_timePercent);

                // normalize
                var scl = 1.0f / Mathf.Sqrt(c0 * c0 + c1 * c1 + c2 * c2 + c3 * c3);

                _resolved.Set(c0 * scl, c1 * scl, c2 * scl, c3 * scl);
            }
            return _resolved;
        }
    }
    
    public void ChangeTime(float timePercent)
    {
        _timePercent = timePercent;
        _isResolved = false;
    }
    
    public void SwapOutCurves(AnimationCurve x, AnimationCurve y, AnimationCurve z, AnimationCurve w)
    {
        AssignCurves(new[] { x, y, z, w }, Components);
        _isResolved = false;
    }
    
    /// <summary>
    /// Writes the raw components without normalizing, so the keys hold exactly the given x, y, z
    /// and w.
    /// </summary>
    public void Modify(Quaternion newQuaternion)
    {
        _isResolved = false;
        ModifyComponent(0, newQuaternion.x);
        ModifyComponent(1, newQuaternion.y);
        ModifyComponent(2, newQuaternion.z);
        ModifyComponent(3, newQuaternion.w);
    }
}
