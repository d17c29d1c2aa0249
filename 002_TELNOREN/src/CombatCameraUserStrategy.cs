/*
 * Keeps the camera a clamped distance back along this transform's forward from a focus point that
 * pending deltas move, consuming the zoom and position deltas on each CameraUpdate.
 */
using UnityEngine;

public class CombatCameraUserStrategy : CombatCameraStrategy
{
    private Vector3 _positionDelta = (Vector3)new Vector2(0f, 0f);
    public int minZoomLevel = 1;
    public int maxZoomLevel = 100;
    private Vector3 _userPosition = Vector3.zero;
    private float mTimeSinceLastInput;
    public float idleTimeout = 3f;
    private float _zoomDelta;
    private Transform _anchor;
    private float _userZoom;

    public override CombatCameraStrategyKey Key => CombatCameraStrategyKey.User;

    public bool Idle { get; private set; }

    public override void OnEnterMode(object param)
    {
        // Zoom starts as the camera's distance to the anchor, and the focus point lies that far
        // ahead along this transform's forward.
        _userZoom = (_camera.CurrentPosition - _anchor.position).magnitude;
        _userPosition = _camera.CurrentPosition + transform.forward * _userZoom;
    }

    public override void OnExitMode()
    {
    }


    public override void CameraUpdate()
    {
        _userPosition += _positionDelta;
        // Zoom stays within [minZoomLevel, maxZoomLevel], e.g. 98 plus a delta of 5 becomes 100.
        _userZoom = Mathf.Clamp(_userZoom + _zoomDelta, minZoomLevel, maxZoomLevel);
        _camera.TargetPosition = _userPosition - transform.forward * _userZoom;
        
        _zoomDelta = 0.0f;
        _positionDelta.x = _positionDelta.y = _positionDelta.z = 0.0f;
    }

    protected void Start()
    {
        if (_anchor == null)
        {
            _anchor = GameObject.Find("CombatCentroid").transform;
        }
        Idle = true;
    }
    protected void Update()
    {
        if (Time.time - mTimeSinceLastInput > idleTimeout)
        {
            Idle = true;
        }
    }
}
