/*
 * Plays the ring animations of a map node platform. A static table maps each MapNodeAnimation
 * value to clip names for the inner and outer rings, and the two rings' Animation components play
 * those clips either at once or queued behind what is already playing. The locked, unlocked and
 * unlock states drive both rings. The selected, selected-idle and deselected states name only an
 * outer ring clip, so the inner ring keeps whatever it was playing.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pairs clip names for the two rings; a ring whose name is null or empty is left untouched.
/// </summary>
[System.Serializable]
public class MapNodeAnimationAction
{
    public string innerRingAnination;
    public string outerRingAnination;
}

public class MapNodePlatform : MonoBehaviour
{
    /// <summary>
    /// Clip names as they must appear in the rings' Animation components, because Play looks clips
    /// up by name.
    /// </summary>
    private static readonly string InnerRingLockedIdle = "Inner Ring Locked Idle";
    private static readonly string OuterRingLockedIdle = "Outer Ring Locked Idle";

    private static readonly string InnerRingUnlockedIdle = "Inner Ring Unlocked Idle";
    private static readonly string OuterRingUnlockedIdle = "Outer Ring Unlocked Idle";

    private static readonly string InnerRingUnlock = "Inner Ring Unlock";
    private static readonly string OuterRingUnlock = "Outer Ring Unlock";

    private static readonly string OuterRingSelected = "Outer Ring Selected";
    private static readonly string OuterRingSelectedIdle = "Outer Ring Selected Idle";
    private static readonly string OuterRingDeselected = "Outer Ring Deselected";

    /// <summary>
    /// MapNodeAnimation.None has no entry here, and both Play methods return before looking it up.
    /// </summary>
    private static readonly Dictionary<MapNodeAnimation, MapNodeAnimationAction> _AnimationActions =
        new Dictionary<MapNodeAnimation, MapNodeAnimationAction>
        {
            { MapNodeAnimation.IdleLocked, 
                new MapNodeAnimationAction{
                    innerRingAnination = InnerRingLockedIdle, 
                    outerRingAnination = OuterRingLockedIdle} },
            { MapNodeAnimation.IdleUnlocked, 
                new MapNodeAnimationAction {
                    innerRingAnination = InnerRingUnlockedIdle,
                    outerRingAnination = OuterRingUnlockedIdle} },
            { MapNodeAnimation.Unlock, 
                new MapNodeAnimationAction {
                    innerRingAnination = InnerRingUnlock,
                    outerRingAnination = OuterRingUnlock} },
            { MapNodeAnimation.Selected, 
                new MapNodeAnimationAction {
                    outerRingAnination = OuterRingSelected} },
            { MapNodeAnimation.IdleSelected, 
                new MapNodeAnimationAction {
                    outerRingAnination = OuterRingSelectedIdle} },
            { MapNodeAnimation.Deselected, 
                new MapNodeAnimationAction {
                    outerRingAnination = OuterRingDeselected} },
        };

    public Animation innerRingAnimation;
    public Animation outerRingAnimation;

    /// <summary>
    /// Does nothing for None or when either ring's Animation is unassigned. PlayMode.StopAll stops
    /// every other clip on that ring, so the new state takes over at once.
    /// </summary>
    public void PlayAnimation(MapNodeAnimation animation)
    {
        if (animation == MapNodeAnimation.None ||
            innerRingAnimation == null ||
            outerRingAnimation == null)
        {
            return;
        }

        MapNodeAnimationAction action = FindAnimationAction(animation);
        DebugUtils.Assert(action != null, "Could not find animation action for ", animation);

        if (!string.IsNullOrEmpty(action.innerRingAnination))
        {
            innerRingAnimation.Play(action.innerRingAnination, PlayMode.StopAll);
        }

        if (!string.IsNullOrEmpty(action.outerRingAnination))
        {
            outerRingAnimation.Play(action.outerRingAnination, PlayMode.StopAll);
        }
    }

    /// <summary>
    /// Uses the same checks and table as PlayAnimation, but QueueMode.CompleteOthers waits for the
    /// ring's current animations to finish before starting the clip, so queuing IdleUnlocked after
    /// Unlock lets the unlock clip play out first.
    /// </summary>
    public void PlayQueuedAnimation(MapNodeAnimation animation)
    {
        if (animation == MapNodeAnimation.None ||
            innerRingAnimation == null ||
            outerRingAnimation == null)
        {
            return;
        }

        MapNodeAnimationAction action = FindAnimationAction(animation);
        DebugUtils.Assert(action != null, "Could not find animation action for ", animation);

        if (!string.IsNullOrEmpty(action.innerRingAnination))
        {
            innerRingAnimation.PlayQueued(action.innerRingAnination, QueueMode.CompleteOthers, PlayMode.StopAll);
        }

        if (!string.IsNullOrEmpty(action.outerRingAnination))
        {
            outerRingAnimation.PlayQueued(action.outerRingAnination, QueueMode.CompleteOthers, PlayMode.StopAll);
        }
    }

    /// <summary>
    /// Stops both rings together; if either ring is unassigned, neither is stopped.
    /// </summary>
    public void StopAnimation()
    {
        if (innerRingAnimation== null ||
            outerRingAnimation == null)
        {
            return;
        }

        innerRingAnimation.Stop();
        outerRingAnimation.Stop();
    }

    /// <summary>
    /// TryGetValue leaves action null for any value missing from the table, so callers get null
    /// rather than an exception.
    /// </summary>
    private MapNodeAnimationAction FindAnimationAction(MapNodeAnimation animation)
    {
        MapNodeAnimationAction action;
        _AnimationActions.TryGetValue(animation, out action);
        return action;
    }
}
