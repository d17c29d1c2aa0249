// Stand-in for the Unity engine's animation types (Animator, Animation, AnimationClip, AnimatorOverrideController): they keep the state and parameters set on them; nothing is animated.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, BasedOnRenderers = 1, CullCompletely = 2 }
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
	public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }
	public enum HumanBodyBones { Hips = 0, LeftUpperLeg, RightUpperLeg, LeftLowerLeg, RightLowerLeg, LeftFoot, RightFoot, Spine, Chest, Neck, Head, LeftShoulder, RightShoulder, LeftUpperArm, RightUpperArm, LeftLowerArm, RightLowerArm, LeftHand, RightHand }

	public class AnimationClip : Object
	{
		public float frameRate { get; set; } = 60f;
		public WrapMode wrapMode { get; set; }
		public float length { get; set; }
		public bool legacy { get; set; }
		internal readonly Dictionary<string, AnimationCurve> _curves = new Dictionary<string, AnimationCurve>();
		public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
		{
			_curves[relativePath + "|" + type.Name + "|" + propertyName] = curve;
			if (curve != null && curve.length > 0) length = Math.Max(length, curve[curve.length - 1].time);
		}
		public void ClearCurves() { _curves.Clear(); length = 0f; }
	}

	public sealed class AnimationEvent
	{
		public string stringParameter { get; set; }
		public float floatParameter { get; set; }
		public int intParameter { get; set; }
		public Object objectReferenceParameter { get; set; }
		public string functionName { get; set; }
		public float time { get; set; }
	}

	public struct AnimatorStateInfo
	{
		internal int _hash; internal float _time;
		public int fullPathHash { get { return _hash; } }
		public int shortNameHash { get { return _hash; } }
		public int nameHash { get { return _hash; } }
		public float normalizedTime { get { return _time; } }
		/// <summary>
		/// Fixed at 1 second here, so normalizedTime is just the seconds since Play times speed. In
		/// Unity it is the fraction of the state's real length.
		/// </summary>
		public float length { get { return 1f; } }
		public bool IsName(string name) { return Animator.StringToHash(name) == _hash; }
	}

	public struct AnimatorClipInfo
	{
		internal AnimationClip _clip;
		public AnimationClip clip { get { return _clip; } }
		public float weight { get { return 1f; } }
	}

	public class RuntimeAnimatorController : Object
	{
		public virtual AnimationClip[] animationClips { get { return new AnimationClip[0]; } }
	}

	public sealed class AnimationClipPair
	{
		public AnimationClip originalClip;
		public AnimationClip overrideClip;
	}

	/// <summary>Replaces the clips of a controller by name.</summary>
	public class AnimatorOverrideController : RuntimeAnimatorController
	{
		readonly List<AnimationClipPair> _pairs = new List<AnimationClipPair>();
		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		public AnimationClip this[string name]
		{
			get { AnimationClipPair p = Pair(name); return p == null ? null : (p.overrideClip ?? p.originalClip); }
			set { AnimationClipPair p = Pair(name); if (p == null) _pairs.Add(p = new AnimationClipPair { originalClip = new AnimationClip { name = name } }); p.overrideClip = value; }
		}
		public AnimationClip this[AnimationClip clip] { get { return this[clip.name]; } set { this[clip.name] = value; } }
		AnimationClipPair Pair(string name) { return _pairs.FirstOrDefault(p => p.originalClip != null && p.originalClip.name == name); }
		public AnimationClipPair[] clips { get { return _pairs.ToArray(); } set { _pairs.Clear(); if (value != null) _pairs.AddRange(value); } }
		public override AnimationClip[] animationClips { get { return _pairs.Select(p => p.overrideClip ?? p.originalClip).ToArray(); } }
	}

	public class Animator : Behaviour
	{
		readonly Dictionary<int, object> _params = new Dictionary<int, object>();
		int _state;
		float _stateStart;

		public static int StringToHash(string name) { unchecked { int h = (int)2166136261; foreach (char c in name ?? "") h = (h ^ c) * 16777619; return h; } }

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		public AnimatorCullingMode cullingMode { get; set; }
		public float speed { get; set; } = 1f;
		public bool logWarnings { get; set; } = true;
		public bool isHuman { get; set; }
		/// <summary>
		/// Fixed at 1 here; Unity counts the controller's layers.
		/// </summary>
		public int layerCount { get { return 1; } }
		public bool applyRootMotion { get; set; }
		public Avatar avatar { get; set; }

		public void Play(string stateName) { Play(StringToHash(stateName), -1, 0f); }
		public void Play(string stateName, int layer) { Play(StringToHash(stateName), layer, 0f); }
		public void Play(string stateName, int layer, float normalizedTime) { Play(StringToHash(stateName), layer, normalizedTime); }
		public void Play(int stateNameHash) { Play(stateNameHash, -1, 0f); }
		public void Play(int stateNameHash, int layer) { Play(stateNameHash, layer, 0f); }
		/// <summary>
		/// Layer and normalizedTime are ignored, so the state always restarts from time 0, whereas
		/// Unity starts it at normalizedTime.
		/// </summary>
		public void Play(int stateNameHash, int layer, float normalizedTime) { _state = stateNameHash; _stateStart = Time.time; }
		/// <summary>
		/// Cross-fades switch at once here and IsInTransition is always false, whereas Unity blends
		/// over transitionDuration.
		/// </summary>
		public void CrossFade(string stateName, float transitionDuration) { Play(stateName); }
		public void CrossFade(string stateName, float transitionDuration, int layer) { Play(stateName); }
		public void CrossFade(int stateNameHash, float transitionDuration) { Play(stateNameHash); }
		public void CrossFade(int stateNameHash, float transitionDuration, int layer) { Play(stateNameHash); }
		public void CrossFade(int stateNameHash, float transitionDuration, int layer, float normalizedTime) { Play(stateNameHash); }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { _hash = _state, _time = (Time.time - _stateStart) * speed }; }
		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }
		/// <summary>
		/// Always empty here; Unity lists the clips playing in the layer.
		/// </summary>
		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) { return new AnimatorClipInfo[0]; }
		public bool IsInTransition(int layerIndex) { return false; }
		/// <summary>
		/// When isHuman is set, every bone is the animator's own transform here; Unity returns that
		/// bone's transform.
		/// </summary>
		public Transform GetBoneTransform(HumanBodyBones humanBoneId) { return isHuman ? transform : null; }

		public void SetBool(string name, bool v) { _params[StringToHash(name)] = v; }
		public void SetBool(int id, bool v) { _params[id] = v; }
		public bool GetBool(string name) { return Get(StringToHash(name), false); }
		public bool GetBool(int id) { return Get(id, false); }
		public void SetFloat(string name, float v) { _params[StringToHash(name)] = v; }
		public void SetFloat(int id, float v) { _params[id] = v; }
		public void SetFloat(string name, float v, float dampTime, float deltaTime) { SetFloat(name, v); }
		public void SetFloat(int id, float v, float dampTime, float deltaTime) { SetFloat(id, v); }
		public float GetFloat(string name) { return Get(StringToHash(name), 0f); }
		public float GetFloat(int id) { return Get(id, 0f); }
		public void SetInteger(string name, int v) { _params[StringToHash(name)] = v; }
		public void SetInteger(int id, int v) { _params[id] = v; }
		public int GetInteger(string name) { return Get(StringToHash(name), 0); }
		public int GetInteger(int id) { return Get(id, 0); }
		/// <summary>
		/// Triggers stay set until ResetTrigger, because no transitions consume them here as they
		/// do in Unity.
		/// </summary>
		public void SetTrigger(string name) { _params[StringToHash(name)] = true; }
		public void SetTrigger(int id) { _params[id] = true; }
		public void ResetTrigger(string name) { _params.Remove(StringToHash(name)); }
		public void ResetTrigger(int id) { _params.Remove(id); }
		public void Rebind() { }
		public void Update(float deltaTime) { }
		T Get<T>(int id, T fallback) { object v; return _params.TryGetValue(id, out v) && v is T ? (T)v : fallback; }
	}

	public class Avatar : Object { public bool isHuman { get { return false; } } }

	/// <summary>Legacy animation: remembers what plays.</summary>
	public class Animation : Behaviour, System.Collections.IEnumerable
	{
		readonly List<string> _queue = new List<string>();
		public AnimationClip clip { get; set; }
		public bool playAutomatically { get; set; } = true;
		public WrapMode wrapMode { get; set; }
		public bool isPlaying { get { return _queue.Count > 0; } }
		public bool IsPlaying(string name) { return _queue.Contains(name); }
		public bool Play() { return clip != null && Play(clip.name); }
		/// <summary>
		/// Returns true for any name, even when there is no such clip; Unity returns false when the
		/// animation cannot be played.
		/// </summary>
		public bool Play(string animation) { _queue.Clear(); _queue.Add(animation); return true; }
		public bool Play(PlayMode mode) { return Play(); }
		public bool Play(string animation, PlayMode mode) { return Play(animation); }
		public void PlayQueued(string animation) { _queue.Add(animation); }
		public void PlayQueued(string animation, QueueMode queue) { _queue.Add(animation); }
		public void PlayQueued(string animation, QueueMode queue, PlayMode mode) { _queue.Add(animation); }
		public void CrossFade(string animation) { Play(animation); }
		public void CrossFade(string animation, float fadeLength) { Play(animation); }
		public void Stop() { _queue.Clear(); }
		public void Stop(string name) { _queue.Remove(name); }
		public void AddClip(AnimationClip c, string newName) { }
		/// <summary>
		/// Enumerates nothing here; Unity yields an AnimationState for each clip.
		/// </summary>
		public System.Collections.IEnumerator GetEnumerator() { return new object[0].GetEnumerator(); }
	}

	public sealed class AudioClip : Object
	{
		public float length { get; set; }
		public int samples { get; set; }
		public int channels { get; set; } = 1;
		public int frequency { get; set; } = 44100;
		public bool LoadAudioData() { return true; }
		public bool UnloadAudioData() { return true; }
	}

	/// <summary>Plays nothing; a clip "plays" for its length on the game clock.</summary>
	public sealed class AudioSource : Behaviour
	{
		float _playUntil = -1f;
		bool _playing;
		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float time { get; set; }
		public bool isPlaying { get { return _playing && (loop || Time.time < _playUntil); } }
		public void Play() { _playing = true; _playUntil = Time.time + (clip is null ? 0f : clip.length); }
		public void Play(ulong delay) { Play(); }
		public void PlayDelayed(float delay) { _playing = true; _playUntil = Time.time + delay + (clip is null ? 0f : clip.length); }
		public void PlayOneShot(AudioClip c) { }
		public void PlayOneShot(AudioClip c, float volumeScale) { }
		public void Stop() { _playing = false; }
		public void Pause() { _playing = false; }
		/// <summary>
		/// Resumes without moving the end time, so a clip paused past its length reads as stopped;
		/// Unity resumes from where it paused.
		/// </summary>
		public void UnPause() { _playing = true; }
	}
}
