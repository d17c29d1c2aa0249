// Stand-in for the Unity engine's player loop: FrameLoop runs frames (Start, Update, coroutines, LateUpdate, end-of-frame destroys) for the start program.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
	/// <summary>
	/// Each Step runs one frame in a fixed order: frame-start actions, Start for behaviours that
	/// became active, FixedUpdate, Update, Invoke calls, coroutines, LateUpdate, end-of-frame
	/// coroutines, then due destroys. RunFor sleeps to keep about 16 ms a frame.
	/// </summary>
	public static class FrameLoop
	{
		class PendingDestroy { public Object Target; public float At; }
		class PendingInvoke { public MonoBehaviour Target; public string Method; public float At; public float Repeat; }

		static readonly List<PendingDestroy> _destroys = new List<PendingDestroy>();
		static readonly List<PendingInvoke> _invokes = new List<PendingInvoke>();
		static readonly List<Action> _frameStartActions = new List<Action>();

		/// <summary>Set by Application.Quit.</summary>
		public static bool QuitRequested { get; internal set; }

		/// <summary>The objects of the scene that have no parent.</summary>
		public static IEnumerable<GameObject> Roots { get { return GameObject.SceneRoots().ToList(); } }

		/// <summary>Runs one frame.</summary>
		public static void Step()
		{
			Time.BeginFrame();
			Input.BeginFrame();
			foreach (Action a in TakeFrameStartActions()) Safe(a);

			// Start before the first Update
			foreach (MonoBehaviour b in Lifecycle._toStart.ToArray())
			{
				if (!Object.IsAlive(b)) { Lifecycle._toStart.Remove(b); continue; }
				if (!b.isActiveAndEnabled) continue;
				Lifecycle._toStart.Remove(b);
				b._pendingStart = false;
				b._started = true;
				Messages.Call(b, "Start");
			}

			// FixedUpdate runs exactly once per frame here, unlike Unity, which runs it zero or
			// more times a frame on its fixed time step.
			CallAll("FixedUpdate");
			CallAll("Update");
			RunInvokes();
			Coroutines.Tick(false);
			CallAll("LateUpdate");
			Coroutines.Tick(true);
			RunDestroys();
		}

		/// <summary>Runs frames for the given seconds of real time (about 60 a second).</summary>
		public static void RunFor(float seconds)
		{
			Stopwatch sw = Stopwatch.StartNew();
			do
			{
				long start = sw.ElapsedMilliseconds;
				Step();
				if (QuitRequested) return;
				long left = Math.Min(16 - (sw.ElapsedMilliseconds - start), (long)(seconds * 1000f) - sw.ElapsedMilliseconds);
				if (left > 0) Thread.Sleep((int)left);
			} while (sw.ElapsedMilliseconds < seconds * 1000f);
		}

		/// <summary>Runs the given number of frames.</summary>
		public static void Run(int frames)
		{
			for (int i = 0; i < frames && !QuitRequested; i++) Step();
		}

		static void CallAll(string message)
		{
			foreach (MonoBehaviour b in Lifecycle._live.ToArray())
				if (b._started && Object.IsAlive(b) && b.isActiveAndEnabled && Messages.Has(b.GetType(), message))
					Messages.Call(b, message);
		}

		static void Safe(Action a)
		{
			try { a(); } catch (Exception e) { Debug.LogException(e); }
		}

		/// <summary>Work that the engine finishes between frames (scene loads, completed web requests).</summary>
		internal static void AtFrameStart(Action a) { lock (_frameStartActions) _frameStartActions.Add(a); }
		/// <summary>Queued while the frame-start work runs: it waits for the next frame.</summary>
		internal static void AtNextFrame(Action a) { AtFrameStart(a); }
		static List<Action> TakeFrameStartActions()
		{
			lock (_frameStartActions) { List<Action> l = _frameStartActions.ToList(); _frameStartActions.Clear(); return l; }
		}

		#region Destroy
		internal static void QueueDestroy(Object obj, float delay)
		{
			if (_destroys.Any(d => ReferenceEquals(d.Target, obj) && d.At <= Time.time + delay)) return;
			_destroys.Add(new PendingDestroy { Target = obj, At = Time.time + delay });
		}
		static void RunDestroys()
		{
			foreach (PendingDestroy d in _destroys.ToArray())
			{
				if (d.At > Time.time) continue;
				_destroys.Remove(d);
				if (Object.IsAlive(d.Target)) d.Target.DestroyNow();
			}
		}
		#endregion

		#region Invoke
		internal static void AddInvoke(MonoBehaviour target, string method, float delay, float repeat)
		{
			_invokes.Add(new PendingInvoke { Target = target, Method = method, At = Time.time + delay, Repeat = repeat });
		}
		internal static void CancelInvoke(MonoBehaviour target, string method)
		{
			_invokes.RemoveAll(i => ReferenceEquals(i.Target, target) && (method == null || i.Method == method));
		}
		internal static bool IsInvoking(MonoBehaviour target, string method)
		{
			return _invokes.Any(i => ReferenceEquals(i.Target, target) && (method == null || i.Method == method));
		}
		static void RunInvokes()
		{
			foreach (PendingInvoke i in _invokes.ToArray())
			{
				if (i.At > Time.time || !_invokes.Contains(i)) continue;
				if (!Object.IsAlive(i.Target)) { _invokes.Remove(i); continue; }
				if (i.Repeat > 0f) i.At += i.Repeat; else _invokes.Remove(i);
				if (i.Target.isActiveAndEnabled || i.Repeat <= 0f) Messages.CallReturning(i.Target, i.Method, null, false);
			}
		}
		#endregion
	}
}
