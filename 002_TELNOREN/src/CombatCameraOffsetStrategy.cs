/*
 * Shifts the camera image off-center by writing the x and y entries of the projection matrix's
 * third column, either at once or linearly over a duration. OffsetCamera takes the current shift
 * as the start and the requested one as the end. CameraUpdate blends between them by elapsed time
 * and fires a one-shot callback on arrival, and leaving the mode resets the projection matrix.
 */
using UnityEngine;

public class CombatCameraOffsetStrategy : CombatCameraStrategy
{
    public delegate void OnDoneDelegate();

    public Vector2 centerOffset = new Vector2();
    Vector2 _startOffset = Vector2.zero;
    Vector2 _endOffset = Vector2.zero;

    bool _isUpdating = false;
    float _prevTime = 0;
    float _targetTime = 0;

    OnDoneDelegate _doneDelegate = null;

	public override CombatCameraStrategyKey Key
	{
		get { return CombatCameraStrategyKey.Offset; }
	}

    public override void CameraUpdate()
    {
        if(_isUpdating)
        {
                    // Linear progress: with a 2 s duration, 0.5 s after the start it is 0.25 and
                    // the offset is a quarter of the way to the end.
                    float per = Mathf.Clamp01((Time.time - _prevTime) / (_targetTime-_prevTime));
        float easePer = per;
        Vector2 offset = Vector2.Lerp(_startOffset, _endOffset, easePer);
        SetCameraOffset(offset);

        if (easePer >= 1.0f)
            {
            _isUpdating = false;
            // The callback is cleared before it runs, so a callback that calls OffsetCamera again
            // keeps its new callback.
            OnDoneDelegate cachedDone = _doneDelegate;
            _doneDelegate = null;
            if (cachedDone != null) {
                cachedDone();
            }
            }
        }
     }

	public override void OnEnterMode(object param)
        {
        }

	public override void OnExitMode()
        {
        _camera.CachedCamera.ResetProjectionMatrix();
    }
    void SetCameraOffset(Vector2 offset)
    {
        // m02 and m12 shift the projected image horizontally and vertically without moving the
        // camera.
        Matrix4x4 projMatrix = _camera.CachedCamera.projectionMatrix;
        projMatrix.m02 = offset.x;
        projMatrix.m12 = offset.y;
        _camera.CachedCamera.projectionMatrix = projMatrix;
    }

    Vector2 GetCameraOffset()
    {
        Matrix4x4 projMatrix = _camera.CachedCamera.projectionMatrix;
        Vector2 off = new Vector2(projMatrix.m02, projMatrix.m12);
        return off;
    }

    public void OffsetCamera(Vector2 offset, float duration, OnDoneDelegate done = null)
    {
        _doneDelegate = done;
        _startOffset = GetCameraOffset();
        _endOffset = offset;

        _prevTime = Time.time;
        _targetTime = _prevTime + duration;
        _isUpdating = true;
    }
   
    /// <summary>
    /// Cancels a running tween and drops its pending callback without calling it, then invokes only
    /// the callback passed here.
    /// </summary>
    public void SnapOffsetCamera(Vector2 offset, OnDoneDelegate done = null)
    {
        _doneDelegate = null;
        _isUpdating = false;
        SetCameraOffset(offset);
        if (done != null) {
            done();
        }
    }
}
