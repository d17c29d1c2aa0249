// Stand-in for the Unity engine (UnityEngine.Coroutine and the yield instructions): coroutines stepped by FrameLoop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Coroutines here are stacks of enumerators that Coroutines.Tick resumes from FrameLoop: a
	/// yielded IEnumerator runs inside its caller, and a coroutine waiting on WaitForSeconds, a
	/// Coroutine or an AsyncOperation is checked once a frame by Ready.
	/// </summary>
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float _seconds;
		public WaitForSeconds(float seconds) { _seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	/// <summary>A yieldable whose keepWaiting is asked once a frame.</summary>
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}
	public sealed class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float _until;
		public WaitForSecondsRealtime(float time) { _until = Time.realtimeSinceStartup + time; }
		public override bool keepWaiting { get { return Time.realtimeSinceStartup < _until; } }
	}
	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> _predicate;
		public WaitUntil(Func<bool> predicate) { _predicate = predicate; }
		public override bool keepWaiting { get { return !_predicate(); } }
	}
	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> _predicate;
		public WaitWhile(Func<bool> predicate) { _predicate = predicate; }
		public override bool keepWaiting { get { return _predicate(); } }
	}

	/// <summary>A running coroutine: a stack of enumerators (nested IEnumerators run inside their caller).</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour Owner;
		internal IEnumerator Root;
		internal string MethodName;
		internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
		internal bool Done;
		internal int StepFrame = -1;
		// what it waits for
		internal float WaitUntilTime = -1f;
		internal bool WaitEndOfFrame;
		internal Coroutine WaitCoroutine;
		internal AsyncOperation WaitOperation;

		internal Coroutine() { }

		internal void Stop()
		{
			Done = true;
			if (!(Owner is null)) Owner._coroutines.Remove(this);
		}

		internal bool Ready(bool endOfFrame)
		{
			if (Done) return false;
			if (WaitEndOfFrame != endOfFrame) return false;
			if (!endOfFrame && StepFrame >= Time.frameCount) return false;
			if (WaitUntilTime >= 0f && Time.time < WaitUntilTime) return false;
			if (WaitCoroutine != null && !WaitCoroutine.Done) return false;
			if (WaitOperation != null && !WaitOperation.isDone) return false;
			return true;
		}

		/// <summary>Runs the coroutine until its next yield.</summary>
		internal void Step()
		{
			StepFrame = Time.frameCount;
			WaitUntilTime = -1f; WaitEndOfFrame = false; WaitCoroutine = null; WaitOperation = null;
			while (Stack.Count > 0 && !Done)
			{
				IEnumerator top = Stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); Stop(); return; }
				if (Done) return;
				if (!more) { Stack.Pop(); continue; }
				object y = top.Current;
				if (y == null) return;
				WaitForSeconds ws = y as WaitForSeconds;
				if (ws != null) { WaitUntilTime = Time.time + ws._seconds; return; }
				if (y is WaitForEndOfFrame) { WaitEndOfFrame = true; return; }
				Coroutine c = y as Coroutine;
				if (c != null) { if (!c.Done) { WaitCoroutine = c; return; } continue; }
				AsyncOperation op = y as AsyncOperation;
				if (op != null) { if (!op.isDone) { WaitOperation = op; return; } continue; }
				IEnumerator nested = y as IEnumerator;
				if (nested != null) { Stack.Push(nested); continue; }
				// WaitForFixedUpdate and any other unknown yielded value fall through here and
				// wait one frame, as null does, unlike Unity, which resumes WaitForFixedUpdate
				// after the next physics step.
				return;
			}
			if (Stack.Count == 0) Stop();
		}
	}

	internal static class Coroutines
	{
		internal static readonly List<Coroutine> _running = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			Coroutine c = new Coroutine { Owner = owner, Root = routine, MethodName = methodName };
			c.Stack.Push(routine);
			owner._coroutines.Add(c);
			_running.Add(c);
			c.Step();
			return c;
		}

		/// <summary>Resumes every coroutine whose wait is over (the ones that wait for the end of the frame, or the others).</summary>
		internal static void Tick(bool endOfFrame)
		{
			_running.RemoveAll(c => c.Done);
			foreach (Coroutine c in _running.ToArray())
				if (c.Ready(endOfFrame)) c.Step();
			_running.RemoveAll(c => c.Done);
		}
	}
}
