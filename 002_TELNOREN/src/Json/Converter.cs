using System;
using System.Collections.Generic;

namespace Json
{
	/// <summary>
	/// Typed readers with fallbacks: a missing member (Null) gives the fallback instead of the
	/// zero a plain As* read gives. The one-argument forms can be passed where a
	/// Converter&lt;Value, T&gt; is asked for (e.g. AsObjectDictionary(v, Converter.AsInt)).
	/// </summary>
	public static class Converter
	{
		#region Scalars

		public static bool AsBoolean(Value v)
		{
			return AsBoolean(v, false);
		}

		public static bool AsBoolean(Value v, bool fallback)
		{
			return v == null || v.IsNull ? fallback : v.AsBoolean;
		}

		public static int AsInt(Value v)
		{
			return AsInt(v, 0);
		}

		public static int AsInt(Value v, int fallback)
		{
			return v == null || v.IsNull ? fallback : v.AsInt;
		}

		public static float AsFloat(Value v)
		{
			return AsFloat(v, 0.0f);
		}

		public static float AsFloat(Value v, float fallback)
		{
			return v == null || v.IsNull ? fallback : v.AsFloat;
		}

		public static string AsString(Value v)
		{
			return AsString(v, null);
		}

		public static string AsString(Value v, string fallback)
		{
			return v == null || v.IsNull ? fallback : v.AsString;
		}

		#endregion

		#region Enums

		public static T AsEnum<T>(Value v)
		{
			return AsEnum<T>(v, default(T));
		}

		/// <summary>
		/// An enum member read by its name (case ignored) or by its number; the fallback when the
		/// value is missing or names no member.
		/// </summary>
		public static T AsEnum<T>(Value v, T fallback)
		{
			if (v == null || !typeof(T).IsEnum)
			{
				return fallback;
			}
			if (v.IsInteger)
			{
				return (T)Enum.ToObject(typeof(T), v.AsLong);
			}
			if (v.IsString)
			{
				object parsed;
				if (Enum.TryParse(typeof(T), v.AsString.Trim(), true, out parsed))
				{
					return (T)parsed;
				}
			}
			return fallback;
		}

		/// <summary>The enum members named by an array; names that match no member are skipped.</summary>
		public static List<T> AsEnumList<T>(Value v)
		{
			if (v == null || !v.IsArray)
			{
				return null;
			}
			List<T> result = new List<T>(v.Size);
			v.ForeachArray((i, e) =>
			{
				object parsed;
				if (e.IsInteger && typeof(T).IsEnum)
				{
					result.Add((T)Enum.ToObject(typeof(T), e.AsLong));
				}
				else if (e.IsString && typeof(T).IsEnum && Enum.TryParse(typeof(T), e.AsString.Trim(), true, out parsed))
				{
					result.Add((T)parsed);
				}
			});
			return result;
		}

		#endregion

		#region Objects and collections

		/// <summary>converter's result for the value; default(T) when the value is missing.</summary>
		public static T AsObject<T>(Value v, Converter<Value, T> converter)
		{
			return v == null || v.IsNull ? default(T) : converter(v);
		}

		/// <summary>Each element of an array through converter; null when the value is not an array.</summary>
		public static T[] AsObjectArray<T>(Value v, Converter<Value, T> converter)
		{
			if (v == null || !v.IsArray)
			{
				return null;
			}
			T[] result = new T[v.Size];
			v.ForeachArray((i, e) => result[i] = converter(e));
			return result;
		}

		/// <summary>Each element of an array through converter; null when the value is not an array.</summary>
		public static List<T> AsObjectList<T>(Value v, Converter<Value, T> converter)
		{
			if (v == null || !v.IsArray)
			{
				return null;
			}
			List<T> result = new List<T>(v.Size);
			v.ForeachArray((i, e) => result.Add(converter(e)));
			return result;
		}

		/// <summary>
		/// Each member of an object through converter, under its name; null when the value is not
		/// an object.
		/// </summary>
		public static Dictionary<string, T> AsObjectDictionary<T>(Value v, Converter<Value, T> converter)
		{
			if (v == null || !v.IsObject)
			{
				return null;
			}
			Dictionary<string, T> result = new Dictionary<string, T>(v.Size);
			v.ForeachObject((k, e) => result[k] = converter(e));
			return result;
		}

		/// <summary>The elements of an array as strings; null when the value is not an array.</summary>
		public static string[] AsStringArray(Value v)
		{
			return AsObjectArray<string>(v, e => e.AsString);
		}

		/// <summary>The elements of an array as strings; the fallback when the value is not an array.</summary>
		public static string[] AsStringArray(Value v, string[] fallback)
		{
			return AsStringArray(v) ?? fallback;
		}

		public static List<string> AsStringList(Value v)
		{
			return AsStringList(v, null);
		}

		/// <summary>The elements of an array as strings; the fallback when the value is not an array.</summary>
		public static List<string> AsStringList(Value v, List<string> fallback)
		{
			return AsObjectList<string>(v, e => e.AsString) ?? fallback;
		}

		#endregion
	}
}
