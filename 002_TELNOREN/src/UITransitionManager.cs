using System;

public static class UITransitionManager
{
    public enum Transition
    {
        None,
        FadeOutInViaBlack,
        FadeOutInViaBlackLong,          // a bit longer than Black,
        FadeOutInViaBlackLongIn,        // a bit longer than Black,on the Way in
    }

    /// <summary>
    /// Each transition is created lazily on first access and then shared by every caller for the
    /// rest of the run.
    /// </summary>
    private static UITransition _fadeOutInViaBlack = null;
    public static UITransition FadeOutInViaBlack
    {
        get
        {
            if (_fadeOutInViaBlack == null)
            {
                // Out 0.1s, then the 0.08s midpoint pause, then the standard fade in.
                _fadeOutInViaBlack = new FadeTransition(
                    UnityEngine.Color.black,
                    outDuration: 0.1f,
                    inDuration: FadeToColorController.STANDARD_FADE_DURATION,
                    midpointPauseDuration: 0.08f);
            }

            return _fadeOutInViaBlack;
        }
    }
    private static UITransition _fadeOutInViaBlackLong;
    public static UITransition FadeOutInViaBlackLong
    {
        get
        {
            if (_fadeOutInViaBlackLong == null)
            {
                // Same as FadeOutInViaBlack except a 0.3s fade out, so only the darkening step is
                // slower.
                _fadeOutInViaBlackLong = new FadeTransition(
                    UnityEngine.Color.black,
                    outDuration: 0.3f,
                    inDuration: FadeToColorController.STANDARD_FADE_DURATION,
                    midpointPauseDuration: 0.08f);
            }

            return _fadeOutInViaBlackLong;
        }
    }

    private static UITransition _fadeOutInViaBlackLongIn;
    public static UITransition FadeOutInViaBlackLongIn
    {
        get
        {
            if (_fadeOutInViaBlackLongIn == null)
            {
                // Fixed durations instead of the standard fade: 0.1s out, a full 1.0s on black,
                // then 0.4s in.
                _fadeOutInViaBlackLongIn = new FadeTransition(
                    UnityEngine.Color.black,
                    outDuration: 0.1f,
                    inDuration: 0.4f,
                    midpointPauseDuration: 1.0f);
            }

            return _fadeOutInViaBlackLongIn;
        }
    }

    public static UITransition GetTransition(Transition transition)
    {
        switch (transition)
        {
            case Transition.FadeOutInViaBlack: return FadeOutInViaBlack;
            case Transition.FadeOutInViaBlackLong: return FadeOutInViaBlackLong;
            case Transition.FadeOutInViaBlackLongIn: return FadeOutInViaBlackLongIn;
            // Null means no transition; callers must handle a null result, including for enum
            // values added later without a case here.
            case Transition.None: default: return null;
        }
    }
}

/// <summary>
/// An object that can transition between two UI states.
/// TransitionOut is called on the target; it is expected to call the callback when its fully transitioned out.
/// TransitionIn is called on the replacement; it is expected to call the callback when its fully transitioned in.
/// </summary>
public class FadeTransition : UITransition
{
    private UnityEngine.Color _color;
    private float _outDuration;
    private float _inDuration;
    private float _midpointPauseDuration;

    public FadeTransition(UnityEngine.Color color,
        float outDuration, float inDuration, float midpointPauseDuration = 0.08f)
    {
        _color = color;
        _outDuration = outDuration;
        _inDuration = inDuration;
        _midpointPauseDuration = midpointPauseDuration;
    }

    public override void TransitionOut(Action onComplete = null)
    {
        RalveRen.Instance.GetFullscreenFadeToColor().FadeOut(
            _color, _outDuration, onComplete);
    }

    public override void TransitionIn(Action onComplete = null)
    {
        var fade = RalveRen.Instance.GetFullscreenFadeToColor();

        // Drop in a little delay after the out is complete
        var midwayDelay = TweenWait.Begin(fade.gameObject, _midpointPauseDuration);
        // The final true makes the delegate fire once and then remove itself from onFinished.
        EventDelegate.Add(midwayDelay.onFinished, delegate ()
        {
            RalveRen.Instance.GetFullscreenFadeToColor().FadeIn(
                _color, _inDuration, onComplete);
        }, true);
    }
}
