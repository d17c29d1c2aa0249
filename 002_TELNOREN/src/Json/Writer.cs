using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Json
{
	/// <summary>
	/// Writes values as JSON text. Pretty text puts each element and member on its own line,
	/// indented by tab per level, with " : " between name and value; compact text has no spaces
	/// or line breaks. Members are written in their order.
	/// </summary>
	public static class Writer
	{
		public static string Write(Value json, bool prettyPrint = true, string tab = "    ", int startingCapacity = 256)
		{
			StringBuilder text = new StringBuilder(startingCapacity);
			WriteValue(text, json ?? Factory.Null, prettyPrint ? 0 : -1, tab ?? string.Empty);
			return text.ToString();
		}

		/// <summary>Writes the text to the stream as UTF-8 (no byte order mark); the stream stays open.</summary>
		public static void Write(Value json, Stream stream, bool prettyPrint = true, string tab = "    ")
		{
			byte[] bytes = new UTF8Encoding(false).GetBytes(Write(json, prettyPrint, tab));
			stream.Write(bytes, 0, bytes.Length);
			stream.Flush();
		}

		#region Implementation

		// indent -1 means compact.
		private static void WriteValue(StringBuilder text, Value value, int indent, string tab)
		{
			switch (value.Type)
			{
				case ValueType.Boolean:
					text.Append(value.AsBoolean ? "true" : "false");
					break;
				case ValueType.Int:
				case ValueType.Long:
					text.Append(value.AsString);
					break;
				case ValueType.Float:
					text.Append(FormatFloat(value.AsFloat));
					break;
				case ValueType.String:
					WriteString(text, value.AsString);
					break;
				case ValueType.Array:
				{
					text.Append('[');
					int inner = indent >= 0 ? indent + 1 : indent;
					int count = 0;
					value.ForeachArray((i, v) =>
					{
						if (count++ > 0)
						{
							text.Append(',');
						}
						NewLine(text, inner, tab);
						WriteValue(text, v, inner, tab);
					});
					if (count > 0)
					{
						NewLine(text, indent, tab);
					}
					text.Append(']');
					break;
				}
				case ValueType.Object:
				{
					text.Append('{');
					int inner = indent >= 0 ? indent + 1 : indent;
					int count = 0;
					value.ForeachObject((name, v) =>
					{
						if (count++ > 0)
						{
							text.Append(',');
						}
						NewLine(text, inner, tab);
						WriteString(text, name);
						text.Append(indent >= 0 ? " : " : ":");
						WriteValue(text, v, inner, tab);
					});
					if (count > 0)
					{
						NewLine(text, indent, tab);
					}
					text.Append('}');
					break;
				}
				default:
					text.Append("null");
					break;
			}
		}

		/// <summary>Shortest text that reads back to the same float; whole values keep a ".0" so they read back as Float.</summary>
		private static string FormatFloat(float f)
		{
			if (float.IsNaN(f) || float.IsInfinity(f))
			{
				return "0";
			}
			string s = f.ToString("R", CultureInfo.InvariantCulture);
			if (s.IndexOf('.') < 0 && s.IndexOf('E') < 0)
			{
				s += ".0";
			}
			return s;
		}

		private static void WriteString(StringBuilder text, string s)
		{
			text.Append('"');
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				switch (c)
				{
					case '"': text.Append("\\\""); break;
					case '\\': text.Append("\\\\"); break;
					case '\n': text.Append("\\n"); break;
					case '\r': text.Append("\\r"); break;
					case '\t': text.Append("\\t"); break;
					case '\b': text.Append("\\b"); break;
					case '\f': text.Append("\\f"); break;
					default:
						if (c < ' ')
						{
							text.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
						}
						else
						{
							text.Append(c);
						}
						break;
				}
			}
			text.Append('"');
		}

		private static void NewLine(StringBuilder text, int indent, string tab)
		{
			if (indent < 0)
			{
				return;
			}
			text.Append('\n');
			for (int i = 0; i < indent; i++)
			{
				text.Append(tab);
			}
		}

		#endregion
	}
}
