/*
 * Reward displays that hide themselves after a timer. HeroRewardDisplay counts frame time in
 * Update and, once autodismissTimeSecs is reached, starts its animated dismissal a single time on
 * the given scheduler. That dismissal plays the disappear animation and an effect, despawns the
 * hero, then marks the display hidden and runs the dismiss callback.
 */
#define DEBUG
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public abstract class RewardDisplay
{
	public string dismissEffect;
	public float autodismissTimeSecs;

	/// <summary>
	/// Despite the name, this holds the seconds the display has been alive, added up in Update.
	/// </summary>
	protected float _creationTime;
	protected Action _dismissCallback;

	public float animSpeed = 1f;

	// visibility tracked in sub-classes
	protected bool _visible = true;
	public bool IsVisible()
	{
		return _visible;
	}

	public RewardDisplay()
	{
		_creationTime = 0f;
	}

	public abstract void Update(MonoBehaviour coroutineScheduler, float deltaTime);
	public abstract IEnumerator DismissAnimated();
	public abstract void DismissImmediately();
}

public class HeroRewardDisplay : RewardDisplay
{
	public AnimationAction disappearAnimation;
	
	private CharacterSpawner _spawner;
	private AmbientSpawnNode _spawnNode;
	private GameObject _character;

	/// <summary>
	/// Set when the auto-dismiss starts so the coroutine is not started again on later frames.
	/// </summary>
	private bool _isDismissing;
	
	public HeroRewardDisplay(CharacterSpawner spawner, AmbientSpawnNode spawnNode, GameObject character, Action dismissCallback = null)
	{
		_spawner = spawner;
		_spawnNode = spawnNode;
		_character = character;
		_dismissCallback = dismissCallback;
	}

	public override void Update(MonoBehaviour coroutineScheduler, float deltaTime)
	{
		if (!_isDismissing)
		{ 
			// With autodismissTimeSecs 5 at 60 frames a second, the dismissal starts after about
			// 300 frames.
			_creationTime += deltaTime;

			if(_creationTime >= autodismissTimeSecs)
			{
				_isDismissing = true;
				
				//if it's dead it is because we have a bad dismissal timer, or the reward transition time is wrong.
				coroutineScheduler.StartCoroutine(DismissAnimated());
			}
		}
	}
	
	public override IEnumerator DismissAnimated()
	{
		// With no character or animation controller, it skips the animation and despawn and goes
		// straight to hiding and the callback.
		if(_character != null)
		{
			CharacterAnimationController animController = _character.GetComponent<CharacterAnimationController>();
			if(animController != null)
			{
				animController.TriggerAction(new CrossFade(disappearAnimation));
				yield return TimeCache.WaitForSeconds(1.0f);
				VFXManager vfxManager = RalveRen.Instance.GetVFXManager();
				// Checked again after the wait because a destroyed Unity object compares equal to
				// null.
				if(_character != null)
				{
					vfxManager.CreateEffect<VFXBase>(dismissEffect,delegate(VFXBase v, System.Object param) {
						v.SetAttactmentPoints(null, null);
						Vector3 effectPosition = _character == null ? Vector3.zero : _character.transform.position;
						v.StartEffect(effectPosition, Vector3.zero);
					});
				}
				yield return TimeCache.WaitForSeconds(1.0f);
				if(_spawner != null && _spawnNode != null)
				{
					_spawner.Despawn(_spawnNode);
				}
			}
		}
		_visible = false;
		if(_dismissCallback != null)
		{
			_dismissCallback();
		}
	}

	public override void DismissImmediately()
	{
		// Despawns at once with no animation or effect.
		_spawner.Despawn(_spawnNode);
		
		_visible = false;
		
		if(_dismissCallback != null)
		{
			_dismissCallback();
		}
	}
}
