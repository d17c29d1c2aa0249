/*
 * Pairs an animation action with a cross-fade duration, which defaults to 0.1 seconds when none is
 * given.
 */
using UnityEngine;

public class CrossFade {
    public static readonly float DefaultFadeDuration = 0.1f;
    
    public AnimationAction action;
    public float fadeDuration;
    
    public CrossFade(AnimationAction a) {
        action = a;
        fadeDuration = DefaultFadeDuration;
    }
    
    public CrossFade(AnimationAction a, float d) {
        action = a;
        fadeDuration = d;
    }
}
