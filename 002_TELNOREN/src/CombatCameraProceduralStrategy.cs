/*
 * Plays a choreographed camera move from animation curves. Activate creates a host GameObject at
 * the given pose, parents the camera under it while remembering the previous parent, and
 * subscribes to animation speed events so playback follows combat speed changes. CameraUpdate
 * advances a frame counter by time, speed, modifier and AnimationFramerate, and turns it into a
 * 0..1 progress against totalFrames. It then evaluates translation, Euler rotation and
 * field-of-view curves into this component's local transform and the camera. Deactivate
 * unsubscribes and restores the hierarchy, while OnExitMode only restores it.
 */
using UnityEngine;

public class CombatCameraProceduralStrategy : CombatCameraStrategy, IEventListener
{
    private GameObject _hostObject;
    private ChoreographyCamera _choreography;

	private float _animationSpeed;
	private float _animationSpeedModifier;

    private Transform _oldHostTransform;

    private bool _isActive;
    private float _currentFrame;
    private bool _isFirstFrame = true;

    public override CombatCameraStrategyKey Key
    {
        get { return CombatCameraStrategyKey.Procedural; }
    }

    public Transform HostTransform
    {
        get { return _hostObject != null ? _hostObject.transform : null; }
    }

    public ChoreographyCamera Choreography
    {
        get { return _choreography; }
    }

    public float currentFrame
    {
        get { return _currentFrame; }
        set { _currentFrame = value; }
    }

    public void Activate(ChoreographyCamera choreography,
        float animationSpeed, float animationSpeedModifier,
        Vector3 position, Quaternion rotation, int startFrame)
    {
        // Each call creates a new host object, which KillHostObject destroys.
        _hostObject = new GameObject();
        _hostObject.transform.position = position;
        _hostObject.transform.rotation = rotation;

		_animationSpeed = animationSpeed;
		_animationSpeedModifier = animationSpeedModifier;

        // Saved before reparenting so KillHostObject can put the camera back; the parent setter
        // keeps the camera's world pose.
        _oldHostTransform = _camera.transform.parent;
        _camera.transform.parent = _hostObject.transform;
        _choreography = choreography;
        _currentFrame = startFrame;
        _isActive = true;
        _isFirstFrame = true;

		EventManager em = RalveRen.Instance.GetEventManager();
		em.AddListener(this, BattleModel.CombatAnimationSpeedChangeEventName);
		em.AddListener(this, BattleModel.CombatAnimationSpeedApplyModifierEventName);
    }

    public override void OnEnterMode(object param)
    {
        _currentFrame = 0;
        _isFirstFrame = true;
    }

    void KillHostObject()
    {
        // Restores the parent when one was saved, or when the camera still sits under the host
        // while the saved parent is null. SetParent with true keeps the world pose. Both fields
        // are nulled afterwards, so a second call does nothing.
        if (_oldHostTransform != null || (_hostObject != null && _camera.transform.parent == _hostObject.transform))
        {
            _camera.transform.SetParent(_oldHostTransform, true);
            _oldHostTransform = null;
        }
        if (_hostObject != null)
        {
            Object.Destroy(_hostObject);
            _hostObject = null;
        }
    }

    public void Deactivate()
    {
		RalveRen.Instance.GetEventManager().DetachListener(this, BattleModel.CombatAnimationSpeedChangeEventName);
		RalveRen.Instance.GetEventManager().DetachListener(this, BattleModel.CombatAnimationSpeedApplyModifierEventName);

        KillHostObject();
        _isActive = false;
    }

	public bool HandleEvent(IEvent e)
	{
		string eventName = e.GetName();
		
		if (eventName == BattleModel.CombatAnimationSpeedChangeEventName)
		{
			// The event data must be a boxed float, since unboxing anything else throws
			// InvalidCastException.
			_animationSpeed = (float)e.GetData();
		}
		else if (eventName == BattleModel.CombatAnimationSpeedApplyModifierEventName)
		{
			_animationSpeedModifier = (float)e.GetData();
		}

		return false;
	}

    void OnCameraFinished()
    {
    }

	public override void OnExitMode()
    {
		OnCameraFinished();
		KillHostObject();
    }

    public override void CameraUpdate()
    {
        if (_choreography != null && _isActive)
        {
            float per = 0;
            // The first update evaluates the curves at progress 0 without advancing, even when
            // Activate set a nonzero startFrame.
            if (_isFirstFrame)
            {
                _isFirstFrame = false;
            }
            else
            {
                // At speed 1 and modifier 1 the counter grows by AnimationFramerate frames per
                // second; halving either one doubles the time to reach totalFrames.
                _currentFrame += Time.deltaTime * _animationSpeed * _animationSpeedModifier * CharacterAnimationController.AnimationFramerate;
                per = Mathf.Clamp01(_currentFrame / _choreography.totalFrames);
            }

            transform.localPosition = EvaluateVector3(_choreography.translateX, _choreography.translateY, _choreography.translateZ, per);
            transform.localRotation = EvaluateEulerAngles(_choreography.eulerRotateX, _choreography.eulerRotateY, _choreography.eulerRotateZ, per);
            _camera.CachedCamera.fieldOfView = _choreography.fov.Evaluate(per);

            // The counter is pinned at totalFrames, so later updates keep evaluating the final
            // pose at progress 1.
            if (_currentFrame >= _choreography.totalFrames)
            {
                _currentFrame = _choreography.totalFrames;
                OnCameraFinished();
            }
        }
    }

    /// <summary>
    /// The curve values are Euler angles in degrees.
    /// </summary>
    public static Quaternion EvaluateEulerAngles(AnimationCurve x, AnimationCurve y, AnimationCurve z, float percent)
    {
        float vx = x.Evaluate(percent);
        float vy = y.Evaluate(percent);
        float vz = z.Evaluate(percent);

        return Quaternion.Euler(vx, vy, vz);
    }

    public static Quaternion EvaluateQuaternion(AnimationCurve x, AnimationCurve y, AnimationCurve z, AnimationCurve w, float percent)
    {
        float vx = x.Evaluate(percent);
        float vy = y.Evaluate(percent);
        float vz = z.Evaluate(percent);
        float vw = w.Evaluate(percent);

        // Normalizes the four curve values to a unit quaternion, so they must not all be zero.
        float l = 1.0f / Mathf.Sqrt(vx * vx + vy * vy + vz * vz + vw * vw);

        return new Quaternion(vx * l, vy * l, vz * l, vw * l);
    }

    public static Vector3 EvaluateVector3(AnimationCurve x, AnimationCurve y, AnimationCurve z, float percent)
    {
        float vx = x.Evaluate(percent);
        float vy = y.Evaluate(percent);
        float vz = z.Evaluate(percent);

        return new Vector3(vx, vy, vz);
    }
}
