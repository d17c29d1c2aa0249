// Stand-in for the Unity engine: the children that the game's code finds by a fixed name and uses at once. A prefab's art holds
// the children its code looks up by a name written in the code and uses without a check (Transform.Find("MatCount").GetComponent);
// a name the code builds at run time ("Item: " + id) names a child the code made itself and makes again when it is not found, and
// one the code checks first may be missing from the art, so blank art grows only the former.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class CodeNamedChildren
	{
		static HashSet<string> _names;

		/// <summary>True when the game's components pass this name as a string literal to Transform.Find or FindChild and use the child at once.</summary>
		internal static bool Contains(string name)
		{
			if (_names == null) _names = Collect();
			return _names.Contains(name);
		}

		/// <summary>The literals loaded (ldstr) just before a call of Transform.Find or FindChild in the methods of the game's components and of the classes nested in them.</summary>
		static HashSet<string> Collect()
		{
			HashSet<string> names = new HashSet<string>();
			const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			IEnumerable<Type> types = AppDomain.CurrentDomain.GetAssemblies().Where(a => a != typeof(Object).Assembly && !a.IsDynamic)
				.SelectMany(CodeReferences.Types).Where(t => { for (Type o = t; o != null; o = o.DeclaringType) if (typeof(Component).IsAssignableFrom(o)) return true; return false; });
			foreach (Type t in types)
				foreach (MethodBase m in t.GetMethods(all).Cast<MethodBase>().Concat(t.GetConstructors(all)))
				{
					byte[] il;
					try { il = m.GetMethodBody()?.GetILAsByteArray(); } catch (Exception) { continue; }
					if (il == null) continue;
					for (int i = 0; i + 9 < il.Length; i++)
					{
						if (il[i] != 0x72 || il[i + 4] != 0x70 || (il[i + 5] != 0x28 && il[i + 5] != 0x6F)) continue;
						try
						{
							MethodBase called = m.Module.ResolveMethod(BitConverter.ToInt32(il, i + 6));
							if (called.DeclaringType == typeof(Transform) && (called.Name == "Find" || called.Name == "FindChild") && UsedAtOnce(il, i + 10))
								names.Add(m.Module.ResolveString(BitConverter.ToInt32(il, i + 1)));
						}
						catch (Exception) { }
					}
				}
			return names;
		}

		/// <summary>
		/// True when the found child is used at once, a member of it called in the same expression (FindChild("MatCount").GetComponent,
		/// FindChild("Offset").FindChild(..)): a child the code keeps to check first ("rooms without one show neither label nor lock") may be missing from the art.
		/// </summary>
		static bool UsedAtOnce(byte[] il, int next)
		{
			if (next >= il.Length) return false;
			return il[next] == 0x28 || il[next] == 0x6F || (il[next] == 0x72 && next + 5 < il.Length && (il[next + 5] == 0x28 || il[next + 5] == 0x6F));
		}
	}
}
