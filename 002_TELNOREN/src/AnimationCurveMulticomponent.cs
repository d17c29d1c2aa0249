/*
 * Groups several AnimationCurves that together describe one value and reads them all at one
 * normalized time. Subclasses hand their component curves to AssignCurves. They read each curve at
 * _timePercent to build the combined value, and write back through ModifyComponent, which edits
 * only the keys lying at that time. GetAllKeyFrameTimes merges the key times of every curve so a
 * caller can step through the combined animation. The curves are held by reference, so edits reach
 * the caller's curve objects and any other holder of them.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimationCurveMulticomponent
{   
    /// <summary>
    /// Component curves in the order the subclass passes them; the array index is the component id
    /// used by ModifyComponent.
    /// </summary>
    protected AnimationCurve[] _curves;
    /// <summary>
    /// Normalized time at which curves are read and edited; a key counts as lying at this time when
    /// Mathf.Approximately matches its time.
    /// </summary>
    protected float _timePercent;

    public AnimationCurveMulticomponent(float timePercent)
    {
        _timePercent = timePercent;
    }
    
    public int NumCurves { get { return _curves.Length; } }
    public float Time { get { return _timePercent; } }
    
    /// <summary>
    /// Stores the given array itself, not a copy, so later changes to its entries are seen here.
    /// </summary>
    protected void AssignCurves(AnimationCurve[] curves, int ExpectedComponents)
    {
        _curves = curves;
        int counter = 0;
        for (int i = 0; i < _curves.Length; ++i)
        {
            AnimationCurve animationCurve = _curves[i];
            if (animationCurve != null)
            {
                for (int j = 0, jmax = animationCurve.length; j < jmax; ++j)
                {
                    Keyframe keyFrame = animationCurve[j];
                    if (Mathf.Approximately(keyFrame.time, _timePercent))
                    {
                        counter = counter + 1;
                        break;
                    }       
                }
            }
        }
    }

    /// <summary>
    /// Sets the value of every key on curve curveId whose time approximately equals the current
    /// time. If no key sits there, the curve is left unchanged, so a key must exist at that time
    /// for an edit to take effect. The key is copied whole, so MoveKey keeps its time and tangents
    /// and replaces only the value.
    /// </summary>
    protected void ModifyComponent(int curveId, float newValue)
    {
        AnimationCurve animationCurve = _curves[curveId];
        for (int i = 0, imax = animationCurve.length; i < imax; ++i)
        {
            Keyframe keyFrame = animationCurve[i];
            if (Mathf.Approximately(keyFrame.time, _timePercent))
            {
                keyFrame.value = newValue;
                animationCurve.MoveKey(i, keyFrame);
            }
        }
    }

    public AnimationCurve[] GetCurves()
    {
        return _curves;
    }
       
    /// <summary>
    /// The HashSet drops only exactly equal times, so times that differ slightly stay separate.
    /// Example: keys at {0, 0.5} and {0.5, 1} give [0, 0.5, 1], sorted ascending.
    /// </summary>
    public List<float> GetAllKeyFrameTimes()
    {
        var frames = new HashSet<float>();
        for (int i = 0, imax = _curves.Length;i < imax; ++i)
        {
            AnimationCurve animationCurve = _curves[i];
            for (int j = 0, jmax = animationCurve.length; j < jmax; ++j)
            {
                Keyframe keyFrame = animationCurve[j];
                frames.Add(keyFrame.time);
            }
        }
        var sortedKeys = new List<float>(frames);
        sortedKeys.Sort();
        return sortedKeys;
    }
}
