// Stand-in for the Unity engine (UnityEngine.MonoBehaviour): script base with coroutines, Invoke and messages; its life cycle runs on FrameLoop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool _started, _pendingStart;
		internal readonly List<Coroutine> _coroutines = new List<Coroutine>();

		public bool useGUILayout { get; set; }
		public static void print(object message) { Debug.Log(message); }

		#region Coroutines
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (_gameObject is null || !_gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return Coroutines.Start(this, routine, null);
		}
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			object r = Messages.CallReturning(this, methodName, value, value != null);
			IEnumerator e = r as IEnumerator;
			if (e == null) return null;
			// An inactive object makes this return null without logging anything, unlike the
			// IEnumerator overload above and unlike Unity, which logs an error in both cases.
			if (_gameObject is null || !_gameObject.activeInHierarchy) return null;
			return Coroutines.Start(this, e, methodName);
		}
		public Coroutine StartCoroutine_Auto(IEnumerator routine) { return StartCoroutine(routine); }
		public void StopCoroutine(IEnumerator routine) { foreach (Coroutine c in _coroutines.ToArray()) if (c.Root == routine) c.Stop(); }
		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }
		public void StopCoroutine(string methodName) { foreach (Coroutine c in _coroutines.ToArray()) if (c.MethodName == methodName) c.Stop(); }
		public void StopAllCoroutines() { foreach (Coroutine c in _coroutines.ToArray()) c.Stop(); }
		#endregion

		#region Invoke
		public void Invoke(string methodName, float time) { FrameLoop.AddInvoke(this, methodName, time, -1f); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { FrameLoop.AddInvoke(this, methodName, time, repeatRate); }
		public void CancelInvoke() { FrameLoop.CancelInvoke(this, null); }
		public void CancelInvoke(string methodName) { FrameLoop.CancelInvoke(this, methodName); }
		public bool IsInvoking() { return FrameLoop.IsInvoking(this, null); }
		public bool IsInvoking(string methodName) { return FrameLoop.IsInvoking(this, methodName); }
		#endregion

		internal override void OnRemoved()
		{
			Lifecycle.Remove(this);
		}
	}
}
