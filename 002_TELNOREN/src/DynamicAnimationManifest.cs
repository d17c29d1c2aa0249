/*
 * Serializable asset that maps each animator state name to an override-controller key (source),
 * the clip to load for it (target), and further states to load along with it. Entries are found by
 * a linear search on state name, and SetState updates the first match or appends a new entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class DynamicAnimationManifestEntry
{
    public string state;
    public string sourceAnimation;
    public string targetAnimation;
    
    /// <summary>
    /// Names of states the loader also processes whenever this state is requested.
    /// </summary>
    public List<string> transitionStates = new List<string>();
}

public class DynamicAnimationManifest : ScriptableObject
{
    public string sourceController;
    public string targetOverride;

    public List<DynamicAnimationManifestEntry> animations = new List<DynamicAnimationManifestEntry>();
    
    /// <summary>
    /// Transitions are appended rather than replaced, so calling it twice with the same list
    /// duplicates names; passing null leaves the existing transitions unchanged.
    /// </summary>
    public void SetState(string state, string source, string target, List<string> transitions = null)
    {
        DynamicAnimationManifestEntry entry = GetState(state);
        
        if (entry == null)
        {
            entry = new DynamicAnimationManifestEntry();
            animations.Add(entry);
        }
        
        entry.state = state;
        entry.sourceAnimation = source;
        entry.targetAnimation = target;
        
        if (transitions != null)
        {
            entry.transitionStates.AddRange(transitions);
        }
    }
    
    public void Clear()
    {
        animations.Clear();
    }
    
    public DynamicAnimationManifestEntry GetState(string state)
    {
        // Returns the first entry whose state equals the name, or null when none does.
        return animations.Find(delegate (DynamicAnimationManifestEntry e) { return e.state == state; });
    }
}
