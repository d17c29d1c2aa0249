/*
 * Moves the camera to a node either instantly through Snap or over time through ZoomIn, then calls
 * a completion callback. ZoomIn stores the current pose and field of view with the target, and
 * each CameraUpdate smooth-steps position, forward and up between them, while field of view starts
 * changing only late in the move. When the duration has elapsed, updating stops and the callback
 * is cleared before it runs, so a callback that starts a new zoom keeps the new callback. Snap
 * cancels any running zoom.
 */
using System;
using UnityEngine;

public class CombatCameraZoomStrategy : CombatCameraStrategy
{
    private Vector3 _prevPosition;
    private Vector3 _prevForward;
    private Vector3 _prevUp;
    private float _prevFOV;

    private Vector3 _targetPosition;
    private Vector3 _targetForward;
    private Vector3 _targetUp;
    private float _targetFOV;

    private float _prevTime;
    private float _targetTime;

    private bool _isUpdating;
    private System.Action _doneDelegate;

    public float timeToZoomIn = 1f;

    public override CombatCameraStrategyKey Key => CombatCameraStrategyKey.Zoom;

    public override void OnEnterMode(object param)
    {
    }

    public override void OnExitMode()
    {
    }

    public void Snap(CombatCameraNode node, System.Action cb)
    {
        _isUpdating = false;
        Transform t = node.transform;

        _camera.TargetPosition = t.position;
        _camera.TargetForward = t.forward;
        _camera.TargetUp = t.up;
        _camera.TargetFoV = node.fov;
        _camera.CachedCamera.nearClipPlane = node.nearClipPlane;
        _camera.CachedCamera.farClipPlane = node.farClipPlane;

        System.Action cb2 = cb;
        // Any pending zoom callback is dropped; only the callback passed here runs, immediately.
        _doneDelegate = null;
        if (cb2 != null)
        {
            cb2();
        }
    }

    public void ZoomIn(CombatCameraNode node, System.Action cb)
    {
        _isUpdating = true;
        _doneDelegate = cb;

        _prevPosition = _camera.CurrentPosition;
        _prevForward = _camera.CurrentForward;
        _prevUp = _camera.CurrentUp;
        _prevFOV = GetComponent<Camera>().fieldOfView;
        _targetFOV = node.fov;

        Transform t = node.transform;
        _targetPosition = t.position;
        _targetForward = t.forward;
        _targetUp = t.up;

        _prevTime = Time.time;
        _targetTime = _prevTime + timeToZoomIn;

        // Clip planes change when the zoom starts, not when it ends.
        _camera.CachedCamera.nearClipPlane = node.nearClipPlane;
        _camera.CachedCamera.farClipPlane = node.farClipPlane;
    }

    public void ZoomIn(Vector3 pos, Vector3 forward, float fov, Action cb)
    {
        ZoomIn(pos, forward, fov, timeToZoomIn, cb);
    }

    public void ZoomIn(Vector3 pos, Vector3 forward, float fov, float time, Action cb)
    {
        _isUpdating = true;
        _doneDelegate = cb;

        _targetPosition = pos;
        _targetForward = forward;
        // This overload always targets world up and leaves the clip planes unchanged.
        _targetUp = Vector3.up;
        _targetFOV = fov;

        _prevPosition = _camera.CurrentPosition;
        _prevForward = _camera.CurrentForward;
        _prevUp = _camera.CurrentUp;
        _prevFOV = GetComponent<Camera>().fieldOfView;

        _prevTime = Time.time;
        _targetTime = _prevTime + time;
    }

    public override void CameraUpdate()
    {
        if (_isUpdating)
        {
            // E.g. a 1 s zoom started at t = 10 has normalizedLerp 0.5 at t = 10.5; SmoothStep
            // keeps 0.5 there and slows both ends.
            float normalizedLerp = Mathf.Clamp01((Time.time - _prevTime) / (_targetTime - _prevTime));
            float rateLerp = Mathf.SmoothStep(0f, 1f, normalizedLerp);
            _camera.TargetPosition = Vector3.Lerp(_prevPosition, _targetPosition, rateLerp);
            _camera.TargetForward = Vector3.Lerp(_prevForward, _targetForward, rateLerp);
            _camera.TargetUp = Vector3.Lerp(_prevUp, _targetUp, rateLerp);
            // Field of view holds until eased progress reaches 0.6, then lerps over the last 0.4:
            // at 0.8 it is halfway, since (0.8 - 0.6) * 2.5 = 0.5.
            if (rateLerp >= 0.6f)
                _camera.CachedCamera.fieldOfView = Mathf.Lerp(_prevFOV, _targetFOV, (rateLerp - 0.6f) * 2.5f); // Faked ease out
            if (normalizedLerp >= 1f)
            {
                _isUpdating = false;
                System.Action cb = _doneDelegate;
                _doneDelegate = null;
                if (cb != null)
                {
                    cb();
                }
            }
        }
    }
}
