// Stand-in for the Unity engine: what a UI prefab that is missing art held that the code can tell, its screen class.
// A blank prefab named after a UI key (the key itself, or the key and an aspect-ratio suffix such as "_16_9", as the
// game names the Resources paths of Data/UIPrefabPaths and its bundle entries) carries the game's component class
// that declares that key in its static UIKey member, found among the loaded classes at run time. Where several
// classes declare one key, the one whose members the other classes use (the one that the live path opens).
// A blank prefab asked for an abstract component class (a screen that loads a tab's view as its abstract view class)
// carries the concrete class of that kind whose name shares the longest beginning with the prefab's name, where one does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	internal static class ScreenClasses
	{
		static Dictionary<string, Type> _byKey;
		static readonly Regex AspectSuffix = new Regex(@"_\d+_\d+$");

		/// <summary>The screen class of a blank prefab's name, or null.</summary>
		internal static Type For(string prefabName)
		{
			if (string.IsNullOrEmpty(prefabName)) return null;
			if (_byKey == null) _byKey = Collect();
			Type t;
			if (_byKey.TryGetValue(prefabName, out t) || _byKey.TryGetValue(AspectSuffix.Replace(prefabName, ""), out t)) return t;
			return null;
		}

		/// <summary>The concrete subclass of the abstract class asked that a blank prefab of this name carries, or null: the one whose name shares the longest beginning with the prefab's name, where exactly one does and it shares more than the class asked.</summary>
		internal static Type Concrete(string prefabName, Type asked)
		{
			if (string.IsNullOrEmpty(prefabName)) return null;
			var kinds = AppDomain.CurrentDomain.GetAssemblies().Where(a => a != typeof(Object).Assembly && !a.IsDynamic).SelectMany(Types)
				.Where(t => asked.IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface && !t.IsGenericTypeDefinition)
				.GroupBy(t => Shared(t.Name, prefabName)).OrderByDescending(g => g.Key).FirstOrDefault();
			return kinds != null && kinds.Count() == 1 && kinds.Key > Shared(asked.Name, prefabName) ? kinds.First() : null;
		}

		static int Shared(string a, string b)
		{
			int n = 0;
			while (n < a.Length && n < b.Length && a[n] == b[n]) n++;
			return n;
		}

		static Dictionary<string, Type> Collect()
		{
			var candidates = new Dictionary<string, List<Type>>();
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies().Where(a => a != typeof(Object).Assembly && !a.IsDynamic))
				foreach (Type t in Types(a).Where(t => typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition))
				{
					string key = KeyOf(t);
					if (key == null) continue;
					List<Type> list;
					if (!candidates.TryGetValue(key, out list)) candidates[key] = list = new List<Type>();
					list.Add(t);
				}
			return candidates.ToDictionary(kv => kv.Key, kv => kv.Value.Count == 1 ? kv.Value[0] : kv.Value.OrderByDescending(UsesFromOtherClasses).First());
		}

		static IEnumerable<Type> Types(Assembly a)
		{
			try { return a.GetTypes(); }
			catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
		}

		static string KeyOf(Type t)
		{
			const BindingFlags Static = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			try
			{
				FieldInfo f = t.GetField("UIKey", Static);
				if (f != null && f.FieldType == typeof(string)) return (string)f.GetValue(null);
				PropertyInfo p = t.GetProperty("UIKey", Static);
				if (p != null && p.PropertyType == typeof(string) && p.GetMethod != null) return (string)p.GetValue(null);
			}
			catch (Exception) { }
			return null;
		}

		/// <summary>How many of the other classes of its assembly read its fields or call its methods (call, callvirt, newobj, ldsfld, ldfld, stsfld operands in their method bodies).</summary>
		static int UsesFromOtherClasses(Type screen)
		{
			const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			var tokenOps = new HashSet<byte> { 0x28, 0x6F, 0x73, 0x7E, 0x7B, 0x80 };
			int users = 0;
			foreach (Type other in Types(screen.Assembly).Where(t => t != screen && t.DeclaringType != screen))
			{
				bool uses = false;
				foreach (MethodBase m in other.GetMethods(All).Cast<MethodBase>().Concat(other.GetConstructors(All)))
				{
					byte[] il;
					try { il = m.GetMethodBody()?.GetILAsByteArray(); } catch (Exception) { continue; }
					if (il == null) continue;
					for (int i = 0; i + 4 < il.Length && !uses; i++)
					{
						if (!tokenOps.Contains(il[i]) || (il[i + 4] != 0x0A && il[i + 4] != 0x06 && il[i + 4] != 0x04)) continue;
						try { uses = m.Module.ResolveMember(BitConverter.ToInt32(il, i + 1))?.DeclaringType == screen; }
						catch (Exception) { }
					}
					if (uses) break;
				}
				if (uses) users++;
			}
			return users;
		}
	}
}
