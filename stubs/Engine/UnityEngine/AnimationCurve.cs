// Stand-in for the Unity engine (UnityEngine.AnimationCurve, Keyframe, WrapMode): curves evaluated by Hermite interpolation between keys.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }

	public struct Keyframe
	{
		public float time, value, inTangent, outTangent;
		public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = 0f; outTangent = 0f; }
		public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
	}

	[Serializable]
	public class AnimationCurve
	{
		List<Keyframe> _keys = new List<Keyframe>();
		public WrapMode preWrapMode, postWrapMode;

		public AnimationCurve() { }
		public AnimationCurve(params Keyframe[] keys) { if (keys != null) { _keys.AddRange(keys); Sort(); } }

		void Sort() { _keys.Sort((a, b) => a.time.CompareTo(b.time)); }

		public Keyframe[] keys { get { return _keys.ToArray(); } set { _keys = new List<Keyframe>(value ?? new Keyframe[0]); Sort(); } }
		public int length { get { return _keys.Count; } }
		public Keyframe this[int index] { get { return _keys[index]; } }

		public int AddKey(float time, float value) { return AddKey(new Keyframe(time, value)); }
		public int AddKey(Keyframe key)
		{
			for (int i = 0; i < _keys.Count; i++) if (_keys[i].time == key.time) return -1;
			_keys.Add(key); Sort();
			return _keys.IndexOf(key);
		}
		public int MoveKey(int index, Keyframe key) { _keys.RemoveAt(index); _keys.Add(key); Sort(); return _keys.IndexOf(key); }
		public void RemoveKey(int index) { _keys.RemoveAt(index); }

		/// <summary>
		/// preWrapMode and postWrapMode are never read here: before the first key and after the
		/// last one the stub always holds that key's value, whereas Unity applies Loop or PingPong
		/// wrapping there.
		/// </summary>
		public float Evaluate(float time)
		{
			int n = _keys.Count;
			if (n == 0) return 0f;
			if (n == 1 || time <= _keys[0].time) return _keys[0].value;
			if (time >= _keys[n - 1].time) return _keys[n - 1].value;
			int i = 1;
			while (_keys[i].time < time) i++;
			Keyframe k0 = _keys[i - 1], k1 = _keys[i];
			float dt = k1.time - k0.time;
			if (dt <= 0f) return k1.value;
			float t = (time - k0.time) / dt, t2 = t * t, t3 = t2 * t;
			float m0 = k0.outTangent * dt, m1 = k1.inTangent * dt;
			if (float.IsInfinity(m0) || float.IsInfinity(m1)) return k0.value;
			return (2f * t3 - 3f * t2 + 1f) * k0.value + (t3 - 2f * t2 + t) * m0 + (-2f * t3 + 3f * t2) * k1.value + (t3 - t2) * m1;
		}

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			float s = (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, s), new Keyframe(timeEnd, valueEnd, s, 0f));
		}
		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
		}
	}
}
