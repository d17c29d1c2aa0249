// Stand-in for the Unity engine (UnityEngine.Object): the base of every engine object; a destroyed object compares equal to null.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int _nextId;
		/// <summary>
		/// IDs here count up from 1 in creation order, while Unity assigns its own IDs, negative
		/// for objects made at run time.
		/// </summary>
		internal int _id = System.Threading.Interlocked.Increment(ref _nextId);
		internal bool _destroyed;
		string _name = "";

		public HideFlags hideFlags { get; set; }

		public string name { get { return ObjectNameGet(); } set { ObjectNameSet(value); } }
		internal virtual string ObjectNameGet() { return _name; }
		internal virtual void ObjectNameSet(string value) { _name = value ?? ""; }

		public int GetInstanceID() { return _id; }
		public override int GetHashCode() { return _id; }
		public override bool Equals(object other) { Object o = other as Object; return (o is null && other != null) ? false : this == o; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		internal static bool IsAlive(Object o) { return !(o is null) && !o._destroyed; }

		public static bool operator ==(Object x, Object y)
		{
			bool xa = IsAlive(x), ya = IsAlive(y);
			if (!xa || !ya) return xa == ya && (!xa || ReferenceEquals(x, y));
			return ReferenceEquals(x, y);
		}
		public static bool operator !=(Object x, Object y) { return !(x == y); }
		public static implicit operator bool(Object o) { return IsAlive(o); }

		#region Destroy
		/// <summary>Destroys the object at the end of the current frame (or after t seconds).</summary>
		public static void Destroy(Object obj, float t) { if (IsAlive(obj)) FrameLoop.QueueDestroy(obj, t); }
		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void DestroyObject(Object obj, float t) { Destroy(obj, t); }
		public static void DestroyObject(Object obj) { Destroy(obj, 0f); }
		/// <summary>
		/// allowDestroyingAssets is ignored here, so an asset is destroyed like any scene object.
		/// Unity refuses to destroy an asset unless it is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { if (IsAlive(obj)) obj.DestroyNow(); }
		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
		internal virtual void DestroyNow() { _destroyed = true; }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
			if (!(go is null)) go.transform.root.gameObject._dontDestroyOnLoad = true;
		}
		#endregion

		#region Instantiate
		public static Object Instantiate(Object original) { return Cloner.Clone(original, null, false, null, null); }
		public static Object Instantiate(Object original, Transform parent) { return Cloner.Clone(original, parent, false, null, null); }
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Cloner.Clone(original, parent, instantiateInWorldSpace, null, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Clone(original, null, false, position, rotation); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Cloner.Clone(original, parent, false, position, rotation); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original, null, false, null, null); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Cloner.Clone(original, parent, false, null, null); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Cloner.Clone(original, parent, worldPositionStays, null, null); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Cloner.Clone(original, null, false, position, rotation); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Cloner.Clone(original, parent, false, position, rotation); }
		#endregion

		#region Find
		/// <summary>Every live object of the type that belongs to an active object in the scene.</summary>
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in GameObject.SceneObjects())
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go._components)
					if (IsAlive(c) && type.IsInstanceOfType(c)) found.Add(c);
			}
			foreach (ScriptableObject so in ScriptableObject._live)
				if (IsAlive(so) && type.IsInstanceOfType(so)) found.Add(so);
			return found.ToArray();
		}
		public static T[] FindObjectsOfType<T>() where T : Object { return Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o); }
		public static Object FindObjectOfType(Type type)
		{
			Object[] all = FindObjectsOfType(type);
			if (all.Length > 0) return all[0];
			// A loaded scene is blank art: asked for a component it does not hold, it grows one, as a blank prefab does;
			// not one of a class the code adds itself to objects it makes (CodeMadeComponents), which art does not hold.
			GameObject root = SceneManagement.SceneManager._activeRoot;
			// Unity returns null when no live object matches; only this stub falls back to the
			// active root's GetComponent.
			return IsAlive(root) && typeof(Component).IsAssignableFrom(type) && !CodeMadeComponents.Contains(type) ? root.GetComponent(type) : null;
		}
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		#endregion
	}

	[Flags]
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
}
