/*
 * Drives a Unity Animator for a character by mapping AnimationAction values to base-layer state
 * hashes, then playing, cross-fading or queueing those states. Each Update pushes playback speed,
 * movement speed and the dead flag into the Animator. It compares the current and next state
 * hashes with those from the last frame and raises the transition-complete, transition-begin and
 * per-frame update callbacks. Queued cross-fades are started by an update listener registered in
 * Start, one each time the current state nears its end. Load must find an Animator before Update
 * does anything. GetBoneTransform resolves names through humanoid bones first and then a
 * child-name search, caching both.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterAnimationController : MonoBehaviour, ISkeletalAnimationController
{
	/// <summary>
	/// Frames per second used by ForceActionWithFrame to turn a frame number into normalized time.
	/// </summary>
	public static readonly float AnimationFramerate = 30;

	/// <summary>
	/// Indexed by the integer value of AnimationAction. Entry 0 holds 0, so the first enum member
	/// has no state and any unknown hash maps back to it.
	/// </summary>
	private static int[] _ActionToHash;

	public Animator anim;

	private float _movementSpeed;

	private bool _isDead;

	/// <summary>
	/// Damp time passed to Animator.SetFloat, which smooths changes to the movement speed
	/// parameter.
	/// </summary>
	public float _movementDampTime;

	/// <summary>
	/// Cross-fades waiting to start; the listener made in Start drains them one at a time.
	/// </summary>
	private Queue<CrossFade> _crossFadeQueue = new Queue<CrossFade>();

	/// <summary>
	/// Together with the duration below, this defines the window in which CrossFadeInProgress is
	/// true. CancelCurrentAction zeroes both.
	/// </summary>
	private float _currentCrossfadeStartedAt;

	private float _currentCrossfadeDuration;

	private float _animationSpeed = 1f;

	private bool _isLoaded;

	/// <summary>
	/// Hashes seen on the last Update, compared each frame to detect state changes.
	/// </summary>
	private int _prevStateHash;

	private int _nextStateHash;

	private AnimationAction _currentAction;

	private OnAnimationTransitionComplete _onTransitionComplete;

	private OnAnimationUpdate _onAnimationUpdate;

	private OnAnimationTransitionBegin _onTransitionBegin;

	private OnAnimationUpdate _animUpdate;

	/// <summary>
	/// Static, so it is shared by all instances. It holds only names that parsed successfully as
	/// HumanBodyBones.
	/// </summary>
	private static Dictionary<string, HumanBodyBones> _boneNameCache;

	/// <summary>
	/// Per-instance cache of child transforms found by name, cleared in OnDestroy.
	/// </summary>
	private Dictionary<string, Transform> _nodeCache = new Dictionary<string, Transform>();

	public Transform Head { get; private set; }

	public Transform LeftHand { get; private set; }

	public Transform RightHand { get; private set; }

	public Transform LeftFoot { get; private set; }

	public Transform RightFoot { get; private set; }

	public Transform Chest { get; private set; }

	static CharacterAnimationController()
	{
		AnimationFramerate = 30f;
		_boneNameCache = new Dictionary<string, HumanBodyBones>();
		string[] names = System.Enum.GetNames(typeof(AnimationAction));
		CharacterAnimationController._ActionToHash = new int[names.Length];
		// Lookups index this array with (int)action, so they rely on enum values running 0 to n−1
		// in declaration order. Each state hash is built from "Base Layer." plus the enum name.
		CharacterAnimationController._ActionToHash[0] = 0;
		for (int i = 1; i < names.Length; i++)
		{
			CharacterAnimationController._ActionToHash[i] = Animator.StringToHash("Base Layer." + names[i]);
		}
	}

	protected void Start()
	{
		// The null check keeps the listener from being added twice.
		if (this._animUpdate == null)
		{
			// Runs every frame. Once the current state reaches 0.99 normalized time and neither a
			// cross-fade window nor an Animator transition is active, it starts the next queued
			// cross-fade. Null entries are dequeued and skipped.
			this._animUpdate = (AnimationAction action, float normalizedTime) => {
				if (normalizedTime >= 0.99f && _crossFadeQueue.Count > 0 && !IsTransitioningAnimations())
				{
					CrossFade action1 = _crossFadeQueue.Dequeue();
					if (action1 != null)
					{
						TriggerAction(action1);
					}
				}
			};
			AddAnimationUpdateListener(this._animUpdate);
		}
	}

	public void Load()
	{
		// Loading happens once; later calls return at once.
		if (this._isLoaded)
		{
			return;
		}
		if (this.anim == null)
		{
			this.anim = base.GetComponentInChildren<Animator>();
		}
		// With no Animator found, the object stays unloaded, so later calls such as
		// GetBoneTransform try again.
		if (this.anim == null)
		{
			return;
		}
		this._isLoaded = true;
		// On non-humanoid rigs these bone properties stay null.
		if (this.anim.isHuman)
		{
			this.Head = this.anim.GetBoneTransform(HumanBodyBones.Head);
			this.LeftHand = this.anim.GetBoneTransform(HumanBodyBones.LeftHand);
			this.RightHand = this.anim.GetBoneTransform(HumanBodyBones.RightHand);
			this.LeftFoot = this.anim.GetBoneTransform(HumanBodyBones.LeftFoot);
			this.RightFoot = this.anim.GetBoneTransform(HumanBodyBones.RightFoot);
			this.Chest = this.anim.GetBoneTransform(HumanBodyBones.Chest);
		}
		this.anim.logWarnings = false;
		this._isDead = false;
	}

	protected void OnDestroy()
	{
		this._nodeCache.Clear();
		this._isLoaded = false;
		if (this._animUpdate != null)
		{
			RemoveAnimationUpdateListener(this._animUpdate);
			this._animUpdate = null;
		}
		this._onTransitionComplete = null;
		this._onAnimationUpdate = null;
		this._onTransitionBegin = null;
	}

	public void AddAnimationTransitionCompleteListener(OnAnimationTransitionComplete complete)
	{
		this._onTransitionComplete += complete;
	}

	public void AddAnimationUpdateListener(OnAnimationUpdate update)
	{
		this._onAnimationUpdate += update;
	}

	public void AddAnimationTransitionBeginListener(OnAnimationTransitionBegin begin)
	{
		this._onTransitionBegin += begin;
	}

	public void RemoveAnimationTransitionCompleteListener(OnAnimationTransitionComplete complete)
	{
		this._onTransitionComplete -= complete;
	}

	public void RemoveAnimationUpdateListener(OnAnimationUpdate update)
	{
		this._onAnimationUpdate -= update;
	}

	public void RemoveAnimationTransitionBeginListener(OnAnimationTransitionBegin begin)
	{
		this._onTransitionBegin -= begin;
	}

	protected void Update()
	{
		if (!this._isLoaded || this.anim == null || this.anim.layerCount == 0)
		{
			return;
		}
		// Speed is reapplied every frame, so SetAnimationSpeed takes effect on the next Update.
		this.anim.speed = this._animationSpeed;
		float time = Time.deltaTime;
		this.anim.SetFloat(AnimationHashes.MovementSpeed, this._movementSpeed, this._movementDampTime, time);
		this.anim.SetBool(AnimationHashes.IsDead, this._isDead);
		AnimatorStateInfo lastStateInfo = this.anim.GetCurrentAnimatorStateInfo(AnimationHashes.BaseLayer);
		int newStateHash = lastStateInfo.fullPathHash;
		if (newStateHash != this._prevStateHash)
		{
			// IndexOf returns -1 for a hash not in the table, and Max clamps that to 0. Unknown
			// states are therefore reported as enum value 0.
			int lastState = Mathf.Max(System.Array.IndexOf(CharacterAnimationController._ActionToHash, this._prevStateHash), 0);
			int newState = Mathf.Max(System.Array.IndexOf(CharacterAnimationController._ActionToHash, newStateHash), 0);
			this._currentAction = (AnimationAction)newState;
			if (this._onTransitionComplete != null)
			{
				this._onTransitionComplete((AnimationAction)lastState, (AnimationAction)newState);
			}
			this._prevStateHash = newStateHash;
		}
		AnimatorStateInfo nextInfo = this.anim.GetNextAnimatorStateInfo(AnimationHashes.BaseLayer);
		int nextHash = nextInfo.fullPathHash;
		if (nextHash != this._nextStateHash)
		{
			// A next hash of 0 means no transition is running. The change is recorded without
			// raising the begin callback.
			if (nextHash != 0)
			{
				int nextState = Mathf.Max(System.Array.IndexOf(CharacterAnimationController._ActionToHash, nextHash), 0);
				if (this._onTransitionBegin != null)
				{
					this._onTransitionBegin(this._currentAction, (AnimationAction)nextState);
				}
			}
			this._nextStateHash = nextHash;
		}
		if (this._onAnimationUpdate != null)
		{
			// Listeners receive the current state's normalized time, not the next state's.
			this._onAnimationUpdate(this._currentAction, lastStateInfo.normalizedTime);
		}
	}

	protected void FixedUpdate()
	{
		if (!this._isLoaded || this.anim == null)
		{
			return;
		}
	}

	private void SetMovementSpeed(float speed)
	{
		// Values below 1e-5, including negative ones, become 0. For example, -0.5 gives 0.
		this._movementSpeed = ((!(speed < 1E-05f)) ? speed : 0f);
	}

	public void SetAnimationSpeed(float speed)
	{
		this._animationSpeed = speed;
		// One value sets both the Animator playback speed and the movement speed parameter.
		this.SetMovementSpeed(speed);
	}

	public void ClearActionQueue()
	{
		this._crossFadeQueue.Clear();
	}

	public Transform GetBoneTransform(string boneName)
	{
		Transform boneTransform = null;
		// Lazy load, so callers can ask for bones before Start or Load has run.
		if (!_isLoaded)
		{
			Load();
		}
		if (this.anim != null && !string.IsNullOrEmpty(boneName))
		{
			if (this.anim.isHuman)
			{
				bool found = false;
				HumanBodyBones bone = HumanBodyBones.Chest;
				// A cache hit skips Enum.Parse. Parsing ignores case; a failure is swallowed and
				// the name falls through to the child search. Failed names are not cached, so they
				// are parsed again on every call.
				if (!_boneNameCache.TryGetValue(boneName, out bone))
				{
					try
					{
						bone = (HumanBodyBones)((int)System.Enum.Parse(typeof(HumanBodyBones), boneName, true));
						_boneNameCache.Add(boneName, bone);
						found = true;
					}
					catch (System.Exception)
					{
					}
				}
				else
				{
					found = true;
				}
				if (found)
				{
					// This can be null if the rig lacks the bone, which sends the lookup on to the
					// child search.
					boneTransform = this.anim.GetBoneTransform(bone);
				}
			}
			// The node cache is consulted only when the humanoid lookup gave nothing.
			if (boneTransform == null && !this._nodeCache.TryGetValue(boneName, out boneTransform))
			{
				Transform targetNode = null;
				// Depth-first search that checks the root itself first. The first matching name
				// wins.
				FindChildRecursive(boneName, base.transform, ref targetNode);
				if (targetNode != null)
				{
					this._nodeCache.Add(boneName, targetNode);
					boneTransform = targetNode;
				}
			}
		}
		// Never returns null; when nothing matches, the character's own transform is returned.
		return boneTransform ?? base.transform;
	}

	private static bool FindChildRecursive(string name, Transform root, ref Transform t)
	{
		if (root.name == name)
		{
			t = root;
			return true;
		}
		int childCount = root.childCount;
		for (int i = 0; i < childCount; i++)
		{
			Transform node = root.GetChild(i);
			if (FindChildRecursive(name, node, ref t))
			{
				return true;
			}
		}
		return false;
	}

	public bool IsTransitioningAnimations()
	{
		// True during either the cross-fade window kept here or an Animator transition on the base
		// layer.
		return this.CrossFadeInProgress || (this.anim != null && this.anim.IsInTransition(AnimationHashes.BaseLayer));
	}

	public void TriggerAction(CrossFade action)
	{
		if (this.anim == null || this.anim.layerCount == 0)
		{
			return;
		}
		ForceCrossFade(action);
	}

	public void CancelCurrentAction()
	{
		// Zeroing the window makes CrossFadeInProgress false at once; the Animator itself is not
		// stopped.
		this._currentCrossfadeStartedAt = 0f;
		this._currentCrossfadeDuration = 0f;
	}

	public bool CrossFadeInProgress
	{
		get
		{
			// Example: a fade started at 10.0 with duration 0.25 reports true until Time.time
			// passes 10.25.
			return this._currentCrossfadeStartedAt + this._currentCrossfadeDuration > Time.time;
		}
	}

	public void TriggerAction(string action)
	{
		// Parsing is case-sensitive and throws for names that are not AnimationAction members.
		AnimationAction animAction = (AnimationAction)((int)(System.Enum.Parse(typeof(AnimationAction), action, false)));
		// Starts at once, unlike QueueAction, which waits for the current state to end.
		TriggerAction(new CrossFade(animAction));
	}

	public void QueueActions(params CrossFade[] actions)
	{
		if (actions != null)
		{
			for (int i = 0; i < actions.Length; i++)
			{
				QueueAction(actions[i]);
			}
		}
	}

	public void QueueAction(AnimationAction action)
	{
		this._crossFadeQueue.Enqueue(new CrossFade(action));
	}

	public void QueueAction(CrossFade action)
	{
		this._crossFadeQueue.Enqueue(action);
	}

	public void QueueAction(string action)
	{
		AnimationAction animAction = (AnimationAction)((int)(System.Enum.Parse(typeof(AnimationAction), action, false)));
		QueueAction(animAction);
	}

	public void ForceActionWithNormalizedTime(AnimationAction action, float time)
	{
		if (this.anim == null || this.anim.layerCount == 0)
		{
			return;
		}
		// Cancelling and clearing first stops queued cross-fades from following the forced state.
		CancelCurrentAction();
		ClearActionQueue();
		this.anim.Play(CharacterAnimationController._ActionToHash[(int)action], AnimationHashes.BaseLayer, time);
	}

	public void ForceActionWithFrame(AnimationAction action, int frame)
	{
		if (this.anim == null || this.anim.layerCount == 0)
		{
			return;
		}
		CancelCurrentAction();
		ClearActionQueue();
		// The state is played from the start first, and the clip length is then read from the
		// current clip info.
		this.anim.Play(CharacterAnimationController._ActionToHash[(int)action], AnimationHashes.BaseLayer, 0f);
		AnimatorClipInfo[] info = this.anim.GetCurrentAnimatorClipInfo(AnimationHashes.BaseLayer);
		if (info != null && info.Length > 0)
		{
			// Example: frame 15 of a 2-second clip gives 15 / (2 × 30) = 0.25.
			float normalizedTime = (float)frame / (info[0].clip.length * CharacterAnimationController.AnimationFramerate);
			this.anim.Play(CharacterAnimationController._ActionToHash[(int)action], AnimationHashes.BaseLayer, normalizedTime);
		}
	}

	public void ForceAction(AnimationAction action)
	{
		ForceActionWithNormalizedTime(action, 0f);
	}

	public void ForceAction(string action)
	{
		AnimationAction animAction = (AnimationAction)((int)(System.Enum.Parse(typeof(AnimationAction), action, false)));
		ForceAction(animAction);
	}

	public void ForceCrossFade(CrossFade action)
	{
		if (this.anim == null || this.anim.layerCount == 0)
		{
			return;
		}
		int index = (int)action.action;
		// Recording the start time and duration makes IsTransitioningAnimations true for the
		// fade's length, which holds back the queue.
		this._currentCrossfadeStartedAt = Time.time;
		this._currentCrossfadeDuration = action.fadeDuration;
		this.anim.CrossFade(CharacterAnimationController._ActionToHash[index], action.fadeDuration, AnimationHashes.BaseLayer);
	}

	public delegate void OnAnimationTransitionComplete(AnimationAction from, AnimationAction to);

	public delegate void OnAnimationUpdate(AnimationAction state, float normalizedTime);

	public delegate void OnAnimationTransitionBegin(AnimationAction current, AnimationAction next);
}
