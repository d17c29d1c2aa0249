using System;
using System.Collections.Generic;

namespace Json
{
	/// <summary>
	/// One JSON value. Every read is safe: asking a value for something it is not gives Null, zero,
	/// false or null rather than throwing, so chains such as v["a"]["b"].AsInt need no checks. The
	/// Is* members tell what the value really is.
	/// </summary>
	public abstract class Value
	{
		#region Type

		public abstract ValueType Type { get; }

		public bool IsNull { get { return Type == ValueType.Null; } }
		public bool IsBoolean { get { return Type == ValueType.Boolean; } }
		public bool IsInt { get { return Type == ValueType.Int; } }
		public bool IsLong { get { return Type == ValueType.Long; } }
		public bool IsFloat { get { return Type == ValueType.Float; } }
		public bool IsString { get { return Type == ValueType.String; } }
		public bool IsArray { get { return Type == ValueType.Array; } }
		public bool IsObject { get { return Type == ValueType.Object; } }

		/// <summary>Int or Long.</summary>
		public bool IsInteger { get { return IsInt || IsLong; } }

		/// <summary>Int, Long or Float.</summary>
		public bool IsNumber { get { return IsInt || IsLong || IsFloat; } }

		#endregion

		#region Scalar readers

		public virtual bool AsBoolean { get { return false; } }
		public virtual int AsInt { get { return 0; } }
		public virtual long AsLong { get { return 0L; } }
		public virtual float AsFloat { get { return 0.0f; } }
		public virtual string AsString { get { return null; } }

		#endregion

		#region Containers

		/// <summary>
		/// The element at index of an array; Null for anything else. Setting an index past the end
		/// of an array pads it with Null; setting on a non-array does nothing.
		/// </summary>
		public Value this[int index]
		{
			get { return GetElement(index); }
			set { SetElement(index, value); }
		}

		/// <summary>
		/// The member named key of an object; Null when missing or when this is not an object.
		/// Setting adds or replaces the member (a new member goes last); on a non-object it does
		/// nothing.
		/// </summary>
		public Value this[string key]
		{
			get { return GetMember(key); }
			set { SetMember(key, value); }
		}

		/// <summary>Elements of an array, members of an object, characters of a string; else 0.</summary>
		public virtual int Size { get { return 0; } }

		/// <summary>True for Null and for an empty string, array or object.</summary>
		public virtual bool IsEmpty { get { return false; } }

		/// <summary>The member names of an object in their order; null for anything else.</summary>
		public virtual IList<string> MemberNames { get { return null; } }

		/// <summary>Removes the member key of an object; false when there was none.</summary>
		public virtual bool Remove(string key) { return false; }

		/// <summary>Calls func with each index and element of an array, in order.</summary>
		public virtual void ForeachArray(Action<int, Value> func) { }

		/// <summary>Calls func with each name and member of an object, in order.</summary>
		public virtual void ForeachObject(Action<string, Value> func) { }

		protected virtual Value GetElement(int index) { return Factory.Null; }
		protected virtual void SetElement(int index, Value value) { }
		protected virtual Value GetMember(string key) { return Factory.Null; }
		protected virtual void SetMember(string key, Value value) { }

		#endregion

		#region Typed readers (see Converter)

		public T AsEnum<T>() { return Converter.AsEnum<T>(this); }
		public T AsEnum<T>(T fallback) { return Converter.AsEnum<T>(this, fallback); }
		public List<T> AsEnumList<T>() { return Converter.AsEnumList<T>(this); }
		public T AsObject<T>(Converter<Value, T> converter) { return Converter.AsObject<T>(this, converter); }
		public T[] AsObjectArray<T>(Converter<Value, T> converter) { return Converter.AsObjectArray<T>(this, converter); }
		public List<T> AsObjectList<T>(Converter<Value, T> converter) { return Converter.AsObjectList<T>(this, converter); }
		public Dictionary<string, T> AsObjectDictionary<T>(Converter<Value, T> converter) { return Converter.AsObjectDictionary<T>(this, converter); }
		public string[] AsStringArray() { return Converter.AsStringArray(this); }
		public string[] AsStringArray(string[] fallback) { return Converter.AsStringArray(this, fallback); }
		public List<string> AsStringList() { return Converter.AsStringList(this); }
		public List<string> AsStringList(List<string> fallback) { return Converter.AsStringList(this, fallback); }

		#endregion

		/// <summary>The compact JSON text of this value.</summary>
		public override string ToString()
		{
			return Writer.Write(this, false);
		}
	}
}
