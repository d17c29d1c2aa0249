// Stand-in for the Unity engine: what the game's compiled code names, read from its method bodies, for the rules of blank
// art that follow the code (ScreenClasses, CodeMadeComponents).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class CodeReferences
	{
		const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		/// <summary>call, callvirt, newobj, ldsfld, ldfld, stsfld: the opcodes whose operand is a member token.</summary>
		static readonly HashSet<byte> MemberOps = new HashSet<byte> { 0x28, 0x6F, 0x73, 0x7E, 0x7B, 0x80 };
		/// <summary>The token tables of members: MemberRef, MethodDef, FieldDef, MethodSpec (a generic method's instantiation).</summary>
		static readonly HashSet<byte> MemberTables = new HashSet<byte> { 0x0A, 0x06, 0x04, 0x2B };

		/// <summary>The assembly's types that load.</summary>
		internal static IEnumerable<Type> Types(Assembly a)
		{
			try { return a.GetTypes(); }
			catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
		}

		/// <summary>The type's own methods and constructors that have a body, with its IL.</summary>
		internal static IEnumerable<KeyValuePair<MethodBase, byte[]>> Bodies(Type t)
		{
			foreach (MethodBase m in t.GetMethods(All).Cast<MethodBase>().Concat(t.GetConstructors(All)))
			{
				byte[] il;
				try { il = m.GetMethodBody()?.GetILAsByteArray(); } catch (Exception) { continue; }
				if (il != null) yield return new KeyValuePair<MethodBase, byte[]>(m, il);
			}
		}

		/// <summary>The members that the type's own methods and constructors call or whose fields they use, in the order met.</summary>
		internal static IEnumerable<MemberInfo> Referenced(Type t)
		{
			foreach (KeyValuePair<MethodBase, byte[]> body in Bodies(t))
			{
				MethodBase m = body.Key;
				byte[] il = body.Value;
				for (int i = 0; i + 4 < il.Length; i++)
				{
					if (!MemberOps.Contains(il[i]) || !MemberTables.Contains(il[i + 4])) continue;
					MemberInfo member = null;
					try { member = m.Module.ResolveMember(BitConverter.ToInt32(il, i + 1)); } catch (Exception) { }
					if (member != null) yield return member;
				}
			}
		}
	}
}
