/*
 * Aims the camera at a point that drags push around and that settles back to a rest point once
 * dragging stops. The rest point is set on the first CameraUpdate after entering the mode, ahead
 * of the camera along its forward axis. Each frame, SmoothDamp moves the looked-at point toward
 * the current target, and TargetForward is then aimed at it.
 */
using UnityEngine;

public class CombatCameraDriftStrategy : CombatCameraStrategy
{
    public float driftTime = 1.0f;
    public float driftDistance = 5f;
    public Vector3 driftPower = Vector3.zero;
    public float driftSpeed;

    private Vector3 _startPosition = Vector3.zero;
    private Vector3 _currentPosition = Vector3.zero;
    private Vector3 _endPosition = Vector3.zero;
    private Vector3 _driftVelocity = Vector3.zero;

    private float _driftTimer;

    private bool _isFirstFrame;
    private bool _isDragging;

    public override CombatCameraStrategyKey Key
    {
        get { return CombatCameraStrategyKey.Drift; }
    }

    public override void OnEnterMode(object param)
    {
        _isFirstFrame = true;
        _isDragging = false;
        this.enabled = false;
    }

    public override void OnExitMode()
    {
        _isDragging = false;
    }

    protected virtual void OnDrag(Vector2 delta)
    {
        Vector3 dir = new Vector3(delta.x, delta.y, 0);
        // Scales the drag per axis by driftPower; z is always 0, so driftPower.z has no effect.
        // Drags accumulate along world x and y.
        dir.Scale(driftPower);
        PanCamera(dir);
        _isDragging = true;
    }

    protected virtual void OnDragEnd()
    {
        _isDragging = false;
    }

    void PanCamera(Vector3 dir)
    {
        _endPosition += dir;
    }

    public override void CameraUpdate()
    {
        if (_isFirstFrame)
        {
            _isFirstFrame = false;
            // The distance ahead is driftDistance squared, so 5 gives 25 units.
            _startPosition = _camera.CurrentPosition + _camera.transform.forward * driftDistance * driftDistance;
            _endPosition = _startPosition;
            _currentPosition = _startPosition;
            _driftTimer = 0;
        }

        float dt = Time.deltaTime;

        if (_isDragging)
        {
            _driftTimer = 0;
        }
        else
        {
            // While dragging, the timer is held at 0, so the first frame after release drives it
            // negative and sends the target back to the rest point at once. After that the reset
            // repeats every driftTime seconds.
            _driftTimer -= dt;

            if (_driftTimer < 0)
            {
                _driftTimer += driftTime;
                _endPosition = _startPosition;
            }
        }
        // driftSpeed is the SmoothDamp smoothing time in seconds, with no speed cap.
        _currentPosition = Vector3.SmoothDamp(_currentPosition, _endPosition, ref _driftVelocity, driftSpeed, float.PositiveInfinity, dt);
        
        Vector3 targetForward = Vector3.Normalize(_currentPosition - _camera.CurrentPosition);
        _camera.TargetForward = targetForward;
    }


}
