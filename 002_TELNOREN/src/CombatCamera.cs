/*
 * Wraps a Unity camera whose pose and lens settings are driven by pluggable CombatCameraStrategy
 * components on the same GameObject. Strategies write the Target properties, which set dirty
 * flags. LateUpdate first runs the current strategy's CameraUpdate, then copies the targets into
 * the Current values and onto the transform and camera. The lens part is skipped while the UI
 * manager's callback has set blockLateCamUpdate. SwitchMode moves between strategies by key,
 * honouring a lock and firing one-shot callbacks, and Setup and Teardown register and release the
 * strategies and the UI manager subscription.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// This class is responsible for containing the unity camera component and changing camera orientation
public class CombatCamera : MonoBehaviour, IEventListener
{
    #region Members
    /// <summary>
    /// Entered during Setup by looking up its Key among the registered strategies.
    /// </summary>
    public CombatCameraStrategy defaultStrategy;
    
    /// <summary>
    /// Set through blockLateUpdateForCamera; it holds back only near plane, far plane and field of
    /// view, never the transform.
    /// </summary>
    public bool blockLateCamUpdate = false;
    
    public float minZoomValue = 10;
    public float maxZoomValue = 30;
    public float defaultZoomValue = 20;
    /// <summary>
    /// Seeds the target clip planes in Setup; the field of view is seeded from the camera instead.
    /// </summary>
    public float nearClipPlane = 1f;
    public float farClipPlane = 100f;
    
    /// <summary>
    /// Filled by DebugAppendCameraTransition with entries of the form "frame: strategy type".
    /// </summary>
    [NonSerialized]
    public List<string> DEBUG_cameraTransitionsPerFrame = new List<string>();
    #endregion
    
    #region Events to send to Combat component
    public static string CameraShakeEvent = "CameraShake";
    public static string ForceCameraShakeEvent = "ForceCameraShake";
    #endregion
    
    #region Public setters/getters
    public CombatCameraStrategy CurrentStrategy
    {
        get { return _currentStrategy; }
    }
    
    public Camera CachedCamera
    {
        get { return _camera; }
    }

    public bool IsLocked
    {
        // True whenever a locked mode other than None is set.
        get { return !(_lockedMode == CombatCameraStrategyKey.None); }
    }
    
    public Vector3 CurrentPosition
    {
        get { return mCurrentPosition; }
    }
    
    public Vector3 CurrentForward
    {
        get { return mCurrentForward; }
    }
    
    public Vector3 CurrentUp
    {
        get { return mCurrentUp; }
    }
    
    public float CurrentNearPlane
    {
        get { return mCurrentNearPlane; }
    }
    
    public float CurrentFarPlane
    {
        get { return mCurrentFarPlane; }
    }
    
    public float CurrentFoV
    {
        get { return mCurrentFoV; }
    }
    
    /// <summary>
    /// Added to the target position only in LateUpdate; ForceUpdate ignores it and SwitchMode
    /// resets it to zero.
    /// </summary>
    public Vector3 TargetPositionOffset
    {
        get { return _targetPositionOffset; }
        set 
        { 
            _targetPositionOffset = value;
            _isDirty = true;
        }
    }
    
    // The camera moves to this position on the next LateUpdate
    public Vector3 TargetPosition
    {
        get { return mTargetPosition; }
        set 
        { 
            mTargetPosition = value;
            _isDirty = true;
        }
    }

    // Camera look direction, requires calls to CombatCameraStrategy.CameraUpdate
    public Vector3 TargetForward
    {
        get { return mTargetForward; }
        set 
        { 
            mTargetForward = value;
            _isDirty = true;
        }
    }

    // Camera up direction, requires calls to CombatCameraStrategy.CameraUpdate
    public Vector3 TargetUp
    {
        get { return mTargetUp; }
        set 
        { 
            mTargetUp = value;
            _isDirty = true;
        }
    }
    
    public float TargetNearPlane
    {
        get { return mTargetNearPlane; }
        // Lens setters raise a separate flag so they can be held back while transform updates
        // continue.
        set 
        {
            mTargetNearPlane = value;
            _isCameraDirty = true;
        }
    }
    
    public float TargetFarPlane
    {
        get { return mTargetFarPlane; }
        set 
        { 
            mTargetFarPlane = value;
            _isCameraDirty = true;
        }
    }
    
    public float TargetFoV
    {
        get 
        { 
            return mTargetFoV;
        }
        set 
        { 
            mTargetFoV = value;
            _isCameraDirty = true;
        }
    }
    
    // Key of the current strategy
    public CombatCameraStrategyKey Mode
    {
        get
        {
            if(_currentStrategy != null)
            {
                return _currentStrategy.Key;
            }
            return CombatCameraStrategyKey.None;
        }
    }
    #endregion

    #region Public methods
    /// <summary>
    /// Reports every event as not handled.
    /// </summary>
    public bool HandleEvent(IEvent evt)
    {
        return false;
    }
    
    // Get strategy with key
    public CombatCameraStrategy GetStrategy(CombatCameraStrategyKey key)
    {
        // Returns null for a key that has no registered strategy.
        if(_strategies.ContainsKey(key))
        {
            return _strategies[key];
        }
        return null;
    }
    
    private void DebugAppendCameraTransition(CombatCameraStrategy strategy)
    {
        DEBUG_cameraTransitionsPerFrame.Add(Time.frameCount.ToString() + ": " + strategy.GetType().ToString());
    }
    
    public delegate void NextModeSwitchCallback();
    public void AppendCallbackToNextModeSwitch(NextModeSwitchCallback cb)
    {
        // Callbacks accumulate into one delegate and all of them run on the next SwitchMode call.
        _nextModeSwitchCallback += cb;
    }

    // Safely switches modes
    public CombatCameraStrategy SwitchMode(CombatCameraStrategyKey mode, object param = null)
    {
        if(_nextModeSwitchCallback != null)
        {
            // Pending callbacks fire and clear on every call, including calls that then return
            // early because the mode is unchanged or locked.
            _nextModeSwitchCallback();
            _nextModeSwitchCallback = null;
        }
        
        // Asking for the current mode returns it without re-entering it or clearing the position
        // offset.
        if(Mode == mode)
        {
            return _currentStrategy;
        }
        
        if(IsLocked)
        {
            // While locked, only the locked mode passes the check above: locked into A,
            // SwitchMode(A) returns the current strategy and SwitchMode(B) returns null.
            return null;
        }
        
        CombatCameraStrategy nextStrategy;
        var result = _strategies.TryGetValue(mode, out nextStrategy);
        if(!result)
        {
            UnityEngine.Debug.LogError("Invalid camera mode: " + mode);
            return null;
        }
        
        if(_currentStrategy != null)
        {
            // The old strategy exits before the new one enters, so it can undo its state first.
            _currentStrategy.OnExitMode();
        }

        
        // Need to switch this here since we can get into a condition where our target is locked
        // forcing us to change modes (like what happens when one of the targets dies), but the UI wants the 
        // default camera strat offset applied
        _currentStrategy = nextStrategy;
        
        if(_currentStrategy != null)
        {
            _currentStrategy.OnEnterMode(param);
        }

        // This runs after OnEnterMode, so any offset the new strategy sets while entering is
        // cleared; the dirty flag is not raised.
        _targetPositionOffset = Vector3.zero;

        return _currentStrategy;
    }
    
    /// <summary>
    /// Locks only when already in that mode; UnlockMode likewise clears only a matching lock.
    /// </summary>
    public void LockMode(CombatCameraStrategyKey mode)
    {
        if(Mode == mode)
        {
            _lockedMode = mode;
        }
    }
    
    
    
    public void UnlockMode(CombatCameraStrategyKey mode)
    {
        if(_lockedMode == mode)
        {
            _lockedMode = CombatCameraStrategyKey.None;
        }
    }
    
    // Forces an immediate update of the camera transform and settings
    public void ForceUpdate()
    {
        // Clearing both flags stops the next LateUpdate from reapplying the same values, unless
        // the strategy sets new targets.
        _isDirty = false;
        _isCameraDirty = false;
        
        mCurrentPosition = mTargetPosition;
        mCurrentForward = mTargetForward;
        mCurrentUp = mTargetUp;
        mCurrentNearPlane = mTargetNearPlane;
        mCurrentFarPlane = mTargetFarPlane;
        mCurrentFoV = mTargetFoV;
        
        Transform t = transform;
        
        t.position = mCurrentPosition;
        // This applies the targets at once without the position offset and regardless of
        // blockLateCamUpdate.
        t.rotation = Quaternion.LookRotation(mCurrentForward.normalized, mCurrentUp.normalized);
        _camera.nearClipPlane = mCurrentNearPlane;
		_camera.farClipPlane = mCurrentFarPlane;
        _camera.fieldOfView = mCurrentFoV;        
    }
    
    // Adds strategy if not exist
    public void AddStrategy(CombatCameraStrategy strat)
    {
        // The first strategy registered for a key is kept and later ones are ignored, but each one
        // added is bound to this camera.
        if(!_strategies.ContainsKey(strat.Key))
        {
            strat.CombatCamera = this;
            _strategies.Add(strat.Key, strat);
        }
    }
    #endregion

    #region Monobehaviour messages
    protected void Start()
    {
        Setup();
    }
    
    private void AcquireCamera()
    {
        // Reacquiring in LateUpdate restores the reference after Teardown has cleared it.
        if(_camera != null)
        {
            return;
        }
        
        _camera = GetComponent<Camera>();
    }
    
    public void Setup()
    {
        AcquireCamera();
        
        // Clear existing state as a precaution
        _strategies.Clear();
        
        // Every strategy component on this GameObject must have a distinct Key, since
        // Dictionary.Add throws on a repeated key.
        CombatCameraStrategy[] strats = gameObject.GetComponents<CombatCameraStrategy>();
        for(int i = 0, count = strats.Length; i < count; ++i)
        {
            CombatCameraStrategy strat = strats[i];
            strat.CombatCamera = this;
            _strategies.Add(strat.Key, strat);
        }
        
        _targetPositionOffset = Vector3.zero;
        
        // Store target position
        { // Target defaults
            // Targets are seeded before the default mode is entered so its OnEnterMode can read or
            // overwrite them.
            Transform t = transform;
            mTargetPosition = t.position;
            mTargetForward = t.forward;
            mTargetUp = t.up;
            mTargetNearPlane = nearClipPlane;
            mTargetFarPlane = farClipPlane;
            mTargetFoV = _camera.fieldOfView;
        }
       
        if(defaultStrategy != null) 
        {
            SwitchMode(defaultStrategy.Key);
        }
        
        { // Start position
            // The camera then snaps straight to whatever targets the entered strategy left,
            // without any blend.
            Transform t = transform;
            mCurrentPosition = mTargetPosition;
            mCurrentForward = mTargetForward;
            mCurrentUp = mTargetUp;
            
            t.position = mCurrentPosition;
            t.rotation = Quaternion.LookRotation(mCurrentForward.normalized, mCurrentUp.normalized);

            mCurrentNearPlane = mTargetNearPlane;
            mCurrentFarPlane = mTargetFarPlane;
            mCurrentFoV = mTargetFoV;
            _camera.nearClipPlane = mCurrentNearPlane;
            _camera.farClipPlane = mCurrentFarPlane;
            _camera.fieldOfView = mCurrentFoV;
        }

        _app = RalveRen.Instance;
        if(_app != null)
        {
            // Teardown removes this subscription, so Setup and Teardown must be called in pairs to
            // avoid double registration.
            _app.GetUIManager().blockCamLateUpdate += blockLateUpdateForCamera;
        }
    }
    
    protected void OnDestroy()
    {
        Teardown();
    }
    
    /// <summary>
    /// Exits the current strategy without entering another, and leaves the object ready for another
    /// Setup.
    /// </summary>
    public void Teardown()
    {
        if(_currentStrategy != null)
        {
            _currentStrategy.OnExitMode();
            _currentStrategy = null;
        }
        
        if(_strategies != null)
        {
            _strategies.Clear();
        }
        
        if(_app != null)
        {
            _app.GetUIManager().blockCamLateUpdate -= blockLateUpdateForCamera;
            _app = null;
        }
        
        _camera = null;
    }
    
    // A callback that can be registered in ui manager for blocking and letting the cam late update
    public void blockLateUpdateForCamera(bool shouldBlock)
    {
        blockLateCamUpdate = shouldBlock;
    }
    
    // Update final position
    protected void LateUpdate()
    {
        if(_currentStrategy != null)
        {
            // The strategy runs first so targets it sets this frame are applied in the same frame.
            _currentStrategy.CameraUpdate();
        }
        
        Transform t = transform;
        if(_isDirty)
        {
            _isDirty = false;
            // Example: target (0, 5, -10) with offset (1, 0, 0) puts the camera at (1, 5, -10).
            mCurrentPosition = mTargetPosition + _targetPositionOffset;
            mCurrentForward = mTargetForward.normalized;
            mCurrentUp = mTargetUp.normalized;
            t.position = mCurrentPosition;
            t.rotation = Quaternion.LookRotation(mCurrentForward, mCurrentUp);
        }
        
        // While blocked the flag stays set, so the pending lens change applies on the first
        // unblocked frame.
        if(_isCameraDirty && !blockLateCamUpdate)
        {
            AcquireCamera();
            
            _isCameraDirty = false;
            mCurrentNearPlane = mTargetNearPlane;
            mCurrentFarPlane = mTargetFarPlane;
            mCurrentFoV = mTargetFoV;
            
            if(_camera != null)
            {
                _camera.nearClipPlane = mCurrentNearPlane;
                _camera.farClipPlane = mCurrentFarPlane;
                _camera.fieldOfView = mCurrentFoV;
            }
        }
    }
    #endregion

    #region Members
    private Dictionary<CombatCameraStrategyKey, CombatCameraStrategy> _strategies 
        = new Dictionary<CombatCameraStrategyKey, CombatCameraStrategy>();
    private NextModeSwitchCallback _nextModeSwitchCallback;
    /// <summary>
    /// Both flags start set so the first LateUpdate applies the seeded targets.
    /// </summary>
    private bool _isDirty = true;
    private bool _isCameraDirty = true;
    private CombatCameraStrategy _currentStrategy;
    
    private Vector3 mCurrentPosition;
    private Vector3 mCurrentForward;
    private Vector3 mCurrentUp;
    private float mCurrentNearPlane;
    private float mCurrentFarPlane;
    private float mCurrentFoV;
    
    private Vector3 mTargetPosition;
    private Vector3 mTargetForward;
    private Vector3 mTargetUp;
    private float mTargetNearPlane;
    private float mTargetFarPlane;
    private float mTargetFoV;

    private Vector3 _targetPositionOffset;
    
    private Camera _camera;

    // Indicates what mode we are locked into
    private CombatCameraStrategyKey _lockedMode;
        
    private RalveRen _app;
    #endregion 
}
