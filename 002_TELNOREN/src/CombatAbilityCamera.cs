/*
 * Holds the eight animation curves of an ability's camera move: three for position, four for a
 * rotation quaternion and one for field of view. They are keyed over a normalized time span
 * lasting totalFrames frames. UpdateAnimationLength rescales key times when the frame count
 * changes, and DeepCopyFrom copies another camera's keys. OnDrawGizmos traces the position path as
 * line segments. The index order 0 to 7 of GetCurveByIndex and GetCurves is shared by all these
 * loops.
 */
using UnityEngine;

public class CombatAbilityCamera : MonoBehaviour
{
    public AnimationCurve translateX;
    public AnimationCurve translateY;
    public AnimationCurve translateZ;
    public AnimationCurve rotateX;
    public AnimationCurve rotateY;
    public AnimationCurve rotateZ;
    public AnimationCurve rotateW;
	public AnimationCurve fov;
	public int totalFrames;

    /// <summary>
    /// Rescales keys so each stays at the same frame number, using ratio = old frames / new frames.
    /// Going from 30 to 60 frames gives 0.5: a key at time 1.0 moves to 0.5, and its tangents are
    /// divided by 0.5 (doubled) to keep the curve's shape over the shortened span. Nothing is
    /// rescaled when either count is zero or the counts are equal.
    /// </summary>
    public void UpdateAnimationLength(int numFrames)
    {
        int prevTotal = totalFrames;
        totalFrames = numFrames;

        if (prevTotal != 0 && totalFrames != 0 && prevTotal != totalFrames)
        {
            float normalizedRatio = (float)prevTotal / (float)totalFrames;
            for (int i = 0; i < 8; ++i)
            {
                AnimationCurve sourceCurve = GetCurveByIndex(i);
                var newCurve = new AnimationCurve();
                for (int j = 0; j < sourceCurve.length; ++j)
                {
                    Keyframe frame = sourceCurve[j];
                    float newTime = frame.time * normalizedRatio;
                    frame.time = newTime;
                    frame.inTangent /= normalizedRatio;
                    frame.outTangent /= normalizedRatio;
                    newCurve.AddKey(frame);
                }
                // Keys are built in a fresh curve and assigned at once, so the old keys are
                // replaced rather than having rescaled copies added beside them.
                sourceCurve.keys = newCurve.keys;
            }
        }        
    }

    /// <summary>
    /// Each of totalFrames segments joins the positions at (i-1)/totalFrames and i/totalFrames;
    /// with 4 frames they run 0 to 0.25, 0.25 to 0.5 and so on up to 1. Positions go from this
    /// object's local space to world space, and nothing is drawn when totalFrames is zero.
    /// </summary>
    void OnDrawGizmos() {
        var posResolveStart = new AnimationCurveVector(translateX, translateY, translateZ, 0);
        var posResolveEnd = new AnimationCurveVector(translateX, translateY, translateZ, 0);
        for (int i = 1; i <= totalFrames; ++i)
        {
            float startT = (i-1) / (float)totalFrames;
            float endT = i / (float)totalFrames;
            posResolveStart.ChangeTime(startT);
            posResolveEnd.ChangeTime(endT);
            Gizmos.color = Color.yellow;
            Vector3 startPos = transform.TransformPoint(posResolveStart.Resolved);
            Vector3 endPos = transform.TransformPoint(posResolveEnd.Resolved);
            Gizmos.DrawLine(startPos, endPos);
        }
    }
    
    /// <summary>
    /// Empties each target curve and re-adds the source keys, keeping the target's own
    /// AnimationCurve objects so anything already holding them sees the copied keys.
    /// </summary>
    public void DeepCopyFrom(CombatAbilityCamera source)
    {
        for (int i = 0; i < 8; ++i)
        {
            AnimationCurve sourceCurve = source.GetCurveByIndex(i);
            AnimationCurve curve = GetCurveByIndex(i);
            while (curve.length > 0)
            {
                curve.RemoveKey(0);
            }
            for (int j = 0; j < sourceCurve.length; ++j)
            {
                curve.AddKey(sourceCurve.keys[j]);
            }
        }
    }

    /// <summary>
    /// Any index outside 0 to 7 returns null.
    /// </summary>
    public AnimationCurve GetCurveByIndex(int index)
    {
        switch (index)
        {
            case 0: return translateX;
            case 1: return translateY;
            case 2: return translateZ;
            case 3: return rotateX;
            case 4: return rotateY;
            case 5: return rotateZ;
            case 6: return rotateW;
		    case 7: return fov;
        default: return null;
        }
    }

    public AnimationCurve[] GetCurves()
    {
        return new[] {translateX, translateY, translateZ, rotateX, rotateY, rotateZ, rotateW, fov };
    }
}
