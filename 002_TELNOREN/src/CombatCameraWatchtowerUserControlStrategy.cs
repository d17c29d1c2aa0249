/*
 * Moves the camera across the z = 0 plane, then offsets it back along this transform's forward by
 * a tracked zoom distance. A positive zoom delta lerps toward the CameraZoomOutPosition object, a
 * negative one lerps back toward the last panned position, and otherwise a position delta pans the
 * camera, more slowly the further it is zoomed out. Deltas are cleared after each CameraUpdate.
 * OnEnterMode needs Start to have run first, because it reads the anchor position that Start
 * caches.
 */
using UnityEngine;

public class CombatCameraWatchtowerUserControlStrategy : CombatCameraStrategy
{
    private Vector3 _positionDelta = (Vector3)new Vector2(0f, 0f);
    public int minZoomLevel = 1;
    public int maxZoomLevel = 100;
    private float mTimeSinceLastInput;
    public float idleTimeout = 3f;
    public Transform anchor;
    private float _zoomDelta;
    private Vector3 _lastUserPosition;
    private Transform _zoomOutTransform;
    public float movementScale = 3f;
    public float zoomScale = 3f;
    private float _zoomDistance;
    private Vector3 _anchorUpVector;
    private Vector3 _anchorPosition;

    public override CombatCameraStrategyKey Key => CombatCameraStrategyKey.WatchtowerUserControl;

    public bool Idle { get; private set; }

    public override void OnEnterMode(object param)
    {
        _lastUserPosition = _camera.CurrentPosition;
        Idle = false;
        mTimeSinceLastInput = Time.time;
        _zoomOutTransform = GameObject.Find("CameraZoomOutPosition").transform;

        // Initial zoom distance is the z gap between the anchor and the camera.
        _zoomDistance = Mathf.Abs(_anchorPosition.z - _camera.CurrentPosition.z);
    }

    public override void OnExitMode()
    {
        
    }

    public override void CameraUpdate()
    {
        Vector3 wantedPosition = _camera.CurrentPosition;

        Vector3 flatUserPosition = new Vector3(_camera.CurrentPosition.x, _camera.CurrentPosition.y, 0);

        bool hasPositionChanged = _positionDelta.sqrMagnitude > 0.001f;

        // zoom out
        if (_zoomDelta > 0f)
        {
            // Share of the remaining zoom-out range covered this frame; e.g. distance 40, max 100
            // and delta 6 give 0.1.
            float zoomOutNormalizedLerp = _zoomDelta / (maxZoomLevel - _zoomDistance);
            if (_zoomOutTransform != null)
            {
                wantedPosition = Vector3.Lerp(_camera.CurrentPosition, _zoomOutTransform.position, zoomOutNormalizedLerp);
                
            }
            _zoomDistance = Mathf.Clamp(_zoomDistance + _zoomDelta, minZoomLevel, maxZoomLevel);
        }
        // zoom in
        else if (_zoomDelta < 0f)
        {
            // Same idea toward the minimum: distance 21, min 1 and delta -4 move 4 / 20 = 0.2 of
            // the way back.
            float zoomInNormalizedLerp = Mathf.Abs(_zoomDelta) / (_zoomDistance - minZoomLevel);
            wantedPosition = Vector3.Lerp(_camera.CurrentPosition, _lastUserPosition, zoomInNormalizedLerp);
            _zoomDistance = Mathf.Clamp(_zoomDistance + _zoomDelta, minZoomLevel, maxZoomLevel);
        }
        else if (hasPositionChanged)
        {
            // Pan speed shrinks linearly with zoom: at distance 50.5 in a 1..100 range
            // nearpodPercent is 0.5, so movement is halved.
            float nearpodPercent = Mathf.Clamp01((_zoomDistance - minZoomLevel) / (maxZoomLevel - minZoomLevel));
            float farpodPercent = 1- nearpodPercent;
            wantedPosition = flatUserPosition + _positionDelta * farpodPercent * movementScale;
        }

        // set Z-position to 0 zoom distance is separately handled.

        wantedPosition = new Vector3(
            x: wantedPosition.x,
            y: wantedPosition.y,
            z: 0
        ) - transform.forward * _zoomDistance;

        _camera.TargetPosition = wantedPosition;
        if (hasPositionChanged)
        {
            // Only pans move the point that zooming in returns to.
            _lastUserPosition = wantedPosition;
        }
        _zoomDelta = 0.0f;
        _positionDelta.x = _positionDelta.y = _positionDelta.z = 0.0f;
    }

    protected void Start()
    {
        _anchorPosition = anchor.position;
        _anchorUpVector = anchor.up;
        Idle = true;
    }
    protected void Update()
    {
        if (Time.time - mTimeSinceLastInput > idleTimeout)
        {
            Idle = true;
        }
    }

    /// <summary>
    /// Casts a ray from the screen point onto the plane through the anchor with the anchor's up as
    /// normal, and returns the point at the hit distance.
    /// </summary>
    private Vector3 GetWorkingPlanePosition(Vector2 screenPos)
    {
        Plane workingPlane = new Plane(_anchorUpVector, _anchorPosition);
        float t = 0f;
        Ray ray = GetComponent<Camera>().ScreenPointToRay(screenPos);

        workingPlane.Raycast(ray, out t);

        Vector3 worldPosition = ray.origin + ray.direction * t;
        return worldPosition;
    }
}
