using System;
using UnityEngine;

/// <summary>
/// Abstract base class for UI transitions.
/// Provides a common interface for all transition types.
/// </summary>
public abstract class UITransition
{
    /// <summary>
    /// onComplete defaults to null, so callers may omit the callback.
    /// </summary>
    public abstract void TransitionOut(Action onComplete = null);
    public abstract void TransitionIn(Action onComplete = null);
}
