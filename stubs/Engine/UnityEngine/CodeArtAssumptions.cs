// Stand-in for the Unity engine: what the game's code asks of a prefab's children and fields, read from its method bodies, for the
// rules of blank art. A prefab's art holds the children its code looks up by a name written in the code and uses without a check
// (Transform.Find("MatCount").GetComponent); a name the code builds at run time ("Item: " + id) names a child the code made itself
// and makes again when it is not found, and one the code checks first may be missing from the art, so blank art grows only the
// former. A serialized field holds in the art an object of the class the code takes it as ("activeSprite as UISprite"), an int that
// the code divides by is 1, not 0 (a grid's maxPerLine), and an array that it cycles through by index holds one blank value (row sprite names).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class CodeArtAssumptions
	{
		static HashSet<string> _names;
		static Dictionary<string, Type> _casts;
		static HashSet<string> _divisors;

		/// <summary>True when the game's components pass this name as a string literal to Transform.Find or FindChild and use the child at once.</summary>
		internal static bool NamesChild(string name)
		{
			if (_names == null) Collect();
			return _names.Contains(name);
		}

		/// <summary>The subclass of the field's type that the game's components cast the field's value to (isinst or castclass just after ldfld), or null.</summary>
		internal static Type CastOf(FieldInfo field)
		{
			if (_casts == null) Collect();
			Type t;
			return _casts.TryGetValue(Key(field), out t) ? t : null;
		}

		/// <summary>True when the game's components divide by the int field, or take an index modulo the array field's length (cycle through it).</summary>
		internal static bool Divides(FieldInfo field)
		{
			if (_divisors == null) Collect();
			return _divisors.Contains(Key(field));
		}

		/// <summary>Reads the methods of the game's components and of the classes nested in them.</summary>
		static void Collect()
		{
			HashSet<string> names = new HashSet<string>();
			Dictionary<string, Type> casts = new Dictionary<string, Type>();
			HashSet<string> divisors = new HashSet<string>();
			IEnumerable<Type> types = AppDomain.CurrentDomain.GetAssemblies().Where(a => a != typeof(Object).Assembly && !a.IsDynamic)
				.SelectMany(CodeReferences.Types).Where(t => { for (Type o = t; o != null; o = o.DeclaringType) if (typeof(Component).IsAssignableFrom(o)) return true; return false; });
			foreach (KeyValuePair<MethodBase, byte[]> body in types.SelectMany(CodeReferences.Bodies))
			{
				Module module = body.Key.Module;
				byte[] il = body.Value;
				for (int i = 0; i + 9 < il.Length; i++)
				{
					bool ldfld = il[i] == 0x7B && (il[i + 4] == 0x04 || il[i + 4] == 0x0A);
					try
					{
						// ldstr "name"; call(virt) Transform.Find/FindChild
						if (il[i] == 0x72 && il[i + 4] == 0x70 && (il[i + 5] == 0x28 || il[i + 5] == 0x6F))
						{
							MethodBase called = module.ResolveMethod(BitConverter.ToInt32(il, i + 6));
							if (called.DeclaringType == typeof(Transform) && (called.Name == "Find" || called.Name == "FindChild") && UsedAtOnce(il, i + 10))
								names.Add(module.ResolveString(BitConverter.ToInt32(il, i + 1)));
						}
						// ldfld field; isinst/castclass type
						else if (ldfld && (il[i + 5] == 0x75 || il[i + 5] == 0x74))
						{
							FieldInfo f = module.ResolveField(BitConverter.ToInt32(il, i + 1));
							Type to = module.ResolveType(BitConverter.ToInt32(il, i + 6));
							if (to != f.FieldType && f.FieldType.IsAssignableFrom(to) && typeof(Component).IsAssignableFrom(to) && !to.IsAbstract)
								casts[Key(f)] = to;
						}
						// ldfld int; div or rem: a divisor. ldfld array; ldlen; conv.i4; rem: an array cycled through by index.
						else if (ldfld && (il[i + 5] == 0x5B || il[i + 5] == 0x5D || (il[i + 5] == 0x8E && il[i + 6] == 0x69 && il[i + 7] == 0x5D)))
						{
							FieldInfo f = module.ResolveField(BitConverter.ToInt32(il, i + 1));
							if (f.FieldType == typeof(int) || f.FieldType.IsArray) divisors.Add(Key(f));
						}
					}
					catch (Exception) { }
				}
			}
			_divisors = divisors;
			_casts = casts;
			_names = names;
		}

		/// <summary>A field's key: the same field, whether resolved from a method body or read from its class.</summary>
		static string Key(FieldInfo field)
		{
			return field.DeclaringType.FullName + "." + field.Name;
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
