// Stand-in for the Unity engine: what a scene that is missing art did not hold. A scene holds the components its art
// placed; a component class that the game's code itself adds to objects (GameObject.AddComponent<T> in its method bodies,
// as a tool makes its manager on a new object when it finds none) is not asked of a blank scene, which grows only art.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class CodeMadeComponents
	{
		static readonly Dictionary<Assembly, HashSet<Type>> _byAssembly = new Dictionary<Assembly, HashSet<Type>>();

		/// <summary>True when the code of the class's own assembly adds it with AddComponent&lt;T&gt;.</summary>
		internal static bool Contains(Type type)
		{
			HashSet<Type> made;
			lock (_byAssembly)
				if (!_byAssembly.TryGetValue(type.Assembly, out made)) _byAssembly[type.Assembly] = made = Collect(type.Assembly);
			return made.Contains(type);
		}

		/// <summary>The type arguments of every AddComponent&lt;T&gt; call (call/callvirt of a method instantiation) in the assembly's method bodies.</summary>
		static HashSet<Type> Collect(Assembly assembly)
		{
			const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			var made = new HashSet<Type>();
			Type[] types;
			try { types = assembly.GetTypes(); }
			catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
			foreach (Type t in types)
				foreach (MethodBase m in t.GetMethods(All).Cast<MethodBase>().Concat(t.GetConstructors(All)))
				{
					byte[] il;
					try { il = m.GetMethodBody()?.GetILAsByteArray(); } catch (Exception) { continue; }
					if (il == null) continue;
					for (int i = 0; i + 4 < il.Length; i++)
					{
						if ((il[i] != 0x28 && il[i] != 0x6F) || il[i + 4] != 0x2B) continue;
						try
						{
							MethodInfo called = m.Module.ResolveMethod(BitConverter.ToInt32(il, i + 1)) as MethodInfo;
							if (called != null && called.Name == "AddComponent" && called.IsGenericMethod && !called.GetGenericArguments()[0].IsGenericParameter)
								made.Add(called.GetGenericArguments()[0]);
						}
						catch (Exception) { }
					}
				}
			return made;
		}
	}
}
