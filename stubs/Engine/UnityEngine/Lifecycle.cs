// Stand-in for the Unity engine: how the engine calls a script's messages (Awake, OnEnable, Start, OnDisable, OnDestroy, SendMessage) by name, private ones included.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		static readonly Dictionary<(Type, string), MethodInfo[]> _cache = new Dictionary<(Type, string), MethodInfo[]>();

		/// <summary>Instance methods of the name on the type and its bases, nearest first.</summary>
		static MethodInfo[] Find(Type type, string name)
		{
			(Type, string) key = (type, name);
			MethodInfo[] found;
			lock (_cache)
			{
				if (_cache.TryGetValue(key, out found)) return found;
				List<MethodInfo> list = new List<MethodInfo>();
				for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1 && !list.Any(x => x.GetBaseDefinition() == m.GetBaseDefinition()))
							list.Add(m);
				found = list.ToArray();
				_cache[key] = found;
			}
			return found;
		}

		internal static bool Has(Type type, string name) { return Find(type, name).Length > 0; }

		/// <summary>A method taking the value, else one taking nothing, else one whose parameter can be left null or default.</summary>
		static MethodInfo Pick(Type type, string name, object arg, bool hasArg)
		{
			MethodInfo zero = null, loose = null;
			foreach (MethodInfo m in Find(type, name))
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 0) { if (zero == null) zero = m; continue; }
				Type pt = ps[0].ParameterType;
				if (arg != null && pt.IsInstanceOfType(arg)) return m;
				if (loose == null && arg == null && (ps[0].HasDefaultValue || !pt.IsValueType)) loose = m;
			}
			if (hasArg && arg == null && loose != null) return loose;
			return zero ?? loose;
		}

		/// <summary>Calls the method; exceptions are logged as the engine does. Returns what the method returned.</summary>
		internal static object CallReturning(object target, string name, object arg, bool hasArg)
		{
			MethodInfo m = Pick(target.GetType(), name, arg, hasArg);
			if (m == null) return null;
			return Invoke(target, m, arg);
		}

		static object Invoke(object target, MethodInfo m, object arg)
		{
			ParameterInfo[] ps = m.GetParameters();
			object[] args = ps.Length == 0 ? null : new object[] { ps[0].HasDefaultValue && arg == null ? ps[0].DefaultValue : arg };
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			catch (Exception e) { Debug.LogException(e); }
			return null;
		}

		/// <summary>Calls a life-cycle message; an IEnumerator result (Start) runs as a coroutine.</summary>
		internal static bool Call(MonoBehaviour b, string name)
		{
			MethodInfo m = Find(b.GetType(), name).FirstOrDefault(x => x.GetParameters().Length == 0);	// the engine's messages take nothing
			if (m == null) return false;
			object r = Invoke(b, m, null);
			IEnumerator e = r as IEnumerator;
			if (e != null && Object.IsAlive(b) && b.gameObject.activeInHierarchy) Coroutines.Start(b, e, name);
			return true;
		}

		/// <summary>SendMessage to every script of one object.</summary>
		internal static bool SendToObject(GameObject go, string name, object arg)
		{
			bool got = false;
			foreach (Component c in go._components.ToArray())
			{
				MonoBehaviour b = c as MonoBehaviour;
				if (b is null || !Object.IsAlive(b)) continue;
				MethodInfo m = Pick(b.GetType(), name, arg, arg != null);
				if (m == null) continue;
				got = true;
				object r = Invoke(b, m, arg);
				IEnumerator e = r as IEnumerator;
				if (e != null && go.activeInHierarchy) Coroutines.Start(b, e, name);
			}
			return got;
		}
	}

	/// <summary>The engine's life cycle of scripts: Awake/OnEnable on activation, Start before the first Update, OnDisable/OnDestroy.</summary>
	internal static class Lifecycle
	{
		internal static readonly List<MonoBehaviour> _live = new List<MonoBehaviour>();
		internal static readonly List<MonoBehaviour> _toStart = new List<MonoBehaviour>();

		/// <summary>Runs Awake and OnEnable on every script of the subtree that is now active.</summary>
		internal static void Activate(GameObject go)
		{
			foreach (GameObject g in go.Walk(false).ToList())
				foreach (Component c in g._components.ToArray())
				{
					MonoBehaviour b = c as MonoBehaviour;
					if (!(b is null)) Activate(b);
				}
		}

		internal static void Activate(MonoBehaviour b)
		{
			if (!Object.IsAlive(b) || b._gameObject is null || !b._gameObject._inScene || !b._gameObject.activeInHierarchy) return;
			if (!b._awoken)
			{
				b._awoken = true;
				_live.Add(b);
				Messages.Call(b, "Awake");
				if (!Object.IsAlive(b) || !b._gameObject.activeInHierarchy) return;
			}
			RefreshEnabled(b);
		}

		internal static void RefreshEnabled(Behaviour beh)
		{
			MonoBehaviour b = beh as MonoBehaviour;
			if (b is null) return;
			if (!b._awoken) { Activate(b); return; }
			bool on = b._enabled && b._gameObject.activeInHierarchy;
			if (on && !b._onEnableCalled)
			{
				b._onEnableCalled = true;
				if (!b._started && !b._pendingStart) { b._pendingStart = true; _toStart.Add(b); }
				Messages.Call(b, "OnEnable");
			}
			else if (!on && b._onEnableCalled)
			{
				b._onEnableCalled = false;
				Messages.Call(b, "OnDisable");
			}
		}

		/// <summary>Runs OnDisable on the active scripts of a subtree that went inactive, and stops their coroutines.</summary>
		internal static void Deactivate(GameObject go)
		{
			foreach (GameObject g in go.Walk(true).ToList())
				foreach (Component c in g._components.ToArray())
				{
					MonoBehaviour b = c as MonoBehaviour;
					if (b is null || !Object.IsAlive(b) || !b._awoken) continue;
					b.StopAllCoroutines();
					if (b._onEnableCalled) { b._onEnableCalled = false; Messages.Call(b, "OnDisable"); }
				}
		}

		internal static void Remove(MonoBehaviour b)
		{
			if (b._onEnableCalled) { b._onEnableCalled = false; Messages.Call(b, "OnDisable"); }
			b.StopAllCoroutines();
			FrameLoop.CancelInvoke(b, null);
			if (b._awoken) Messages.Call(b, "OnDestroy");
			_live.Remove(b);
			_toStart.Remove(b);
		}
	}
}
