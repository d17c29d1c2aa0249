// Stand-in for the Unity engine (UnityEngine.GameObject): a named, activatable holder of components in the scene hierarchy.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	/// <summary>
	/// Objects created in the scene join a static list that Find, FindWithTag and the scene roots
	/// search in creation order. SetActive, AddComponent and DestroyNow tell Lifecycle when
	/// behaviours become active or inactive. Unlike Unity, a blank object adds a component that
	/// GetComponent or GetComponentInChildren asks for and does not hold, and DestroyNow removes
	/// the object at once.
	/// </summary>
	public sealed class GameObject : Object
	{
		static readonly List<GameObject> _scene = new List<GameObject>();

		internal readonly List<Component> _components = new List<Component>();
		internal Transform _transform;
		internal bool _activeSelf = true;
		internal bool _inScene;
		internal bool _dontDestroyOnLoad;
		/// <summary>Placeholder for missing art: grows the components that the code asks of it.</summary>
		internal bool _blank;
		string _tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) { }
		public GameObject(string name, params Type[] components) : this(name, true)
		{
			foreach (Type t in components) AddComponent(t);
		}
		internal GameObject(string name, bool inScene)
		{
			this.name = name;
			_transform = new Transform();
			_transform._gameObject = this;
			_components.Add(_transform);
			_inScene = inScene;
			if (inScene) _scene.Add(this);
		}

		/// <summary>All live objects of the scene (active or not), in creation order.</summary>
		internal static List<GameObject> SceneObjects() { return _scene.Where(g => !g._destroyed).ToList(); }
		internal static IEnumerable<GameObject> SceneRoots() { return SceneObjects().Where(g => g._transform._parent is null); }

		public Transform transform { get { return _transform; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any layer value is accepted, unlike Unity, which rejects layers outside 0 to 31 with an
		/// error.
		/// </summary>
		public int layer { get; set; }
		public bool isStatic { get; set; }
		public string tag { get { return _tag; } set { _tag = value ?? "Untagged"; } }
		/// <summary>
		/// An undefined tag simply gives false, unlike Unity, which also logs an error.
		/// </summary>
		public bool CompareTag(string t) { return _tag == t; }
		/// <summary>
		/// This is always the active scene, unlike Unity, which gives the scene the object belongs
		/// to, such as the DontDestroyOnLoad scene.
		/// </summary>
		public Scene scene { get { return SceneManager.GetActiveScene(); } }

		#region Active state
		public bool activeSelf { get { return _activeSelf; } }
		public bool activeInHierarchy { get { return _activeSelf && (_transform._parent is null || _transform._parent._gameObject.activeInHierarchy); } }
		[Obsolete] public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
		public void SetActive(bool value)
		{
			if (_activeSelf == value) return;
			bool was = activeInHierarchy;
			_activeSelf = value;
			bool now = activeInHierarchy;
			if (_inScene && was != now)
			{
				if (now) Lifecycle.Activate(this);
				else Lifecycle.Deactivate(this);
			}
		}
		#endregion

		#region Components
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type componentType)
		{
			Component added = Add(componentType);
			// A blank prefab (outside the scene) that is given a component is laid out, as a test
			// lays out the art it needs: it and its copies hold what they were given, and grow no more.
			if (added != null && _blank && !_inScene) _blank = false;
			return added;
		}
		Component Add(Type componentType)
		{
			if (_destroyed) return null;
			if (componentType == typeof(Transform)) return _transform;
			if (componentType.IsAbstract || componentType.IsInterface) { Debug.LogError("Cannot add abstract component " + componentType.Name); return null; }
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (t != null && t != componentType && !_components.Any(x => Matches(x, t))) Add(t);
			Component c = (Component)Activator.CreateInstance(componentType, true);
			Attach(c);
			if (_blank) Blanks.FillFields(c, 0);
			if (_inScene && activeInHierarchy && c is MonoBehaviour) Lifecycle.Activate((MonoBehaviour)c);
			return c;
		}
		internal void JoinScene() { if (!_inScene) { _inScene = true; _scene.Add(this); } }
		internal void Attach(Component c) { c._gameObject = this; _components.Add(c); }

		static bool Matches(Component c, Type t) { return IsAlive(c) && t.IsInstanceOfType(c); }
		static bool CanGrow(Type t) { return typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface; }
		/// <summary>On blank art, the component asked for that it does not hold: the class itself, or for an abstract class the concrete one the object's name names (ScreenClasses.Concrete); else null.</summary>
		Component Grow(Type type)
		{
			if (!_blank || _destroyed) return null;
			if (CanGrow(type)) return Add(type);
			Type concrete = type.IsAbstract && typeof(Component).IsAssignableFrom(type) ? ScreenClasses.Concrete(name, type) : null;
			return concrete != null ? Add(concrete) : null;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			foreach (Component c in _components) if (Matches(c, type)) return c;
			// Where Unity returns null for a missing component, a blank object grows one here
			// through Grow, so the call adds a component and may run Lifecycle.Activate.
			return Grow(type);
		}
		public Component GetComponent(string type)
		{
			foreach (Component c in _components) if (IsAlive(c) && c.GetType().Name == type) return c;
			return null;
		}
		public T[] GetComponents<T>() { return _components.Where(c => Matches(c, typeof(T))).Cast<T>().ToArray(); }
		public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
		public Component[] GetComponents(Type type) { return _components.Where(c => Matches(c, type)).ToArray(); }

		/// <summary>Depth-first walk of this object and its descendants.</summary>
		internal IEnumerable<GameObject> Walk(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) yield break;
			yield return this;
			foreach (Transform child in _transform._children.ToArray())
				foreach (GameObject g in child._gameObject.Walk(includeInactive)) yield return g;
		}
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
		public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			foreach (GameObject g in Walk(includeInactive))
				foreach (Component c in g._components) if (Matches(c, type)) return c;
			return Grow(type);
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
		public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
		public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			return Walk(includeInactive).SelectMany(g => g._components.Where(c => Matches(c, type))).ToArray();
		}
		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
		public Component GetComponentInParent(Type type)
		{
			for (Transform t = _transform; !(t is null); t = t._parent)
			{
				if (!t._gameObject.activeInHierarchy && t != _transform) continue;
				foreach (Component c in t._gameObject._components) if (Matches(c, type)) return c;
			}
			return null;
		}
		public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }
		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			List<T> r = new List<T>();
			for (Transform t = _transform; !(t is null); t = t._parent)
			{
				if (!includeInactive && !t._gameObject.activeInHierarchy) continue;
				r.AddRange(t._gameObject.GetComponents<T>());
			}
			return r.ToArray();
		}
		#endregion

		#region Messages
		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool got = activeInHierarchy && Messages.SendToObject(this, methodName, value);
			if (!got && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void SendMessageUpwards(string methodName) { SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessageUpwards(string methodName, object value) { SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessageUpwards(string methodName, SendMessageOptions options) { SendMessageUpwards(methodName, null, options); }
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			bool got = false;
			for (Transform t = _transform; !(t is null); t = t._parent)
				if (t._gameObject.activeInHierarchy) got |= Messages.SendToObject(t._gameObject, methodName, value);
			if (!got && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, object value) { BroadcastMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
		public void BroadcastMessage(string methodName, object value, SendMessageOptions options)
		{
			bool got = false;
			foreach (GameObject g in Walk(false).ToList()) got |= Messages.SendToObject(g, methodName, value);
			if (!got && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}
		#endregion

		#region Find
		/// <summary>An active object by name, or by a path "A/B/C" from a root.</summary>
		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			if (name.Contains("/"))
			{
				string path = name.TrimStart('/');
				int slash = path.IndexOf('/');
				string first = slash < 0 ? path : path.Substring(0, slash);
				foreach (GameObject root in SceneRoots())
				{
					if (root.name != first || !root.activeInHierarchy) continue;
					if (slash < 0) return root;
					Transform t = root._transform.Find(path.Substring(slash + 1));
					if (!(t is null) && t._gameObject.activeInHierarchy) return t._gameObject;
				}
				return null;
			}
			foreach (GameObject g in SceneObjects()) if (g.name == name && g.activeInHierarchy) return g;
			return null;
		}
		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
		/// <summary>
		/// A tag that is not defined gives null in this stub, unlike Unity, which throws a
		/// UnityException.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag) { return SceneObjects().FirstOrDefault(g => g._tag == tag && g.activeInHierarchy); }
		public static GameObject[] FindGameObjectsWithTag(string tag) { return SceneObjects().Where(g => g._tag == tag && g.activeInHierarchy).ToArray(); }
		#endregion

		internal override void DestroyNow()
		{
			if (_destroyed) return;
			if (_inScene && activeInHierarchy) Lifecycle.Deactivate(this);
			foreach (Transform child in _transform._children.ToArray()) child._gameObject.DestroyNow();
			foreach (Component c in _components.ToArray())
			{
				if (c is Transform) continue;
				c.DestroyNow();
			}
			if (!(_transform._parent is null)) _transform._parent._children.Remove(_transform);
			_transform._parent = null;
			_transform._destroyed = true;
			_destroyed = true;
			_scene.Remove(this);
		}
	}
}
