/*
 * Moves the camera along a one-dimensional track between a left and a right anchor, picked for the
 * screen's aspect ratio, with the track position _pos kept in 0..1. OnEnterMode first centers the
 * camera, then measures how far the world moves per screen pixel so that drags can be turned into
 * track units. OnDrag moves _pos directly, and OnDragEnd turns the last drag delta into a coast
 * target. CameraUpdate then springs back inside SpringBounds or eases toward that target, and
 * CalculatePosition blends the anchors into camera targets. Room labels of the WatchtowerState are
 * created on entry and removed on exit, and pan start and end events go through the app's event
 * manager.
 */
using UnityEngine;

public class CombatCameraDollyStrategy : CombatCameraStrategy
{
    [System.Serializable]
    public class AnchorsByRatio
    {
        public AspectRatio.Ratio ratio;
        public GameObject left;
        public GameObject right;
    }
    public float Sensitivity = 0.1f;
    public float VelocityAmount = 1.0f;
    public float VelocityDrag = 0.3f;
    public Vector2 SpringBounds;
    public AnimationCurve BoundCurve;
    public int NearPlane = 1;
    public int FarPlane = 100;
    public int FOV = 25;
    public AnchorsByRatio[] anchors;

    /// <summary>
    /// Track position: 0 is the left anchor and 1 the right one; drags clamp it to that range.
    /// </summary>
    private float _pos = 0.5f;
    /// <summary>
    /// A clamped _pos can never equal -1, so setting this forces the next CalculatePosition to
    /// write the camera targets.
    /// </summary>
    private float _lastPos = -1;
    private Vector2 _velocity = Vector2.zero;
    AnchorsByRatio _currentAnchors;
    /// <summary>
    /// Position that _pos eases toward after a drag ends; the spring branches of CameraUpdate
    /// overwrite it, which cancels any coasting.
    /// </summary>
    private float _driftPos = 0;
    private float _onePxToPos = 0;
    private bool _isDragging = false;
    /// <summary>
    /// Time.time at release; CameraUpdate uses the seconds elapsed since then as the spring-back
    /// Lerp factor.
    /// </summary>
    private float _stoppedDraggingAt = 0;

    private RalveRen _app;

    public override CombatCameraStrategyKey Key
    {
        get { return CombatCameraStrategyKey.Dolly; }
    }

    void Start()
    {
    }

    /// <summary>
    /// Returns the entry for the current aspect ratio, else the last 16:9 entry, else null.
    /// OnEnterMode reads left and right from the result, so one of those two ratios must be
    /// present.
    /// </summary>
    AnchorsByRatio getAnchors()
    {
        AnchorsByRatio anchorFallback = null;
        for (int i = 0; i < anchors.Length; i++)
        {
            if (anchors[i].ratio == AspectRatio.GetAspectRatio())
            {
                return anchors[i];
            }
            else if (anchors[i].ratio == AspectRatio.Ratio.r_16_9)
            {
                anchorFallback = anchors[i];
            }
        }
        return anchorFallback;
    }

    public override void OnEnterMode(object param)
    {
        _app = RalveRen.Instance;

        _currentAnchors = getAnchors();
        float distApart = (_currentAnchors.left.transform.position - _currentAnchors.right.transform.position).magnitude;
        _pos = 0.5f;
        _driftPos = 0.5f;
        _lastPos = -1;
        // The camera is placed at the track midpoint and forced to apply it before the raycasts
        // below, so the pixel scale is measured from the centered view.
        CalculatePosition();
        _camera.ForceUpdate();

        int halfWidth = Screen.width / 2;

        // Rays pass through pixels on either side of the screen center, and GetHit gives
        // Vector3.zero on a miss. The distance between the hits divided by the anchor separation
        // is the pixel-to-track factor: hits 0.2 apart with anchors 20 apart give 0.01.
        Vector3 left = GetHit(new Vector3(halfWidth + 1, Screen.height / 2, 0));
        Vector3 right = GetHit(new Vector3(halfWidth - 1, Screen.height / 2, 0));
        _onePxToPos = (right - left).magnitude / distApart;

        Setup();
    }

    public void Setup()
    {
        if (_app != null)
        {
            WatchtowerState wt = _app.GetGameStateManager().GetState(WatchtowerState.StateKey) as WatchtowerState;
            wt.CreateRoomLabels();
        }
    }

    /// <summary>
    /// Casts from Camera.main, not from _camera, and returns the first hit point or Vector3.zero.
    /// </summary>
    Vector3 GetHit(Vector3 pos)
    {
        Ray ray = Camera.main.ScreenPointToRay(pos);
        Vector3 hitPoint = Vector3.zero;
        RaycastHit hitInfo;

        if (Physics.Raycast(ray, out hitInfo))
        {
            hitPoint = hitInfo.point;
        }
        return hitPoint;
    }

