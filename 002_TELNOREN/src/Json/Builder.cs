using System;
using System.Collections.Generic;
using System.Text;

namespace Json
{
	/// <summary>
	/// A changeable value for putting JSON together: b["a"]["b"] = 1 makes the objects on the way,
	/// b["list"][2] = "x" makes the array, and plain C# values turn into values by cast
	/// ((Json.Builder)42). A member that is only read is not added, so reading b["x"] leaves b as
	/// it was until something is set under it. A Builder is itself a Value and can be written,
	/// compiled or put into another value as it is.
	/// </summary>
	public sealed class Builder : Value
	{
		#region Fields

		private Value _value = Factory.Null;

		// Where this builder goes once something is set in it, when it was handed out for a member
		// or index that does not exist yet.
		private Builder _parent;
		private string _parentKey;
		private int _parentIndex = -1;

		#endregion

		#region Construction

		public Builder()
		{
		}

		public Builder(Value value)
		{
			_value = value ?? Factory.Null;
		}

		/// <summary>An array of the items, each turned into a value by converter.</summary>
		public static Builder Build<T>(IEnumerable<T> items, Converter<T, Value> converter)
		{
			List<Value> values = new List<Value>();
			if (items != null)
			{
				foreach (T item in items)
				{
					values.Add(converter(item) ?? Factory.Null);
				}
			}
			return new Builder(Factory.CreateArray(values));
		}

		/// <summary>An object with the dictionary's keys, each value turned into a value by converter.</summary>
		public static Builder Build<T>(IDictionary<string, T> items, Converter<T, Value> converter)
		{
			Value obj = Factory.CreateObject();
			if (items != null)
			{
				foreach (KeyValuePair<string, T> pair in items)
				{
					obj[pair.Key] = converter(pair.Value);
				}
			}
			return new Builder(obj);
		}

		/// <summary>
		/// A string value of text typed by a player (names, descriptions, notices): control
		/// characters are dropped and the ends trimmed; null gives the empty string.
		/// </summary>
		public Builder CreateStringSanitized(string text)
		{
			if (text == null)
			{
				return new Builder(Factory.CreateString(string.Empty));
			}
			StringBuilder clean = new StringBuilder(text.Length);
			for (int i = 0; i < text.Length; i++)
			{
				if (!char.IsControl(text[i]))
				{
					clean.Append(text[i]);
				}
			}
			return new Builder(Factory.CreateString(clean.ToString().Trim()));
		}

		#endregion

		#region Indexers

		/// <summary>
		/// The element at index as a builder. Setting turns this value into an array first when it
		/// is not one (what it held is dropped).
		/// </summary>
		public new Builder this[int index]
		{
			get
			{
				Value v = _value[index];
				Builder b = v as Builder;
				if (b != null)
				{
					return b;
				}
				if (v.IsNull)
				{
					b = new Builder();
					b._parent = this;
					b._parentIndex = index;
					return b;
				}
				b = new Builder(v);
				SetElement(index, b);
				return b;
			}
			set { SetElement(index, value); }
		}

		/// <summary>
		/// The member key as a builder. Setting turns this value into an object first when it is
		/// not one (what it held is dropped).
		/// </summary>
		public new Builder this[string key]
		{
			get
			{
				Value v = _value[key];
				Builder b = v as Builder;
				if (b != null)
				{
					return b;
				}
				if (v.IsNull)
				{
					b = new Builder();
					b._parent = this;
					b._parentKey = key;
					return b;
				}
				b = new Builder(v);
				SetMember(key, b);
				return b;
			}
			set { SetMember(key, value); }
		}

		protected override Value GetElement(int index)
		{
			return _value[index];
		}

		protected override void SetElement(int index, Value value)
		{
			if (!_value.IsArray)
			{
				_value = Factory.CreateArray();
			}
			else if (_value is CompiledValue)
			{
				_value = Factory.Clone(_value);
			}
			_value[index] = value ?? Factory.Null;
			Attach();
		}

		protected override Value GetMember(string key)
		{
			return _value[key];
		}

		protected override void SetMember(string key, Value value)
		{
			if (!_value.IsObject)
			{
				_value = Factory.CreateObject();
			}
			else if (_value is CompiledValue)
			{
				_value = Factory.Clone(_value);
			}
			_value[key] = value ?? Factory.Null;
			Attach();
		}

		/// <summary>Puts this builder into the member or index it was handed out for.</summary>
		private void Attach()
		{
			Builder parent = _parent;
			if (parent == null)
			{
				return;
			}
			_parent = null;
			if (_parentKey != null)
			{
				parent.SetMember(_parentKey, this);
			}
			else
			{
				parent.SetElement(_parentIndex, this);
			}
		}

		#endregion

		#region Value

		public override ValueType Type { get { return _value.Type; } }
		public override bool AsBoolean { get { return _value.AsBoolean; } }
		public override int AsInt { get { return _value.AsInt; } }
		public override long AsLong { get { return _value.AsLong; } }
		public override float AsFloat { get { return _value.AsFloat; } }
		public override string AsString { get { return _value.AsString; } }
		public override int Size { get { return _value.Size; } }
		public override bool IsEmpty { get { return _value.IsEmpty; } }
		public override IList<string> MemberNames { get { return _value.MemberNames; } }

		public override bool Remove(string key)
		{
			if (_value is CompiledValue)
			{
				_value = Factory.Clone(_value);
			}
			return _value.Remove(key);
		}

		public override void ForeachArray(Action<int, Value> func)
		{
			_value.ForeachArray(func);
		}

		public override void ForeachObject(Action<string, Value> func)
		{
			_value.ForeachObject(func);
		}

		#endregion

		#region Conversions

		public static implicit operator Builder(bool v)
		{
			return new Builder(Factory.CreateBoolean(v));
		}

		public static implicit operator Builder(int v)
		{
			return new Builder(Factory.CreateInt(v));
		}

		public static implicit operator Builder(long v)
		{
			return new Builder(Factory.CreateLong(v));
		}

		public static implicit operator Builder(float v)
		{
			return new Builder(Factory.CreateFloat(v));
		}

		/// <summary>
		/// A null string gives the empty string, as StringValue keeps it and as the game's own copy
		/// of this library (LocalJson) does.
		/// </summary>
		public static implicit operator Builder(string v)
		{
			return new Builder(Factory.CreateString(v));
		}

		public static implicit operator Builder(List<Value> v)
		{
			return new Builder(Factory.CreateArray(v));
		}

		public static implicit operator Builder(Dictionary<string, Value> v)
		{
			return new Builder(Factory.CreateObject(v));
		}

		#endregion
	}
}
