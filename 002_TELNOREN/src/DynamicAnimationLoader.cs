/*
 * Swaps clips in an Animator's AnimatorOverrideController at runtime, following a manifest held by
 * a DynamicAnimationComponent on the same object. LoadAnimationStates builds a request by walking
 * the requested states and their transition states breadth-first. It queues async loads for target
 * clips that are not cached yet, and once every load callback has returned it assigns the cached
 * clips into the controller and runs the completion callback. Loaded clip handles are shared by
 * all requests through _loadedAnimations, and every controller a request touches is remembered so
 * ReleaseAndReset can release the handles and restore the original clips. Setup must run before
 * any load, because loads go through the asset manager and the delayed callback runs on the
 * coroutine runner.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DynamicAnimationLoader
{
    /// <summary>
    /// Hosts the one-frame delay coroutine; it must be set by Setup before any request that assigns
    /// clips and has a completion callback.
    /// </summary>
    private MonoBehaviour _coroutineRunner;
    private AssetManager _assetManager;
    
    /// <summary>
    /// Every override controller a request was started on, so ResetAllControllers can restore its
    /// original clips; being a set, repeated requests on one controller add it only once.
    /// </summary>
    private HashSet<AnimatorOverrideController> _controllers = new HashSet<AnimatorOverrideController>();
    /// <summary>
    /// Cache of successfully loaded clips, keyed by the handle's asset name but looked up by
    /// entry.targetAnimation, so those two names must match for DoRequestAssign to find a clip. A
    /// clip loaded once is reused by later requests instead of being loaded again.
    /// </summary>
    private Dictionary<string, AssetHandle<AnimationClip>> _loadedAnimations = new Dictionary<string, AssetHandle<AnimationClip>>();

    /// <summary>
    /// Holds the work for one LoadAnimationStates call: entries whose clip must still be loaded,
    /// entries to assign into the controller, and a count of finished loads.
    /// </summary>
    private class AnimationLoadRequest
    {
        private DynamicAnimationLoader _loader;
        /// <summary>
        /// Counts load callbacks received, whether they succeeded or failed; it is compared against
        /// entriesToLoad.Count to detect the last one.
        /// </summary>
        private int animsLoaded;
        
        public List<DynamicAnimationManifestEntry> entriesToLoad = new List<DynamicAnimationManifestEntry>();
        /// <summary>
        /// Also includes entries whose clip is already cached, so it is a superset of
        /// entriesToLoad.
        /// </summary>
        public List<DynamicAnimationManifestEntry> entriesToAssign = new List<DynamicAnimationManifestEntry>();

        public AnimationLoadRequest(DynamicAnimationLoader loader, AnimatorOverrideController controller, Action onComplete)
        {
            _loader = loader;
            overrideController = controller;
            onCompleteCallback = onComplete;
            animsLoaded = 0;
        }

        public AnimatorOverrideController overrideController { get; private set; }
        public Action onCompleteCallback { get; private set; }

        /// <summary>
        /// Called once per queued load. Failed loads still count, so a request always reaches
        /// assignment; the failed entries are simply left unassigned. Example: three clips to load
        /// and one fails; after the third callback animsLoaded is 3, and DoRequestAssign assigns
        /// the two cached clips.
        /// </summary>
        public void OnAnimationLoaded(AssetHandle<AnimationClip> handle, System.Object obj)
        {
            animsLoaded++;

            if (handle.asset != null)
            {
                LoggingManager.Log("Dynamic Animation Loader: Loaded " + handle.assetName);
                _loader._loadedAnimations[handle.assetName] = handle;
            }
            else
            {
                Debug.LogWarning("Dynamic Animation Loader: Failed to load " + handle.assetName + ", " + handle.assetPath);
            }

            if (animsLoaded >= entriesToLoad.Count)
            {
                _loader.DoRequestAssign(this);
            }
        }
    }
    
    #region Public Methods
    public DynamicAnimationLoader()
    {
    }

    public void Setup(MonoBehaviour coroutineRunner, AssetManager assetManager)
    {
        _coroutineRunner = coroutineRunner;
        _assetManager = assetManager;
    }

    public void Teardown()
    {
        ReleaseAndReset();
        _assetManager = null;
    }

    /// <summary>
    /// Wraps a single state in an array and forwards it.
    /// </summary>
    public void LoadAnimationState(string state, Animator animator, Action onComplete = null)
    {
        LoadAnimationStates(new string[] { state }, animator, onComplete);
    }
    
    /// <summary>
    /// If the animator is null, has no override controller or lacks a DynamicAnimationComponent,
    /// nothing is loaded and onComplete runs immediately, so the caller still gets its callback.
    /// </summary>
    public void LoadAnimationStates(string[] states, Animator animator, Action onComplete = null)
    {
        if (animator != null)
        {
            AnimatorOverrideController controller = animator.runtimeAnimatorController as AnimatorOverrideController;
            DynamicAnimationComponent component = animator.GetComponent<DynamicAnimationComponent>();
            
            if (controller != null && component != null)
            {
                // The controller is recorded before loading starts, so ReleaseAndReset still
                // resets it while the request is in flight.
                _controllers.Add(controller);
                AnimationLoadRequest request = CreateRequest(controller, component.manifest, states, onComplete);
                DoRequestLoad(request);
                return;
            }
        }
        
        if (onComplete != null)
        {
            onComplete();
        }
    }
    
    #endregion // Public Methods
    #region Request Handling
    
    /// <summary>
    /// Walks breadth-first from the requested states through each entry's transitionStates. The
    /// visited set stops cycles and duplicates: if A lists B and B lists A, each is handled once.
    /// An entry is kept only if its source key exists in the controller and currently holds a clip
    /// named differently from the target. It goes into entriesToLoad only when the target is not
    /// cached yet.
    /// </summary>
    private AnimationLoadRequest CreateRequest(AnimatorOverrideController overrideController, DynamicAnimationManifest manifest, string[] states, Action onComplete)
    {
        Queue<string> _queue = new Queue<string>();
        HashSet<string> _visitedStates = new HashSet<string>();
        
        AnimationLoadRequest request = new AnimationLoadRequest(this, overrideController, onComplete);

        foreach (string state in states)
        {
            _queue.Enqueue(state);
        }

        while (_queue.Count > 0)
        {
            string state = _queue.Dequeue();

            DynamicAnimationManifestEntry entry = manifest.GetState(state);
            // GetState returns null for an unknown state; such a state is skipped below.
            DebugUtils.Assert(entry != null, "Could not identify animation state ", state);

            if (entry != null && !_visitedStates.Contains(state))
            {
                _visitedStates.Add(state);

                string targetClip = null;
                // The controller's indexer throws for an unknown source name. The error is logged
                // and targetClip stays null, so the entry is skipped, but its transitions are
                // still followed.
                try
                {
                    targetClip = overrideController[entry.sourceAnimation].name;
                }
                catch
                {
                    Debug.LogError("Could not find key " + entry.sourceAnimation + " in override controller " + overrideController.name);
                }
                
                // Entries already showing their target clip, for example after an earlier request,
                // are neither loaded nor reassigned.
                if (!string.IsNullOrEmpty(targetClip) && targetClip != entry.targetAnimation)
                {
                    if (!_loadedAnimations.ContainsKey(entry.targetAnimation))
                    {
                        request.entriesToLoad.Add(entry);
                    }

                    request.entriesToAssign.Add(entry);
                }

                // Add transitions from the state as well, if any
                // This is intentionally not recursive and will process one level at a time
                for (int i = 0; i < entry.transitionStates.Count; i++)
                {
                    _queue.Enqueue(entry.transitionStates[i]);
                }
            }
        }
        
        return request;
    }
    
    /// <summary>
    /// Starts one async load per entry; completion is then driven by OnAnimationLoaded. With
    /// nothing to load, assignment runs right here, so the callback can run before
    /// LoadAnimationStates returns when nothing needs assigning either.
    /// </summary>
    private void DoRequestLoad(AnimationLoadRequest request)
    {
        for (int i = 0; i < request.entriesToLoad.Count; i++)
        {
            DynamicAnimationManifestEntry entry = request.entriesToLoad[i];

            LoggingManager.Log("Loading entry " + entry.targetAnimation + " rq: " + request);
            _assetManager.LoadAssetAsync<AnimationClip>(entry.targetAnimation, request.OnAnimationLoaded);
        }

        if (request.entriesToLoad.Count == 0)
        {
            // No clips to load, just assign the current ones
            DoRequestAssign(request);
        }
    }

    /// <summary>
    /// Writes each cached target clip into the controller under its source name. Entries whose load
    /// failed have no cache entry and keep their current clip.
    /// </summary>
    private void DoRequestAssign(AnimationLoadRequest request)
    {
        for (int i = 0; i < request.entriesToAssign.Count; i++)
        {
            DynamicAnimationManifestEntry entry = request.entriesToAssign[i];

            AssetHandle<AnimationClip> handle;
            if (_loadedAnimations.TryGetValue(entry.targetAnimation, out handle))
            {
                request.overrideController[entry.sourceAnimation] = handle.asset;
            }
        }

        if (request.onCompleteCallback != null)
        {
            if (request.entriesToAssign.Count > 0)
            {
                // We have to wait one frame before calling onComplete;
                // the animator won't refresh its animation data on the same frame we assign the new clips.
                _coroutineRunner.StartCoroutine(WaitOneFrame(request.onCompleteCallback));
            }
            else
            {
                request.onCompleteCallback();
            }
        }
    }
    #endregion // Request Handling
    #region Cleanup Methods
    /// <summary>
    /// Releases every cached clip handle, then puts each recorded controller back to its original
    /// clips. Both collections end empty, so the loader can take new requests afterwards.
    /// </summary>
    public void ReleaseAndReset()
    {
        ReleaseAllAnimations();
        ResetAllControllers();
    }
    
    private void ReleaseAllAnimations()
    {        
        // Calling Release while iterating Keys is allowed, because the dictionary is not modified
        // until Clear after the loop.
        foreach (string key in _loadedAnimations.Keys)
        {
            _loadedAnimations[key].Release();
        }
        
        _loadedAnimations.Clear();
    }

    private void ResetAllControllers()
    {
        foreach (AnimatorOverrideController controller in _controllers)
        {
            ResetController(controller);
        }
        
        _controllers.Clear();
    }

    /// <summary>
    /// Static, so it works on any controller, including one this loader never touched. It sets
    /// every override slot back to its original clip by name, undoing dynamic assignments; a null
    /// controller is ignored.
    /// </summary>
    public static void ResetController(AnimatorOverrideController controller)
    {
        if (controller != null)
        {
            for (int i = 0; i < controller.clips.Length; i++)
            {
                AnimationClip originalClip = controller.clips[i].originalClip;
                controller[originalClip.name] = originalClip;
            }
        }
    }
    
    #endregion // Cleanup Methods
    #region Private Methods
    
    
    /// <summary>
    /// Returns the manifest entry for the state, or null when the controller or component is null
    /// or the state is unknown.
    /// </summary>
    private DynamicAnimationManifestEntry GetStateEntry(string state, AnimatorOverrideController overrideController, DynamicAnimationComponent component)
    {
        DynamicAnimationManifestEntry currentState = null;
        
        if (overrideController != null && component != null)
        {
            DynamicAnimationManifest manifest = component.manifest;
            currentState = manifest.GetState(state);
        }

        return currentState;
    }
    
     /// <summary>
     /// Yields null once, so the action runs on the coroutine runner's next frame.
     /// </summary>
     private IEnumerator WaitOneFrame(Action action)
    {
        yield return null;
        
        action();
    }
    #endregion // Private Methods
}
