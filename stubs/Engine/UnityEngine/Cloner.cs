// Stand-in for the Unity engine: Instantiate as a deep copy (serialized fields cloned, references inside the copy remapped), and blank placeholders for missing art.
// Serialized arrays on blank art (one rule): a component grown on a blank object, which stands for a prefab's component whose
// fields the art would fill, gets for each empty serialized array of objects or components (GameObject, Transform or a
// concrete component class) eight blank elements, blank children named after the field and the index ("chatLineBuffer[0]"),
// enough for what the code indexes without knowing the art (lines of a ticker, sectors of a wheel, slots of a 3-on-3
// layout); an array the class itself makes with a length (new StoreCardHub[4]) keeps it, its empty slots blank elements; every
// other serialized array is empty (one blank value where the code cycles through it by index, CodeArtAssumptions) and every
// serialized list is empty, never null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
		{
			if (!Object.IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
			if (srcGo is null)
			{
				// a ScriptableObject or an asset: a field-wise copy
				Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
				Dictionary<object, object> m = new Dictionary<object, object>(ReferenceEqualityComparer.Instance) { { original, copy } };
				CopyFields(original, copy, m, 0);
				copy.name = original.name + "(Clone)";
				return copy;
			}

			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject root = CopyObjects(srcGo, map);
			foreach (KeyValuePair<object, object> pair in map.ToList())
				if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map, 0);
			root.name = srcGo.name + "(Clone)";

			Transform rt = root.transform;
			if (position.HasValue) { rt.localPosition = position.Value; rt.localRotation = rotation.Value; }
			if (!(parent is null))
			{
				if (worldStays || position.HasValue) rt.SetParent(parent, true);
				else rt.SetParent(parent, false);
			}
			// now that every field is set: the copy joins the scene and wakes up
			foreach (GameObject g in root.Walk(true)) Join(g);
			if (root.activeInHierarchy) Lifecycle.Activate(root);
			return (Object)map[original];
		}

		static void Join(GameObject g) { g.JoinScene(); }

		/// <summary>Copies the object tree (objects and empty components) out of the scene, filling map.</summary>
		static GameObject CopyObjects(GameObject src, Dictionary<object, object> map)
		{
			GameObject dst = new GameObject(src.name, false);
			dst._activeSelf = src._activeSelf;
			dst.layer = src.layer;
			dst.tag = src.tag;
			dst._blank = src._blank;
			dst.hideFlags = src.hideFlags;
			map[src] = dst;
			Transform st = src.transform, dt = dst.transform;
			map[st] = dt;
			dt.localPosition = st.localPosition; dt.localRotation = st.localRotation; dt.localScale = st.localScale;
			foreach (Component c in src._components)
			{
				if (c is Transform || !Object.IsAlive(c)) continue;
				Component nc = (Component)Activator.CreateInstance(c.GetType(), true);
				Behaviour b = c as Behaviour;
				if (!(b is null)) ((Behaviour)nc)._enabled = b._enabled;
				dst.Attach(nc);
				map[c] = nc;
			}
			foreach (Transform child in st._children)
			{
				GameObject cc = CopyObjects(child.gameObject, map);
				cc.transform._parent = dt;
				dt._children.Add(cc.transform);
			}
			return dst;
		}

		static bool IsStandIn(Type t) { return t.Assembly == typeof(Object).Assembly; }

		/// <summary>Fields the engine would serialize: public or [SerializeField], not static, readonly, or [NonSerialized]. Stand-in types keep all their fields.</summary>
		internal static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsNotSerialized) continue;
					if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					if (IsStandIn(t) || ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsInitOnly))
						yield return f;
				}
		}

		static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
		{
			foreach (FieldInfo f in SerializedFields(src.GetType()))
			{
				try { f.SetValue(dst, CopyValue(f.GetValue(src), map, depth + 1)); }
				catch (Exception) { }
			}
		}

		static object CopyValue(object v, Dictionary<object, object> map, int depth)
		{
			if (v == null) return null;
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType) return v;
			object mapped;
			if (map.TryGetValue(v, out mapped)) return mapped;
			if (v is Object) return v;	// outside the copied tree: same reference
			if (depth > 8) return v;
			Array arr = v as Array;
			if (arr != null)
			{
				Array na = Array.CreateInstance(t.GetElementType(), arr.Length);
				for (int i = 0; i < arr.Length; i++) na.SetValue(CopyValue(arr.GetValue(i), map, depth + 1), i);
				return na;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList nl = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v) nl.Add(CopyValue(e, map, depth + 1));
				return nl;
			}
			if (t.IsSerializable || IsStandIn(t))
			{
				object n;
				try { n = Activator.CreateInstance(t, true); } catch (Exception) { return v; }
				map[v] = n;
				CopyFields(v, n, map, depth);
				return n;
			}
			return v;
		}
	}

	/// <summary>Placeholders for art that is not in the tree.</summary>
	internal static class Blanks
	{
		/// <summary>A blank prefab: an object outside the scene that grows the components asked of it.</summary>
		internal static GameObject Prefab(string name)
		{
			GameObject g = new GameObject(name, false);
			g._blank = true;
			Type screen = ScreenClasses.For(name);
			if (screen != null) g.GetComponent(screen);
			// The UI root prefab's art holds NGUI's UIRoot on its root (found by FindObjectOfType<UIRoot>, as a relaunch's UI does).
			if (name == "UIRoot") g.GetComponent(typeof(UIRoot));
			return g;
		}

		/// <summary>Gives a component on a blank object blank children for its empty serialized fields of object and component types, and its serialized arrays and lists by the rule at the top of this file.</summary>
		internal static void FillFields(Component c, int depth)
		{
			if (depth > 2) return;
			foreach (FieldInfo f in Cloner.SerializedFields(c.GetType()))
			{
				if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
				Type ft = f.FieldType;
				if (f.GetValue(c) == null && IsAsset(ft.IsArray ? ft.GetElementType() : ft)) { f.SetValue(c, BlankAssets(f.Name, ft)); continue; }
				if (f.GetValue(c) == null && (ft.IsArray || (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))))
				{
					// A serialized array or list is never null on a loaded object (see the rule at the top of this file).
					if (!ft.IsArray || !Fillable(ft.GetElementType())) { f.SetValue(c, ft.IsArray ? BlankValues(ft.GetElementType(), CodeArtAssumptions.Divides(f) ? 1 : 0) : Activator.CreateInstance(ft)); continue; }
					Array elements = Array.CreateInstance(ft.GetElementType(), BlankArrayLength);
					for (int i = 0; i < BlankArrayLength; i++) elements.SetValue(Child(c, f.Name + "[" + i + "]", ft.GetElementType(), depth), i);
					f.SetValue(c, elements);
					continue;
				}
				Array given = f.GetValue(c) as Array;
				if (given != null && Fillable(ft.GetElementType() ?? typeof(object)))
				{
					for (int i = 0; i < given.Length; i++)
						if (!Object.IsAlive(given.GetValue(i) as Object)) given.SetValue(Child(c, f.Name + "[" + i + "]", ft.GetElementType(), depth), i);
					continue;
				}
				if (ft == typeof(int) && (int)f.GetValue(c) == 0 && CodeArtAssumptions.Divides(f)) f.SetValue(c, 1);
				if (!Fillable(ft)) continue;
				if (Object.IsAlive(f.GetValue(c) as Object)) continue;
				f.SetValue(c, Child(c, f.Name, CodeArtAssumptions.CastOf(f) ?? ft, depth));
			}
		}

		/// <summary>An array of blank values (strings empty, as Unity loads them, never null).</summary>
		static Array BlankValues(Type element, int length)
		{
			Array values = Array.CreateInstance(element, length);
			if (element == typeof(string)) for (int i = 0; i < length; i++) values.SetValue(string.Empty, i);
			return values;
		}

		/// <summary>The number of blank elements of a serialized array of objects or components on blank art.</summary>
		internal const int BlankArrayLength = 8;

		static bool Fillable(Type ft)
		{
			return ft == typeof(GameObject) || (typeof(Component).IsAssignableFrom(ft) && (ft == typeof(Transform) || (!ft.IsAbstract && !ft.IsInterface)));
		}

		/// <summary>An engine asset class (a texture, cubemap, material, mesh, sound...; not an object, component or ScriptableObject).</summary>
		static bool IsAsset(Type ft)
		{
			return typeof(Object).IsAssignableFrom(ft) && ft != typeof(Object) && ft != typeof(GameObject) && !typeof(Component).IsAssignableFrom(ft)
				&& !typeof(ScriptableObject).IsAssignableFrom(ft) && !ft.IsAbstract && ft.Assembly == typeof(Object).Assembly;
		}

		/// <summary>
		/// A serialized reference to an engine asset on blank art is a blank asset of its class named after the field, as a
		/// missing asset loads; an array of them holds eight ("skyboxes[0]"), as an array of components holds blank children.
		/// </summary>
		static object BlankAssets(string name, Type ft)
		{
			if (!ft.IsArray) return Resources.Blank(name, ft);
			Array assets = Array.CreateInstance(ft.GetElementType(), BlankArrayLength);
			for (int i = 0; i < BlankArrayLength; i++) assets.SetValue(Resources.Blank(name + "[" + i + "]", ft.GetElementType()), i);
			return assets;
		}

		/// <summary>A blank child of the given name, as a prefab's art holds the children its code finds by name.</summary>
		internal static Transform NamedChild(Transform parent, string name)
		{
			GameObject child = new GameObject(name, parent._gameObject._inScene);
			child._blank = true;
			child.transform._parent = parent;
			parent._children.Add(child.transform);
			return child.transform;
		}

		/// <summary>A blank child of the component's object, given as the field's type asks: the object, its transform or a new component of that type.</summary>
		static object Child(Component c, string name, Type ft, int depth)
		{
			bool isGo = ft == typeof(GameObject);
			GameObject child = NamedChild(c.transform, name).gameObject;
			object value;
			if (isGo) value = child;
			else if (ft == typeof(Transform)) value = child.transform;
			else
			{
				Component nc = (Component)Activator.CreateInstance(ft, true);
				child.Attach(nc);
				FillFields(nc, depth + 1);
				value = nc;
				if (nc is MonoBehaviour && child._inScene && child.activeInHierarchy) Lifecycle.Activate((MonoBehaviour)nc);
			}
			return value;
		}
	}
}