    public override void OnExitMode()
    {
        if (_app != null)
        {
            WatchtowerState wt = _app.GetGameStateManager().GetState(WatchtowerState.StateKey) as WatchtowerState;
            if (wt != null)
            {
                wt.DestroyRoomLabels();
            }
        }
        // With _app cleared, later input callbacks skip triggering events.
        _app = null;
    }

    /// <summary>
    /// A tap sends pan start and pan end back to back.
    /// </summary>
    protected virtual void OnPress()
    {
        if (_app != null)
        {
            _app.GetEventManager().TriggerEvent(new ObjectEvent(WatchtowerV2Controller.WatchtowerPanStartEventName, null));
            _app.GetEventManager().TriggerEvent(new ObjectEvent(WatchtowerV2Controller.WatchtowerPanEndEventName, null));
        }
    }

    protected virtual void OnDrag(Vector2 delta)
    {
        // Subtracting means a rightward drag lowers _pos. With _onePxToPos 0.01 and Sensitivity
        // 0.1, a 50 px drag moves it by 0.05.
        float delta1 = _pos - delta.x * _onePxToPos * Sensitivity;

        // Only frames with horizontal movement replace the velocity, so the coast uses the last
        // frame that moved.
        if (Mathf.Abs(delta.x) > 0.0f)
        {
            _velocity = delta;
        }

        _pos = Mathf.Clamp(delta1, 0.0f, 1.0f);

        // Pan start fires only on the first drag frame, because _isDragging stays true until
        // OnDragEnd.
        if (!_isDragging &&_app != null)
        {
            _app.GetEventManager().TriggerEvent(new ObjectEvent(WatchtowerV2Controller.WatchtowerPanStartEventName, null));
        }

        _isDragging = true;
    }

    protected virtual void OnDragEnd()
    {
        _isDragging = false;
        _stoppedDraggingAt = Time.time;
        
        // Same scaling as OnDrag, times VelocityAmount: a last delta of 20 px with factor 0.01,
        // Sensitivity 0.1 and VelocityAmount 1 puts the drift target 0.02 below _pos.
        float velocityDelta = _velocity.x * _onePxToPos * Sensitivity * VelocityAmount;
        float driftTarget = _pos - velocityDelta;
 
        _driftPos = Mathf.Clamp(driftTarget, 0.0f, 1.0f);

        if (_app != null)
        {
            _app.GetEventManager().TriggerEvent(new ObjectEvent(WatchtowerV2Controller.WatchtowerPanEndEventName, null));
        }
    }

    private float ApplySpring(float pos)
    {
        return BoundCurve.Evaluate(pos);
    }

    public override void CameraUpdate()
    {
        if (!_isDragging)
        {
            // Outside SpringBounds the position springs back. Mathf.Lerp clamps its factor to 1,
            // so the bound is reached at the latest one second after release.
            if (_pos < SpringBounds.x)
            {
                _pos = Mathf.Lerp(_pos, SpringBounds.x, Time.time-_stoppedDraggingAt); 
                _driftPos = _pos;
            }
            else if (_pos > SpringBounds.y)
            {
                _pos = Mathf.Lerp(_pos, SpringBounds.y, Time.time - _stoppedDraggingAt);
                _driftPos = _pos;
            }
            else if(!Mathf.Approximately(_driftPos, _pos))
            {
                // Inside the bounds, _pos closes deltaTime * VelocityDrag of the remaining gap
                // each frame, about 0.5% at 60 fps with VelocityDrag 0.3.
                _pos = Mathf.Lerp(_pos, _driftPos, Time.deltaTime * VelocityDrag);
            }
        }

        CalculatePosition();
    }

    /// <summary>
    /// Writes camera targets only when _pos changed since the last write. BoundCurve maps _pos to
    /// the blend factor for the anchors' positions, forward and up vectors, which are blended
    /// linearly; FOV and clip planes are reapplied with them.
    /// </summary>
    void CalculatePosition()
    {
        if (_lastPos != _pos)
        {
            _lastPos = _pos;
            float newPos = ApplySpring(_pos);
            _camera.TargetPosition = Vector3.Lerp(_currentAnchors.left.transform.position, _currentAnchors.right.transform.position, newPos);
            _camera.TargetForward = Vector3.Lerp(_currentAnchors.left.transform.forward, _currentAnchors.right.transform.forward, newPos);
            _camera.TargetUp = Vector3.Lerp(_currentAnchors.left.transform.up, _currentAnchors.right.transform.up, newPos);
            _camera.TargetFoV = FOV;
            _camera.TargetNearPlane = NearPlane;
            _camera.TargetFarPlane = FarPlane;
        }
    }

}
