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

		/// <summary>The type arguments of every AddComponent&lt;T&gt; call in the assembly's method bodies.</summary>
		static HashSet<Type> Collect(Assembly assembly)
		{
			return new HashSet<Type>(CodeReferences.Types(assembly).SelectMany(CodeReferences.Referenced).OfType<MethodInfo>()
				.Where(m => m.Name == "AddComponent" && m.IsGenericMethod && !m.GetGenericArguments()[0].IsGenericParameter)
				.Select(m => m.GetGenericArguments()[0]));
		}
	}
}
