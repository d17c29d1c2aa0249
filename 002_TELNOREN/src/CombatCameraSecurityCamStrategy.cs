/*
 * Lets drag input turn the camera's forward away from where it pointed at Start, then eases it
 * back after a pause. OnDrag adds a screen-normalized offset to _panDist, clamped to [-1, 1] per
 * axis, and sets _isPanning. CameraUpdate scales that offset by MaxLook into a wanted forward and
 * eases TargetForward toward it. After RestoreDelay seconds without drags, the wanted forward
 * returns to the original over one second while OnDistUpdate reports the shrinking offset.
 * CameraUpdate clears _isPanning every frame, so panning lasts only while drag events keep
 * arriving.
 */
using UnityEngine;

public class CombatCameraSecurityCamStrategy : CombatCameraStrategy
{
    public CombatCameraSecurityCamStrategy.SecurityCamUpdate OnDistUpdate;
    private Vector3 _wantedDest;
    private Vector3 _originalForward;
    private bool _isActive;
    private bool _isPanning;
    private bool _isSetup;
    private Vector3 _lookDir;
    private Vector3 _panDist;
    private float _restoreTime;
    public Vector3 MaxLook;
    private Vector3 _restoreFrom;
    public float RestoreSpeed = 1f;
    public float TrackSpeed = 1f;
    public float RestoreDelay = 5f;
    /// <summary>
    /// Half the screen size from Start; a drag across half the screen moves _panDist by 1.
    /// </summary>
    private Vector2 _halfDim;

    public override CombatCameraStrategyKey Key => CombatCameraStrategyKey.WatchtowerSecurityCam;

    public override void OnEnterMode(object param)
    {
        _isActive = true;
    }

    protected void Start()
    {
        _originalForward = _camera.CachedCamera.transform.forward;
        _wantedDest = _originalForward;
        _restoreFrom = _originalForward;
        _panDist = Vector3.zero;
        _isSetup = true;
        _halfDim = new Vector2(NGUITools.screenSize.x, NGUITools.screenSize.y) * 0.5f;
    }

    public override void OnExitMode()
    {
        _wantedDest = _originalForward;
        _restoreFrom = _originalForward;
        _panDist = Vector3.zero;
        _isActive = false;
    }

    public override void CameraUpdate()
    {
        if (_isSetup && _isActive)
        {
            if (_isPanning)
            {
                _wantedDest = _originalForward + new Vector3(MaxLook.x * _panDist.x, MaxLook.y * -_panDist.y, MaxLook.z * _panDist.z);
                // Restarts the restore clock and records the current forward, so a later restore
                // begins where panning left off.
                _restoreTime = Time.time;
                _restoreFrom = _camera.CurrentForward;
            }
            else if (Time.time > (_restoreTime + RestoreDelay))
            {
                // slowly return us back to middle.
                float normLerp = Mathf.Clamp((Time.time - (_restoreTime + RestoreDelay)), 0.0f, 1f);
                // normLerp rises from 0 to 1 over the first second past the delay; 0.5 s past it
                // puts the forward halfway back to the original.
                _wantedDest = Vector3.Lerp(_restoreFrom, _originalForward, normLerp);

                if (OnDistUpdate != null)
                {
                    OnDistUpdate((float)((double)_panDist.x * (1.0 - (double)normLerp)), (float)((double)_panDist.y * (1.0 - (double)normLerp)));
                }
                if (normLerp >= 1f)
                    _panDist = Vector3.zero;
            }
            // Eases each component from the current forward toward the wanted one by a step that
            // grows with frame time and TrackSpeed.
            float t = Time.deltaTime * TrackSpeed;
            Vector3 targetForward = _camera.CurrentForward;
            _camera.TargetForward = new Vector3((float)Quad.EaseOut((double)t, (double)targetForward.x, (double)(_wantedDest.x - targetForward.x)),
                                                (float)Quad.EaseOut((double)t, (double)targetForward.y, (double)(_wantedDest.y - targetForward.y)),
                                                (float)Quad.EaseOut((double)t, (double)targetForward.z, (double)(_wantedDest.z - targetForward.z)));
            _camera.TargetUp = Vector3.up;
        }
        _isPanning = false;
    }

    protected virtual void OnDrag(Vector2 delta)
    {
        if (!_isActive)
            return;
        _isPanning = true;
        // A 100-pixel horizontal drag on a 1920-wide screen adds 100 / 960, about 0.104, to x
        // before clamping.
        Vector3 panDist = _panDist + new Vector3(delta.x / _halfDim.x, delta.y / _halfDim.y, 0.0f);
        _panDist = new Vector3(Mathf.Clamp(panDist.x, -1f, 1f), Mathf.Clamp(panDist.y, -1f, 1f));
    }

    protected virtual void OnDragEnd()
    {
        if (!_isActive)
            return;
        _isPanning = false;
    }

    public delegate void SecurityCamUpdate(float x, float y);
}
