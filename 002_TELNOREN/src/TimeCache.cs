using UnityEngine;
using System.Collections.Generic;

public static class TimeCache
{

    // Cache of WaitForSeconds
    static Dictionary<float, WaitForSeconds> _cache = _cache = new Dictionary<float, WaitForSeconds>();  // cache

    // Return a WaitForSeconds object with a specific value
    public static WaitForSeconds WaitForSeconds(float seconds)
    {
        WaitForSeconds wfs = null;
        // Entries are never removed, so each distinct duration stays cached for the app's
        // lifetime.
        if (!_cache.TryGetValue(seconds, out wfs))  // try get from cache
        {
            wfs = new WaitForSeconds(seconds);
            _cache[seconds] = wfs;  // update cache
        }
        return wfs;
    }
}
