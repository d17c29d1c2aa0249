/*
 * Tracks particle effects made from prefabs, keeps their particle cap and playback speed in step
 * with options and battle speed events, and retires them once dead. Setup reads the starting speed
 * and cap and subscribes to two speed events, and it must run before any create or clone call
 * because those use _app. Effects join the running list through the async load callback or by
 * cloning, each given the current cap, rate and modifier. OnLateUpdate removes dead or destroyed
 * entries, and Teardown unsubscribes, forces every effect dead, sweeps once and clears.
 */
#define DEBUG
using System;
using System.Collections.Generic;
using UnityEngine;

public class VFXManager : IEventListener
{
		private RalveRen _app;
		private List<VFXBase> _runningEffects = new List<VFXBase>();
		/// <summary>
		/// Defaults to 100; Setup resets it to 100 and replaces it only when the quality settings
		/// supply a "MaxVFXParticles" extra.
		/// </summary>
		private int _maxParticles = 100;
		private float _playbackRate = 1f;
		/// <summary>
		/// Kept apart from the base rate; effects receive both values and are updated separately by
		/// the two events.
		/// </summary>
		private float _playbackRateModifier = 1f;

		public VFXManager()
		{

		}

		public void Setup(RalveRen app)
		{
				_app = app;
				_app.AddManagedContainer<VFXManager>();

				// The speed option is read only when both managers exist; with no saved value it
				// falls back to the config's normal combat speed.
				if (_app.GetOptionsManager() != null && _app.GetGlobalConfig() != null)
				{	
						_playbackRate = _app.GetOptionsManager().GetFloat(OptionsManager.AnimationSpeedKey, _app.GetGlobalConfig().combatAnimationSpeedNormal);
				}

				_maxParticles = 100;
				int maxParticles;
				if (_app.GetQualitySettingsManager().GetExtra("MaxVFXParticles", out maxParticles))
				{
						_maxParticles = maxParticles;
				}

        if (_app != null)
        {
		        EventManager eventManager = _app.GetEventManager();
		        if (eventManager != null)
		        {
		            // Teardown detaches these same two event names.
		            eventManager.AddListener(this, BattleModel.CombatAnimationSpeedChangeEventName);
		            eventManager.AddListener(this, BattleModel.CombatAnimationSpeedApplyModifierEventName);
		        }
        }
		}

		public void Teardown()
		{
				if (_app != null)
				{
					EventManager eventManager = _app.GetEventManager();
					if (eventManager != null)
		      {
		          eventManager.DetachListener(this, BattleModel.CombatAnimationSpeedChangeEventName);
		          eventManager.DetachListener(this, BattleModel.CombatAnimationSpeedApplyModifierEventName);
          }
				}

				for (int i = 0; i < _runningEffects.Count; i++)
				{
						VFXBase e = _runningEffects[i];
						if (e != null)
						{
								// A negative life marks the effect dead ahead of the sweep below,
								// so OnDeath and DestroyVFX run for it there.
								e.life = -1;
						}
				}

				OnLateUpdate();

				DebugUtils.Warn(_runningEffects.Count == 0, "Effects still running during teardown.");
				// Anything still listed after the sweep is dropped from tracking without OnDeath
				// or destruction.
				_runningEffects.Clear();

        if (_app != null)
        {
				    _app.RemoveManagedContainer<VFXManager>();
				    _app = null;
				}
		}

		public void OnLateUpdate()
		{
				// check alive effects
				for (int i = 0; i < _runningEffects.Count; i++)
				{
						VFXBase effect = _runningEffects[i];

						// Unity's overloaded equality also treats destroyed objects as null, so
						// those are removed here too.
						if (effect == null)
						{
								_runningEffects.RemoveAt(i);
								// Stepping back compensates for RemoveAt shifting later items
								// down; after removing index 2 of 5, the old index 3 sits at 2 and
								// is checked next.
								i--;
								continue;
						}

						if (effect.IsDead)
						{
								effect.OnDeath();

								DestroyVFX(effect);

								_runningEffects.RemoveAt(i);
								i--;
		        }
				}
		}

		private void DestroyVFX(VFXBase e)
		{
				GameObject go = e.gameObject;

				// Fading effects stop emitting, including child systems, and let live particles
				// finish, with destruction delayed by Duration. Other effects are hidden at once.
				if (e.fadeOutWhenDead)
				{
						e.MainParticleSystem.Stop(true);

						if (e.destroyWhenDead)
						{
								GameObject.Destroy(go, e.Duration);
						}
				}
				else
				{
						go.SetActive(false);

						if (e.destroyWhenDead)
						{
								GameObject.Destroy(go);
						}
				}
		}

