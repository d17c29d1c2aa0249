/*
 * Defines how an effect is anchored and a base component that runs an effect's lifetime. Awake
 * ensures a ParticleSystem exists and hides the whole object tree. StartEffect places and reveals
 * the effect, registers for the scene-stop event and broadcasts OnEffectStarted. Update then
 * drains life, scaled by playback rate, until IsDead. OnDeath spawns the follow-up effects and
 * invokes completionCallback. OnDestroy releases the asset handles and broadcasts
 * OnEffectDestroyed. Subclasses hook in through the empty virtual methods.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Used by StartEffect. Targeted and Connected types parent the effect to an attachment, World
/// types use the given position, and Ground types use it with y replaced by GroundPosition.y.
/// </summary>
public enum VFXType
{
	TargetedStart,
	TargetedEnd,
	WorldStart,
	WorldEnd,
	GroundStart,
	GroundEnd,
	ConnectedStartToEnd,
	ConnectedEndToStart,
}

public class VFXBase : MonoBehaviour, IEventListener
{
	public bool destroyWhenDead = true;
	public bool fadeOutWhenDead;
	public float life = 1f;
	public VFXType type = VFXType.TargetedEnd;
	public bool isLooping;
	private int _maxParticles = 1000;

	// Will be Ground position if Type is Ground
	public static Vector3 GroundPosition = Vector3.zero;

	public string[] breakIntoVFXPrefabs;

	[NonSerialized]
	public AssetHandle<GameObject> assetHandle;
	[NonSerialized]
	public AssetHandle<UnityEngine.Object> bundleAssetHandle;

	/// <summary>
	/// Value of life at Awake, exposed as Duration. Counting down, HandleEvent and EndEffect
	/// overwrite life itself.
	/// </summary>
	private float _startingLife;
	private bool _hasStarted;
	private ParticleSystem _mainParticleSystem;
	private Transform _startAttatchment;
	private Transform _endAttatchment;
	private Vector3 _startPosition = Vector3.zero;
	private Vector3 _endPosition = Vector3.zero;
	private List<AssetHandle<GameObject>> _breakIntoVFXPrefabsHandles;

	public float PlaybackRate = 1f;
	public float PlaybackRateModifier = 1f;

	public Action<VFXBase> completionCallback;

	// Use this for initialization
	protected void Awake()
	{
		_startingLife = life;

		_mainParticleSystem = gameObject.GetComponent<ParticleSystem>();

		// We don't (haven't) pooled the VFX gameobject. We therefore "fake" a main particle system if there is none (decals only)
		// This is so we can consistently do things like playback rate, etc
		// a better way is keeping a list of particles on Awake, but we can live with this for now.
		if (_mainParticleSystem == null)
		{
			_mainParticleSystem = gameObject.AddComponent<ParticleSystem>();
			ParticleSystem.EmissionModule emissionModule = _mainParticleSystem.emission;
			emissionModule.enabled = false;
		}

		// Deactivating the root also stops Update from running until StartEffect activates the
		// tree.
		SetActiveRecursive(gameObject, false);

		UpdatePlaybackRateHelper(true);

		OnAwake();
	}

	// Use this for initialization
	protected void Start()
	{
		OnStart();
	}

	protected void OnDestroy()
	{
		Detatch();
		OnDestroyEffect();

		if (assetHandle != null)
		{
			assetHandle.Release();
			assetHandle = null;
		}

		if (bundleAssetHandle != null)
		{
			bundleAssetHandle.Release();
			bundleAssetHandle = null;
		}

		BroadcastMessage("OnEffectDestroyed", SendMessageOptions.DontRequireReceiver);
	}

	public void SetAttactmentPoints(Transform start = null, Transform end = null)
	{
		_startAttatchment = start;
		_endAttatchment = end;
	}

	public bool HandleEvent(IEvent evt)
	{
		if (evt.GetName() == PhaseScenePlay.SceneStopEventName)
		{
			// Negative life makes IsDead true at once and forces destruction without a fade.
			life = -1f;
			destroyWhenDead = true;
			fadeOutWhenDead = false;
		}

		return false;
	}

	public void StartEffect(Vector3 startPos = default(Vector3), Vector3 endPos = default(Vector3))
	{
		// StartEffect runs only once until EndEffect clears the flag.
		if (_hasStarted == false)
		{
			EventManager eventManager = RalveRen.Instance.GetEventManager();
			eventManager.AddListener(this, PhaseScenePlay.SceneStopEventName);

			_hasStarted = true;

			Transform xform = transform;
			// Detaching first puts World and Ground placement in world space. A Targeted type with
			// a null attachment stays at the root, so its zero local position is the world origin.
			xform.parent = null;
			_startPosition = startPos;
			_endPosition = endPos;

			switch (type)
			{
				case VFXType.TargetedStart:
				case VFXType.ConnectedStartToEnd:
					xform.parent = _startAttatchment;
					xform.localPosition = Vector3.zero;
					break;
				case VFXType.TargetedEnd:
				case VFXType.ConnectedEndToStart:
					xform.parent = _endAttatchment;
					xform.localPosition = Vector3.zero;
					break;
				case VFXType.WorldStart:
					xform.position = startPos;
					break;
				case VFXType.WorldEnd:
					xform.position = endPos;
					break;
				case VFXType.GroundStart:
					_startPosition = startPos;
					// Example: startPos (3, 5, 2) with GroundPosition.y 0 places the effect at (3,
					// 0, 2), and StartPosition reports that grounded point.
					_startPosition.y = GroundPosition.y;
					xform.position = _startPosition;
					break;
				case VFXType.GroundEnd:
					_endPosition = endPos;
					_endPosition.y = GroundPosition.y;
					xform.position = _endPosition;
					break;
			}

			// Rotation and scale are reset relative to the new parent, so a scaled attachment
			// still scales the effect.
			xform.localRotation = Quaternion.identity;
			xform.localScale = Vector3.one;

			SetActiveRecursive(gameObject, true);

			OnStartEffect(startPos, endPos);

			// Applied again after activation, because GetComponentsInChildren without
			// includeInactive skips inactive objects. Child systems enabled in OnStartEffect are
			// included too.
			UpdatePlaybackRateHelper(true);

			// Reaches SFXBase components on this object and its children, which pick their sound
			// placement from this effect.
			BroadcastMessage("OnEffectStarted", this, SendMessageOptions.DontRequireReceiver);
		}
	}

	public void OverrideParticleSystemColor(Color color)
	{
		// Only particle systems in active objects are found, so calling this before StartEffect
		// changes none of them.
		ParticleSystem[] ps = gameObject.GetComponentsInChildren<ParticleSystem>();
		if (ps != null)
		{
			for (int i = 0; i < ps.Length; ++i)
			{
				ps[i].startColor = color;
			}
		}
	}

	/// <summary>
	/// Only stores the values. The rates apply at the next UpdatePlaybackRateHelper call, and the
	/// particle limit only in Awake or StartEffect.
	/// </summary>
	public void SetMaxParticlesAndRate(int maxParticles, float playbackRate, float playbackRateModifier)
	{
		_maxParticles = maxParticles;
		PlaybackRate = playbackRate;
		PlaybackRateModifier = playbackRateModifier;
	}

	// VFX Manager friends
	public void UpdatePlaybackRate(float playbackRate)
	{
		PlaybackRate = playbackRate;

		UpdatePlaybackRateHelper(false);
	}

	public void UpdatePlaybackRateModifier(float playbackRateModifier)
	{
		PlaybackRateModifier = playbackRateModifier;
		UpdatePlaybackRateHelper(false);
	}

	public float Duration { get { return _startingLife; } }
	public bool HasStarted { get { return _hasStarted; } }
	/// <summary>
	/// Example: life 1 drained at a rate of 2 reaches zero after 0.5 seconds. Epsilon makes a life
	/// of exactly zero count as dead.
	/// </summary>
	public bool IsDead { get { return life < Mathf.Epsilon; } }
	public ParticleSystem MainParticleSystem { get { return _mainParticleSystem; } }
	public Transform StartAttachment { get { return _startAttatchment; } }
	public Transform EndAttachment { get { return _endAttatchment; } }
	public Vector3 StartPosition { get { return _startPosition; } }
	public Vector3 EndPosition { get { return _endPosition; } }
	/// <summary>
	/// Example: PlaybackRate 1 with modifier 0.5 gives 0.5, halving both particle speed and the
	/// drain on life.
	/// </summary>
	public float CalculatedPlayBackRate { get { return PlaybackRate * PlaybackRateModifier; } }

	private static void SetActiveRecursive(GameObject go, bool active)
	{
		go.SetActive(active);

		Transform xform = go.transform;
		for (int iChild = 0, cnt =  xform.childCount; iChild < cnt; ++iChild)
		{
			SetActiveRecursive(xform.GetChild(iChild).gameObject, active);
		}
	}

	private void Detatch()
	{
		// remove the listener
		if (this != null)
		{
			RalveRen app = RalveRen.Instance;
			if (app != null)
			{
				EventManager eventManager = app.GetEventManager();
				if (eventManager != null)
				{
					eventManager.DetachListener(this, PhaseScenePlay.SceneStopEventName);
				}
			}
		}
	}

	public void OnDeath()
	{
		Detatch();

		// Each listed asset name spawns a new effect, anchored to this effect's attachments by
		// OnVFXLoaded.
		if (breakIntoVFXPrefabs != null && breakIntoVFXPrefabs.Length > 0)
		{
			VFXManager vfxMgr = RalveRen.Instance.GetVFXManager();

			foreach (string vfxAssetName in breakIntoVFXPrefabs)
			{
				vfxMgr.CreateEffect<VFXBase>(vfxAssetName, OnVFXLoaded);
			}
		}

		if (completionCallback != null)
		{
			completionCallback.Invoke(this);
		}
	}

	protected void OnAssetLoaded()
	{
		if (breakIntoVFXPrefabs != null && breakIntoVFXPrefabs.Length > 0)
		{
			// Stores a handle for each follow-up prefab as it loads, and OnAssetUnloaded releases
			// them.
			_breakIntoVFXPrefabsHandles = new List<AssetHandle<GameObject>>(breakIntoVFXPrefabs.Length);

			foreach (string vfxAssetName in breakIntoVFXPrefabs)
			{
				RalveRen.Instance.GetAssetManager().LoadAssetAsync<GameObject>(vfxAssetName, (AssetHandle<GameObject> handle, object param) =>
				{
					// The load can finish after destruction or after OnAssetUnloaded has nulled
					// the list; the handle is then not stored.
					if (this != null && _breakIntoVFXPrefabsHandles != null)
					{
						_breakIntoVFXPrefabsHandles.Add(handle);
					}
				});
			}
		}
	}

	protected void OnAssetUnloaded()
	{
		if (_breakIntoVFXPrefabsHandles != null)
		{
			_breakIntoVFXPrefabsHandles.ForEach(x =>
			{
				x.Release();
			});

			_breakIntoVFXPrefabsHandles.Clear();
			_breakIntoVFXPrefabsHandles = null;
		}
	}

	private void OnVFXLoaded(VFXBase vfx, object param)
	{
		Transform startTransform = StartAttachment;
		Transform endTransform = EndAttachment;
		vfx.SetAttactmentPoints(startTransform, endTransform);
		// A missing attachment falls back to the world origin for that end.
		vfx.StartEffect(startTransform == null ? Vector3.zero : startTransform.position, endTransform == null ? Vector3.zero : endTransform.position);
	}

	private void UpdatePlaybackRateHelper(bool updateMaxParticle)
	{
		float newRate = CalculatedPlayBackRate;
		if (_mainParticleSystem != null)
		{
			_mainParticleSystem.playbackSpeed = newRate;
		}

		ParticleSystem[] ps = gameObject.GetComponentsInChildren<ParticleSystem>();
		if (ps != null)
		{
			for (int i = 0; i < ps.Length; ++i)
			{
				ParticleSystem particleSystem = ps[i];
				particleSystem.playbackSpeed = newRate;
				if (updateMaxParticle)
				{
					particleSystem.maxParticles = _maxParticles;
				}
			}
		}
	}

	// Update is called once per frame
	protected void Update()
	{
		if (_hasStarted == true)
		{
			if (isLooping == false)
			{
				// Looping effects never lose life, so only HandleEvent or EndEffect can make them
				// dead.
				life -= Time.deltaTime * CalculatedPlayBackRate;
			}

			OnUpdate();
		}
	}

	public void EndEffect()
	{
		// Marks the effect dead and stops Update from draining life or calling OnUpdate.
		life = -1f;
		_hasStarted = false;
	}

	/// <summary>
	/// Empty hooks for subclasses, called from Awake, Start, StartEffect, Update and OnDestroy in
	/// that order of declaration.
	/// </summary>
	protected virtual void OnAwake()
	{
	}

	protected virtual void OnStart()
	{
	}

	protected virtual void OnStartEffect(Vector3 start, Vector3 end)
	{
	}

	protected virtual void OnUpdate()
	{
	}

	protected virtual void OnDestroyEffect()
	{
	}
}
