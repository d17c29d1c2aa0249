using System.Collections.Generic;

namespace Json
{
	/// <summary>Makes values. Values made here can be changed through their indexers.</summary>
	public static class Factory
	{
		/// <summary>The one null value; what every missing member reads as.</summary>
		public static readonly Value Null = new NullValue();

		public static Value CreateBoolean(bool value)
		{
			return new BooleanValue(value);
		}

		public static Value CreateInt(int value)
		{
			return new IntValue(value);
		}

		public static Value CreateLong(long value)
		{
			return new LongValue(value);
		}

		public static Value CreateFloat(float value)
		{
			return new FloatValue(value);
		}

		/// <summary>A null string becomes the empty string.</summary>
		public static Value CreateString(string value)
		{
			return new StringValue(value);
		}

		/// <summary>An array holding the given elements (copied), or an empty one.</summary>
		public static Value CreateArray(List<Value> value = null)
		{
			return new ArrayValue(value);
		}

		/// <summary>An object holding the given members (copied), or an empty one.</summary>
		public static Value CreateObject(Dictionary<string, Value> value = null)
		{
			return new ObjectValue(value);
		}

		/// <summary>
		/// A deep copy that can be changed without touching the original (also the way to get a
		/// changeable copy of a compiled value).
		/// </summary>
		public static Value Clone(Value value)
		{
			if (value == null)
			{
				return Null;
			}
			switch (value.Type)
			{
				case ValueType.Boolean:
					return CreateBoolean(value.AsBoolean);
				case ValueType.Int:
					return CreateInt(value.AsInt);
				case ValueType.Long:
					return CreateLong(value.AsLong);
				case ValueType.Float:
					return CreateFloat(value.AsFloat);
				case ValueType.String:
					return CreateString(value.AsString);
				case ValueType.Array:
				{
					List<Value> items = new List<Value>(value.Size);
					value.ForeachArray((i, v) => items.Add(Clone(v)));
					return CreateArray(items);
				}
				case ValueType.Object:
				{
					Value obj = CreateObject();
					value.ForeachObject((k, v) => obj[k] = Clone(v));
					return obj;
				}
				default:
					return Null;
			}
		}
	}
}