		/// <summary>
		/// Carries the prefab name, caller data and callback through the async load's single object
		/// parameter.
		/// </summary>
		private class VFXParam<T>
		{
				public string effectPrefab;
				public object param;
				public Action<T, object> callback;
		}

		/// <summary>
		/// The call only queues an async load; if the asset manager is not set up, nothing loads
		/// and the callback never fires.
		/// </summary>
		public void CreateEffect<T>(string effectPrefab, Action<T, object> v, object param = null) where T : VFXBase
		{
				if (_app.GetAssetManager().IsSetup)
				{
						VFXParam<T> p = new VFXParam<T>();
						p.effectPrefab = effectPrefab;
						p.param = param;
						p.callback = v;
						_app.GetAssetManager().LoadAssetAsync<GameObject>(effectPrefab, OnVFXLoaded<T>, p, false, false);
				}
		}

		public T CloneEffect<T>(T effect) where T : VFXBase
		{
				AssetHandle<GameObject> handle = effect.assetHandle;
				T e = CreateEffect<T>(handle);
				e.SetMaxParticlesAndRate(_maxParticles, _playbackRate, _playbackRateModifier);
				return e;
		}

		/// <summary>
		/// Copies the given instance, not its prefab, so its current state carries over. It returns
		/// null if instantiation or the component lookup fails.
		/// </summary>
		public T CloneEffectFromObject<T>(T asset) where T : VFXBase
		{
				GameObject go = GameObject.Instantiate(asset.gameObject, Vector3.zero, Quaternion.identity);
				DebugUtils.Assert(go != null, "Unable to instantiate effect ", asset.name);
				if (go != null)
				{
						T c = go.GetComponent<T>();
						DebugUtils.Assert(c != null, "No ", typeof(T).Name, " on prefab ", asset.name);
						if (c != null)
						{
								// Each clone gets its own copy of the handle, or none when the
								// source has none.
								c.assetHandle = asset.assetHandle == null ? null : asset.assetHandle.Clone();

								c.SetMaxParticlesAndRate(_maxParticles, _playbackRate, _playbackRateModifier);
								_runningEffects.Add(c);

								return c;
						}
				}

				return null;
		}

		private T CreateEffect<T>(AssetHandle<GameObject> handle) where T : VFXBase
		{
				GameObject go = GameObject.Instantiate(handle.asset, Vector3.zero, Quaternion.identity);
				DebugUtils.Assert(go != null, "Unable to instantiate effect ", handle.assetName);
				T c = go.GetComponent<T>();
				DebugUtils.Assert(c != null, "No ", typeof(T).Name, " on prefab ", handle.assetName);
				c.assetHandle = handle.Clone();

				c.SetMaxParticlesAndRate(_maxParticles, _playbackRate, _playbackRateModifier);
				_runningEffects.Add(c);

				return c;
		}

		private void OnVFXLoaded<T>(AssetHandle<GameObject> handle, object param) where T : VFXBase
		{
				VFXParam<T> p = param as VFXParam<T>;

				// A failed load logs a warning and skips the callback.
				if (handle.asset == null)
				{
						Debug.LogWarning("Effect prefab is null: " + p.effectPrefab);
						return;
				}

				T c = CreateEffect<T>(handle);
				c.SetMaxParticlesAndRate(_maxParticles, _playbackRate, _playbackRateModifier);
				
				if (p.callback != null)
				{
						p.callback.Invoke(c, p.param);
				}
		}

		public void SetGroundPoint(Vector3 groundPoint)
		{
				// Static, so one ground point is shared by every effect.
				VFXBase.GroundPosition = groundPoint;
		}

		public void ResetGroundPoint()
		{
				VFXBase.GroundPosition = Vector3.zero;
		}

		public bool HandleEvent(IEvent evt)
		{
				string evtName = evt.GetName();
				if (evtName == BattleModel.CombatAnimationSpeedChangeEventName)
				{
						// Unboxing needs the event data to be a boxed float, since any other boxed
						// type throws. Only effects that are live and not dead are updated.
						_playbackRate = (float)evt.GetData();
						for(int i =0; i < _runningEffects.Count; i++)
						{
							VFXBase e = _runningEffects[i];
							if (e != null && !e.IsDead)
                			{
              					e.UpdatePlaybackRate(_playbackRate);
              				}
              			}
				}
				else if (evtName == BattleModel.CombatAnimationSpeedApplyModifierEventName)
				{
						_playbackRateModifier = (float)evt.GetData();
						for (int i = 0; i < _runningEffects.Count; i++)
						{
								VFXBase e = _runningEffects[i];
								if (e != null && !e.IsDead)
								{
										e.UpdatePlaybackRateModifier(_playbackRateModifier);
								}
						}
				}
				// Always reports the event as not handled.
				return false;
		}
}
