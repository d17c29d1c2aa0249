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
		static List<Type> _gameComponents;

		/// <summary>The game's concrete component classes (of the loaded assemblies but this stand-in's).</summary>
		static List<Type> GameComponents
		{
			get
			{
				return _gameComponents ?? (_gameComponents = AppDomain.CurrentDomain.GetAssemblies().Where(a => a != typeof(Object).Assembly && !a.IsDynamic)
					.SelectMany(CodeReferences.Types).Where(t => typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface && !t.IsGenericTypeDefinition).ToList());
			}
		}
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
			var kinds = GameComponents.Where(asked.IsAssignableFrom)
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
			foreach (Type t in GameComponents)
			{
				string key = KeyOf(t);
				if (key == null) continue;
				List<Type> list;
				if (!candidates.TryGetValue(key, out list)) candidates[key] = list = new List<Type>();
				list.Add(t);
			}
			return candidates.ToDictionary(kv => kv.Key, kv => kv.Value.Count == 1 ? kv.Value[0] : kv.Value.OrderByDescending(UsesFromOtherClasses).First());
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

		/// <summary>How many of the other classes of its assembly read its fields or call its methods.</summary>
		static int UsesFromOtherClasses(Type screen)
		{
			return CodeReferences.Types(screen.Assembly).Where(t => t != screen && t.DeclaringType != screen)
				.Count(other => CodeReferences.Referenced(other).Any(m => m.DeclaringType == screen));
		}
	}
}
