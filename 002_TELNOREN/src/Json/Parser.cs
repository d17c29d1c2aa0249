/*
 * Turns JSON text into Value trees with a hand-written recursive descent reader, and turns C#
 * objects into the same trees by reflection. Parse hands the text to ReadValue, which chooses
 * ReadObject, ReadArray, ReadString, ReadNumber or Expect from the first non-space character. All
 * of these share one position passed by ref and leave it just past what they consumed. Error turns
 * that position into a line and column. ParseObject recurses over an object graph, and
 * ParseMembers reads the fields and properties of any type it has no special case for.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace Json
{
	/// <summary>
	/// Reads JSON text into values, and plain C# objects into values (ParseObject).
	/// </summary>
	public static class Parser
	{
		/// <summary>Thrown for text that is not JSON; the message tells the line and column.</summary>
		public class ParseException : Exception
		{
			public ParseException(string message) : base(message)
			{
			}
		}

		#region Text

		/// <summary>
		/// The value the text holds. Null or empty text gives Null; anything but white space after
		/// the value is an error. Objects keep their members in the order of the text; a repeated
		/// name keeps the last value.
		/// </summary>
		public static Value Parse(this string json)
		{
			// Text made only of white space is not caught here: ReadValue throws Unexpected end of
			// text for it.
			if (string.IsNullOrEmpty(json))
			{
				return Factory.Null;
			}
			int pos = 0;
			Value result = ReadValue(json, ref pos);
			SkipWhiteSpace(json, ref pos);
			if (pos != json.Length)
			{
				throw Error(json, pos, "Text after the end of the value");
			}
			return result;
		}

		private static Value ReadValue(string json, ref int pos)
		{
			SkipWhiteSpace(json, ref pos);
			if (pos >= json.Length)
			{
				throw Error(json, pos, "Unexpected end of text");
			}
			char c = json[pos];
			switch (c)
			{
				case '{':
					return ReadObject(json, ref pos);
				case '[':
					return ReadArray(json, ref pos);
				case '"':
					return Factory.CreateString(ReadString(json, ref pos));
				case 't':
					// Expect checks the whole word, so "tru" or "trux" fails here. "truex" passes
					// Expect and fails later at the x.
					Expect(json, ref pos, "true");
					return Factory.CreateBoolean(true);
				case 'f':
					Expect(json, ref pos, "false");
					return Factory.CreateBoolean(false);
				case 'n':
					Expect(json, ref pos, "null");
					return Factory.Null;
				default:
					if (c == '-' || (c >= '0' && c <= '9'))
					{
						return ReadNumber(json, ref pos);
					}
					throw Error(json, pos, "Unexpected character '" + c + "'");
			}
		}

		private static Value ReadObject(string json, ref int pos)
		{
			Value result = Factory.CreateObject();
			pos++; // {
			SkipWhiteSpace(json, ref pos);
			if (pos < json.Length && json[pos] == '}')
			{
				pos++;
				return result;
			}
			while (true)
			{
				// A trailing comma, as in {"a":1,}, reaches this check with '}' and throws
				// Expected a member name.
				SkipWhiteSpace(json, ref pos);
				if (pos >= json.Length || json[pos] != '"')
				{
					throw Error(json, pos, "Expected a member name");
				}
				string name = ReadString(json, ref pos);
				SkipWhiteSpace(json, ref pos);
				if (pos >= json.Length || json[pos] != ':')
				{
					throw Error(json, pos, "Expected ':' after a member name");
				}
				pos++;
				result[name] = ReadValue(json, ref pos);
				SkipWhiteSpace(json, ref pos);
				if (pos < json.Length && json[pos] == ',')
				{
					pos++;
					continue;
				}
				if (pos < json.Length && json[pos] == '}')
				{
					pos++;
					return result;
				}
				throw Error(json, pos, "Expected ',' or '}' in an object");
			}
		}

		private static Value ReadArray(string json, ref int pos)
		{
			List<Value> items = new List<Value>();
			pos++; // [
			SkipWhiteSpace(json, ref pos);
			if (pos < json.Length && json[pos] == ']')
			{
				pos++;
				return Factory.CreateArray(items);
			}
			while (true)
			{
				// After a comma ReadValue must find a value, so [1,] throws Unexpected character
				// ']'.
				items.Add(ReadValue(json, ref pos));
				SkipWhiteSpace(json, ref pos);
				if (pos < json.Length && json[pos] == ',')
				{
					pos++;
					continue;
				}
				if (pos < json.Length && json[pos] == ']')
				{
					pos++;
					return Factory.CreateArray(items);
				}
				throw Error(json, pos, "Expected ',' or ']' in an array");
			}
		}

		private static string ReadString(string json, ref int pos)
		{
			// start is kept so that an unterminated string is reported where it opened, not at the
			// end of the text.
			int start = pos;
			pos++; // opening quote
			StringBuilder result = new StringBuilder();
			while (pos < json.Length)
			{
				char c = json[pos++];
				if (c == '"')
				{
					return result.ToString();
				}
				if (c != '\\')
				{
					// Raw control characters and line breaks inside the quotes are kept as they
					// are.
					result.Append(c);
					continue;
				}
				if (pos >= json.Length)
				{
					// A backslash as the last character falls through to the Unterminated string
					// error.
					break;
				}
				char e = json[pos++];
				switch (e)
				{
					case '"': result.Append('"'); break;
					case '\\': result.Append('\\'); break;
					case '/': result.Append('/'); break;
					case 'b': result.Append('\b'); break;
					case 'f': result.Append('\f'); break;
					case 'n': result.Append('\n'); break;
					case 'r': result.Append('\r'); break;
					case 't': result.Append('\t'); break;
					case 'u':
					{
						int code;
						if (pos + 4 > json.Length ||
							!int.TryParse(json.Substring(pos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
						{
							throw Error(json, pos, "Bad \\u escape");
						}
						// A surrogate pair comes as two escapes and is joined by appending both halves.
						result.Append((char)code);
						pos += 4;
						break;
					}
					default:
						throw Error(json, pos - 1, "Unknown escape '\\" + e + "'");
				}
			}
			throw Error(json, start, "Unterminated string");
		}

		/// <summary>
		/// A number with '.', 'e' or 'E' is a Float; a whole number is an Int when it fits 32 bits,
		/// else a Long.
		/// </summary>
		private static Value ReadNumber(string json, ref int pos)
		{
			int start = pos;
			bool real = false;
			// The scan is loose. It takes any run of digits, '.', 'e', 'E', and signs that follow
			// an exponent letter, and leaves the checking to the TryParse calls below.
			if (json[pos] == '-')
			{
				pos++;
			}
			while (pos < json.Length)
			{
				char c = json[pos];
				if (c >= '0' && c <= '9')
				{
					pos++;
				}
				else if (c == '.' || c == 'e' || c == 'E' || ((c == '+' || c == '-') && (json[pos - 1] == 'e' || json[pos - 1] == 'E')))
				{
					real = true;
					pos++;
				}
				else
				{
					break;
				}
			}
			string text = json.Substring(start, pos - start);
			if (!real)
			{
				long whole;
				// 3000000000 fits a long but not an int, so it becomes a Long; 12 becomes an Int.
				if (long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out whole))
				{
					if (whole >= int.MinValue && whole <= int.MaxValue)
					{
						return Factory.CreateInt((int)whole);
					}
					return Factory.CreateLong(whole);
				}
			}
			// Whole numbers beyond a long fall through to here, so 99999999999999999999 gives a
			// Float of about 1E+20. Text such as "-" or "1.2.3" fails both parses and throws.
			float f;
			if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out f))
			{
				return Factory.CreateFloat(f);
			}
			throw Error(json, start, "Bad number '" + text + "'");
		}

		private static void Expect(string json, ref int pos, string word)
		{
			if (string.CompareOrdinal(json, pos, word, 0, word.Length) != 0)
			{
				throw Error(json, pos, "Unexpected word");
			}
			pos += word.Length;
		}

		private static void SkipWhiteSpace(string json, ref int pos)
		{
			while (pos < json.Length && char.IsWhiteSpace(json[pos]))
			{
				pos++;
			}
		}

		private static ParseException Error(string json, int pos, string what)
		{
			int line = 1;
			int column = 1;
			for (int i = 0; i < pos && i < json.Length; i++)
			{
				if (json[i] == '\n')
				{
					line++;
					column = 1;
				}
				else
				{
					column++;
				}
			}
			return new ParseException(what + " at line " + line + " column " + column);
		}

		#endregion

		#region Objects

		/// <summary>
		/// A value made from a C# object: values stay as they are; bool, int, long, float, double
		/// and string become scalars; enums their names; dictionaries objects (keys by ToString);
		/// lists and arrays arrays; any other object an object of its [Parsable] fields and
		/// properties under their JSON names, or of all its public ones when none is marked
		/// ([NonParsable] ones are left out).
		/// </summary>
		public static Value ParseObject(object obj)
		{
			if (obj == null)
			{
				return Factory.Null;
			}
			Value value = obj as Value;
			if (value != null)
			{
				return value;
			}
			// String is checked before IEnumerable, which it also implements.
			if (obj is string)
			{
				return Factory.CreateString((string)obj);
			}
			if (obj is bool)
			{
				return Factory.CreateBoolean((bool)obj);
			}
			if (obj is int || obj is short || obj is byte || obj is sbyte || obj is ushort)
			{
				return Factory.CreateInt(Convert.ToInt32(obj, CultureInfo.InvariantCulture));
			}
			// uint goes to Long because its upper half does not fit an int.
			if (obj is long || obj is uint)
			{
				return Factory.CreateLong(Convert.ToInt64(obj, CultureInfo.InvariantCulture));
			}
			// double is narrowed to float, so digits beyond float precision are lost.
			if (obj is float || obj is double)
			{
				return Factory.CreateFloat(Convert.ToSingle(obj, CultureInfo.InvariantCulture));
			}
			Type type = obj.GetType();
			if (type.IsEnum)
			{
				return Factory.CreateString(obj.ToString());
			}
			// Dictionaries are checked before IEnumerable, which IDictionary extends. A null value
			// gives Null, and keys whose ToString results match overwrite each other.
			IDictionary dictionary = obj as IDictionary;
			if (dictionary != null)
			{
				Value result = Factory.CreateObject();
				foreach (DictionaryEntry entry in dictionary)
				{
					result[entry.Key.ToString()] = ParseObject(entry.Value);
				}
				return result;
			}
			IEnumerable list = obj as IEnumerable;
			if (list != null)
			{
				List<Value> items = new List<Value>();
				foreach (object item in list)
				{
					items.Add(ParseObject(item));
				}
				return Factory.CreateArray(items);
			}
			return ParseMembers(obj, type);
		}

		private static Value ParseMembers(object obj, Type type)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			List<MemberInfo> members = new List<MemberInfo>();
			bool anyTagged = false;
			// Walks from the type up to object with DeclaredOnly, so each member is listed once,
			// derived type first. A base member that shares a name is written later, so its value
			// wins.
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				foreach (MemberInfo m in t.GetMembers(flags | BindingFlags.DeclaredOnly))
				{
					if (m is FieldInfo || (m is PropertyInfo && ((PropertyInfo)m).GetIndexParameters().Length == 0 && ((PropertyInfo)m).GetGetMethod(true) != null))
					{
						members.Add(m);
						// One [Parsable] member anywhere in the hierarchy switches the whole
						// object to tagged members only.
						anyTagged |= Attribute.IsDefined(m, typeof(ParsableAttribute));
					}
				}
			}
			Value result = Factory.CreateObject();
			foreach (MemberInfo m in members)
			{
				// Compiler-generated members, such as the backing fields of auto-properties, are
				// skipped so that a property is not written twice.
				if (Attribute.IsDefined(m, typeof(NonParsableAttribute)) || m.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false))
				{
					continue;
				}
				ParsableAttribute parsable = (ParsableAttribute)Attribute.GetCustomAttribute(m, typeof(ParsableAttribute));
				FieldInfo field = m as FieldInfo;
				PropertyInfo property = m as PropertyInfo;
				// Untagged members are skipped when anything is tagged, and otherwise when the
				// field or getter is not public. Private tagged members are still written.
				if (parsable == null && (anyTagged || (field != null ? !field.IsPublic : !property.GetGetMethod(true).IsPublic)))
				{
					continue;
				}
				string name = parsable != null && !string.IsNullOrEmpty(parsable.Name) ? parsable.Name : m.Name;
				object memberValue = field != null ? field.GetValue(obj) : property.GetValue(obj, null);
				result[name] = ParseObject(memberValue);
			}
			return result;
		}

		#endregion
	}
}
