/*
 * Implements a JSON value model, a text parser and writer, reflection-based conversion between CLR
 * objects and values, a deep merge, and a compact binary format whose reader decodes straight from
 * the bytes. Every representation implements the Value interface. The private classes hold parsed
 * or built data, Builder wraps one of them to allow chained mutable edits, and CompiledValue
 * decodes a compiled buffer on demand. Parser.Parse turns text into Factory-made values and
 * Writer.Write turns any Value back into text, while Parser.ParseObject and
 * Writer.WriteToObjectReflection move data between values and objects under the same
 * ParseObjectFlag and attribute rules. Compiler.Compile first collects a value tree's strings into
 * a shared table and then serializes the tree; Compiler.Parse checks the header and hash before
 * returning a CompiledValue over the loaded buffer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Text;
 
/// <summary>
/// Static container for every type in the package; it holds no instance state of its own.
/// </summary>
public static class LocalJson
{
	#region helper
	/// <summary>
	/// Translates ParseObjectFlag bits into reflection BindingFlags. Instance is added whenever
	/// fields or properties are requested and Static never is, so static members are never read or
	/// written. isGet selects GetField/GetProperty when true, SetField/SetProperty when false, or
	/// neither when null. Example: AllPublic with isGet true gives Instance | GetField |
	/// GetProperty | Public.
	/// </summary>
	private static BindingFlags GetProtectionFlags(ParseObjectFlag flags, bool? isGet)
	{
		// Starts from no flags; if neither Public nor NonPublic ends up set, reflection lookups
		// using the result match no members at all.
		BindingFlags memberFlags = (BindingFlags)0;
		if ((flags & ParseObjectFlag.Fields) != 0 || (flags & ParseObjectFlag.Properties) != 0)
		{
			memberFlags |= BindingFlags.Instance;
		}
		if ((flags & ParseObjectFlag.Fields) != 0 && isGet.HasValue)
		{
			memberFlags |= isGet.Value ? BindingFlags.GetField : BindingFlags.SetField;
		}
		if ((flags & ParseObjectFlag.Properties) != 0 && isGet.HasValue)
		{
			memberFlags |= isGet.Value ? BindingFlags.GetProperty : BindingFlags.SetProperty;
		}
		if ((flags & ParseObjectFlag.Public) != 0)
		{
			memberFlags |= BindingFlags.Public;
		}
		if ((flags & ParseObjectFlag.NonPublic) != 0)
		{
			memberFlags |= BindingFlags.NonPublic;
		}
		// InstanceOnly maps to DeclaredOnly, which restricts lookups to members declared on the
		// type itself and leaves out inherited ones.
		if ((flags & ParseObjectFlag.InstanceOnly) != 0)
		{
			memberFlags |= BindingFlags.DeclaredOnly;
		}
		return memberFlags;
	}
	#endregion

	#region Delegates and flags
	/// <summary>
	/// Receives each array element together with its zero-based position, in the order ForeachArray
	/// visits them.
	/// </summary>
	public delegate void ForeachArrayCallback(int i, Value v);
	public delegate void ForeachObjectCallback(string key, Value v);

	/// <summary>
	/// Bit flags that control which members ParseObject reads and WriteToObjectReflection writes;
	/// combine them with |.
	/// </summary>
	[Flags]
	public enum ParseObjectFlag : int {
		None = 0,
		Public = 1,
		NonPublic = 2,
		Fields = 4,
		Properties = 8,
		InstanceOnly = 16,
		/// <summary>
		/// OnlyTagged limits conversion to members carrying the Parsable attribute; a NonParsable
		/// member is excluded whether or not this bit is set.
		/// </summary>
		OnlyTagged = 32,
		/// <summary>
		/// The shortcut values each combine Public with the member kinds they list, e.g. AllPublic
		/// is Public | Fields | Properties.
		/// </summary>
		PublicFields = Public | Fields,
		PublicProperties = Public | Properties,
		AllPublic = Public | Fields | Properties,
	}
	#endregion

	#region ValueType enumeration
	// Represents the different types of values a JSON package can hold
	public enum ValueType {
		Null,
		Boolean,
		Int,
		Long,
		Float,
		String,
		Array,
		Object
	}
	#endregion

	#region core interface
	// The Value interface the the main workhorse of this package. Every value can be cast to this type.
	// This interface return a safe value for any cast, returning a generic Null value.
	// You can test if the cast was safe by using the Is[Type] values
	public interface Value {
		// Return the type of this value
		ValueType Type { get; }
		// if (IsNull) the value has a type of Type.Null
		bool IsNull { get; }
		// if (IsBoolean) the value has a type of Type.Boolean
		bool IsBoolean { get; }
		// if (IsInt) the value has a type of Type.Int
		bool IsInt { get; }
		// if (IsLong) the value has a type of Type.Long
		bool IsLong { get; }
		// if (IsFloat) the value has a type of Type.Float
		bool IsFloat { get; }
		// if (IsString) the value has a type of Type.String
		bool IsString { get; }
		// if (IsArray) the value has a type of Type.Array
		bool IsArray { get; }
		// if (IsObject value) the value has a type of Type.Object
		bool IsObject { get; }

		// If the JSON value is a Boolean type or can be converted into a Boolean
		// this will return if the value is true. If the value cannot be converted 
		// to a Boolean this will return false.
		bool AsBoolean { get; }
		// If the JSON value is a number type or can be converted into a number
		// this will return the value. If the value cannot be converted 
		// to a number this will return zero.
		int AsInt { get; }
		// If the JSON value is a number type or can be converted into a number
		// this will return the value. If the value cannot be converted 
		// to a number this will return zero.
		long AsLong { get; }
		// If the JSON value is a number type or can be converted into a number
		// this will return the value. If the value cannot be converted 
		// to a number this will return zero.
		float AsFloat { get; }
		// If the JSON value is a String type or can be converted into a String
		// this will return the value. If the value cannot be converted 
		// to a String this will return null.
		string AsString { get; }

		// Returns a reference to the value stored in the json array
		// If the json object is not an array, or the requested index is greater then the 
		// size of the array, this will return Null
		Value this[int index] { get; set; }
		// Returns a reference to the value stored in the json object
		// If the json object is not an object, or there is no key corresponse 
		// to what was passed in, this will return Null
		Value this[string key] { get; set; }

		// Returns the number of "entries" in the json value. For a string this is the 
		// string length. For an array this is the number of elemnts. For an object this is the number of members.
		// For all other types this is 0
		int Size { get; }
		// Returns true if Size == 0
		bool IsEmpty { get; }
		// Returns a read only list of the member names.
		IList<string> MemberNames { get; }

		// Calls a function on each array entry if the .Type == Type.Array
		void ForeachArray(ForeachArrayCallback func);
		// Calls a function on each object entry if the .Type == Type.Object
		// This function does not gurantee the order in which the calls are made
		void ForeachObject(ForeachObjectCallback func);
	}
	#endregion

	#region Builder
	/// <summary>
	/// Mutable wrapper that forwards every read to another Value and supports chained writes such
	/// as b["a"]["b"] = 5. When a write needs an array or object, the wrapper replaces its wrapped
	/// value with a new one, so a Builder that starts as Null can grow into a tree. Builder itself
	/// implements Value, so the Writer, Compiler, Merger and Clone accept it directly.
	/// </summary>
	public sealed class Builder : Value {
		/// <summary>
		/// The wrapped value. It starts as the shared Null instance, and the public indexers swap
		/// it for a new container when they need a different kind.
		/// </summary>
		Value _value = LocalJson.Factory.Null;

		public Builder() {

		}

		/// <summary>
		/// Wraps v by reference, so later writes through this Builder's indexers modify v itself
		/// when v is an array or object.
		/// </summary>
		public Builder(LocalJson.Value v) {
			_value = v;
		}

		// Since not all values are mutable, to set the value of an index, we will
		// require that the Builder class is mutable
		LocalJson.Value LocalJson.Value.this[int index] 
		{
			// The interface indexers pass straight through without converting anything; only the
			// public Builder indexers below create containers on demand.
			get { return _value[index]; }
			set { _value[index] = value; }
		}
		LocalJson.Value LocalJson.Value.this[string key] 
		{
			get { return _value[key]; }
			set { _value[key] = value; }
		}

		// Generates a Builder that represents the given value
		// Only primitive types and Values are supported here
		public static Builder Build<T>(T v) {
			// Dispatches on the runtime type of v rather than on T, so a value boxed as object
			// still becomes the right kind. Enums become Int values, an existing Value is wrapped
			// as it is, and any other type yields a Builder around Null.
			Value jv = LocalJson.Factory.Null;
			Type tt = v.GetType();
			// Convert the input value
			var o = Convert.ChangeType(v, tt);
			
			if (tt == typeof(bool))
				jv = LocalJson.Factory.CreateBoolean((bool)o);
			else if (tt == typeof(int) || tt.IsEnum)
				jv = LocalJson.Factory.CreateInt((int)o);
			else if (tt == typeof(long))
				jv = LocalJson.Factory.CreateLong((long)o);
			else if (tt == typeof(float))
				jv = LocalJson.Factory.CreateFloat((float)o);
			else if (tt == typeof(string))
				jv = LocalJson.Factory.CreateString((string)o);
			else if (typeof(Value).IsAssignableFrom(tt))
				jv = v as Value;

			return new Builder(jv);
		}

		/// <summary>
		/// Builds each element with the single-value Build, so elements follow the same type rules;
		/// the result is a new array Value in element order.
		/// </summary>
		public static Builder Build<T>(T [] v) {
			List<Value> arr = new List<Value>();
			// Presizing the list avoids regrowth while adding; a zero-length input still produces
			// an empty array rather than Null.
			arr.Capacity = v.Length;
			for (int i = 0, j = v.Length; i < j; i++) {
				arr.Add(Builder.Build(v[i]));
			}
			return new Builder(LocalJson.Factory.CreateArray(arr));
		}

		/// <summary>
		/// Same as the array overload but for List&lt;T&gt;; element order is preserved.
		/// </summary>
		public static Builder Build<T>(List<T> v) {
			List<Value> arr = new List<Value>();
			arr.Capacity = v.Count;
			for (int i = 0, j = v.Count; i < j; i++) {
				arr.Add(Builder.Build(v[i]));
			}
			return new Builder(LocalJson.Factory.CreateArray(arr));
		}

		/// <summary>
		/// Converts each entry with the single-value Build into a new object. Keys are copied
		/// unchanged, and entry order follows the source dictionary's enumeration.
		/// </summary>
		public static Builder Build<T>(Dictionary<string, T> v) {
			Dictionary<string, Value> o = new Dictionary<string, Value>();
			var itr = v.GetEnumerator();
			while(itr.MoveNext()) {
				o.Add(itr.Current.Key, Builder.Build(itr.Current.Value));
			}
			return new Builder(LocalJson.Factory.CreateObject(o));
		}

		/// <summary>
		/// Type and all the Is and As members below forward to the wrapped value, so a Builder
		/// reports the kind of whatever it currently holds.
		/// </summary>
		public LocalJson.ValueType Type {
			get { return _value.Type; }
		}
		public bool IsNull {
			get { return _value.IsNull; }
		}
		public bool IsBoolean {
			get { return _value.IsBoolean; }
		}
		public bool IsInt {
			get { return _value.IsInt; }
		}
		public bool IsLong {
			get { return _value.IsLong; }
		}
		public bool IsFloat {
			get { return _value.IsFloat; }
		}
		public bool IsString {
			get { return _value.IsString; }
		}
		public bool IsArray {
			get { return _value.IsArray; }
		}
		public bool IsObject {
			get { return _value.IsObject; }
		}
		public bool AsBoolean {
			get { return _value.AsBoolean; }
		}
		public int AsInt {
			get { return _value.AsInt; }
		}
		public long AsLong {
			get { return _value.AsLong; }
		}
		public float AsFloat {
			get { return _value.AsFloat; }
		}
		public string AsString {
			get { return _value.AsString; }
		}

		/// <summary>
		/// Returns the element wrapped in a Builder and stores that Builder back into the array, so
		/// edits made through the returned Builder stay attached. A second read of the same index
		/// finds the stored Builder and returns it instead of wrapping it again.
		/// </summary>
		public Builder this[int index] {
			get {
				// On an ArrayValue this read pads the array with Null up to index. For example,
				// reading index 3 of an empty array leaves it with four entries.
				LocalJson.Value v = _value[index];
				if (v is Builder) return v as Builder;
				Builder b = new Builder(v);
				_value[index] = b;
				return b;
			}
			// A write to a non-array first replaces the whole wrapped value with an empty array,
			// discarding its previous content. ArrayValue's setter then pads with Null, so b[2] =
			// 1 on a fresh Builder yields [null, null, 1].
			set {
				if (!_value.IsArray)
					_value = LocalJson.Factory.CreateArray();
				_value[index] = value;
			}
		}
		public Builder this[string key] {
			get {
				// Only a Null value is turned into an empty object on read; other non-object
				// values are left as they are.
				if (_value.IsNull)
					_value = LocalJson.Factory.CreateObject();
				LocalJson.Value v = _value[key];
				if (v is Builder) return v as Builder;
				// Wrapping the child and storing it back is what makes chains work. In b["a"]["b"]
				// = 5, "a" becomes a Builder around Null, and that Builder's own setter then turns
				// it into an object holding "b".
				Builder b = new Builder(v);
				_value[key] = b;
				return b;
			}
			set {
				// Writing a key into anything but an object first replaces the wrapped value with
				// an empty object, so an existing array or scalar is discarded.
				if (!_value.IsObject)
					_value = LocalJson.Factory.CreateObject();
				_value[key] = value;
			}
		}

		public int Size {
			get { return _value.Size; }
		}
		public bool IsEmpty {
			get { return _value.IsEmpty; }
		}
		public IList<string> MemberNames {
			get { return _value.MemberNames; }
		}

		public void ForeachArray(ForeachArrayCallback func) {
			_value.ForeachArray(func);
		}
		public void ForeachObject(ForeachObjectCallback func) {
			_value.ForeachObject(func);
		}

		// Implicit cast to Builder
		public static implicit operator LocalJson.Builder(bool v) {
			// The implicit conversions let plain values be assigned through the indexers, as in
			// b["n"] = 5. Each one creates a fresh Builder around a new Factory value.
			return new Builder(LocalJson.Factory.CreateBoolean(v));
		}
		public static implicit operator LocalJson.Builder(int v) {
			return new Builder(LocalJson.Factory.CreateInt(v));
		}
		public static implicit operator LocalJson.Builder(long v) {
			return new Builder(LocalJson.Factory.CreateLong(v));
		}
		public static implicit operator LocalJson.Builder(float v) {
			return new Builder(LocalJson.Factory.CreateFloat(v));
		}
		public static implicit operator LocalJson.Builder(string v) {
			return new Builder(LocalJson.Factory.CreateString(v));
		}
		/// <summary>
		/// The list or dictionary is copied into the new container, so later changes to the source
		/// collection do not show in the Builder.
		/// </summary>
		public static implicit operator LocalJson.Builder(List<LocalJson.Value> v) {
			return new Builder(LocalJson.Factory.CreateArray(v));
		}
		public static implicit operator LocalJson.Builder(Dictionary<string, LocalJson.Value> v) {
			return new Builder(LocalJson.Factory.CreateObject(v));
		}
		public static implicit operator LocalJson.Builder(Array v) {
			// Elements of a non-generic Array arrive as object, so Build dispatches on their
			// runtime types. Element types it does not support become Null.
			List<LocalJson.Value> arr = new List<Value>();
			arr.Capacity = v.Length;
			foreach (var i in v) {
				var val = Build(i);
				arr.Add(val);
			}
			return new Builder(LocalJson.Factory.CreateArray(arr));
		}
	}
	#endregion

	#region implementation hidden
	/// <summary>
	/// Shared null value. Every query returns its empty default, writes through either indexer are
	/// discarded, and MemberNames is null rather than an empty list. Factory.Null holds the only
	/// instance, and no other NullValue is ever created.
	/// </summary>
	private sealed class NullValue : Value {
		public NullValue() {}

		LocalJson.ValueType Value.Type {
			get { return LocalJson.ValueType.Null; }
		}
		bool Value.IsNull {
			get { return true; }
		}
		bool Value.IsBoolean {
			get { return false; }
		}
		bool Value.IsInt {
			get { return false; }
		}
		bool Value.IsLong {
			get { return false; }
		}
		bool Value.IsFloat {
			get { return false; }
		}
		bool Value.IsString {
			get { return false; }
		}
		bool Value.IsArray {
			get { return false; }
		}
		bool Value.IsObject {
			get { return false; }
		}

		bool Value.AsBoolean { get { return false; } }
		int Value.AsInt { get { return 0; } }
		long Value.AsLong { get { return 0L; } }
		float Value.AsFloat { get { return 0.0f; } }
		string Value.AsString { get { return null; } }

		LocalJson.Value Value.this[int index] {
			get { return LocalJson.Factory.Null; }
			set {}
		}
		LocalJson.Value Value.this[string key] { 
			get { return LocalJson.Factory.Null; } 
			set {}                                        
		}

		int Value.Size { get { return 0; } }
		bool Value.IsEmpty { get { return true; } }
		IList<string> Value.MemberNames { get { return null; } }
		void Value.ForeachArray(ForeachArrayCallback func){}
		void Value.ForeachObject(ForeachObjectCallback func){}
	}

	/// <summary>
	/// Immutable boolean. It converts to 1 or 0 for the numeric accessors and to "true" or "false"
	/// as text, and it ignores indexer writes.
	/// </summary>
	private sealed class BooleanValue : Value {
		bool _value;

		public BooleanValue(bool value) {
			_value = value;
		}

		LocalJson.ValueType Value.Type {
			get { return LocalJson.ValueType.Boolean; }
		}
		bool Value.IsNull {
			get { return false; }
		}
		bool Value.IsBoolean {
			get { return true; }
		}
		bool Value.IsInt {
			get { return false; }
		}
		bool Value.IsLong {
			get { return false; }
		}
		bool Value.IsFloat {
			get { return false; }
		}
		bool Value.IsString {
			get { return false; }
		}
		bool Value.IsArray {
			get { return false; }
		}
		bool Value.IsObject {
			get { return false; }
		}

		bool Value.AsBoolean { get { return _value; } }
		int Value.AsInt { get { return _value ? 1 : 0; } }
		long Value.AsLong { get { return _value ? 1L : 0L; } }
		float Value.AsFloat { get { return _value ? 1.0f : 0.0f; } }
		string Value.AsString { get { return _value ? "true" : "false"; } }

		LocalJson.Value Value.this[int index] {
			get { return LocalJson.Factory.Null; }
			set {}
		}
		LocalJson.Value Value.this[string key] { 
			get { return LocalJson.Factory.Null; } 
			set {}                                        
		}

		int Value.Size { get { return 0; } }
		bool Value.IsEmpty { get { return false; } }
		IList<string> Value.MemberNames { get { return null; } }
		void Value.ForeachArray(ForeachArrayCallback func){}
		void Value.ForeachObject(ForeachObjectCallback func){}
	}

	/// <summary>
	/// Immutable 32-bit integer. AsBoolean is true for any nonzero value, and AsFloat may round
	/// magnitudes above 2^24 because float has a 24-bit significand.
	/// </summary>
	private sealed class IntValue : Value {
		int _value;
		
		public IntValue(int value) {
			_value = value;
		}
		
		LocalJson.ValueType Value.Type {
			get { return LocalJson.ValueType.Int; }
		}
		bool Value.IsNull {
			get { return false; }
		}
		bool Value.IsBoolean {
			get { return false; }
		}
		bool Value.IsInt {
			get { return true; }
		}
		bool Value.IsLong {
			get { return false; }
		}
		bool Value.IsFloat {
			get { return false; }
		}
		bool Value.IsString {
			get { return false; }
		}
		bool Value.IsArray {
			get { return false; }
		}
		bool Value.IsObject {
			get { return false; }
		}

		bool Value.AsBoolean { get { return _value != 0; } }
		int Value.AsInt { get { return _value; } }
		long Value.AsLong { get { return _value; } }
		float Value.AsFloat { get { return _value; } }
		string Value.AsString { get { return _value.ToString(); } }

		LocalJson.Value Value.this[int index] {
			get { return LocalJson.Factory.Null; }
			set {}
		}
		LocalJson.Value Value.this[string key] { 
			get { return LocalJson.Factory.Null; } 
			set {}                                        
		}

		int Value.Size { get { return 0; } }
		bool Value.IsEmpty { get { return false; } }
		IList<string> Value.MemberNames { get { return null; } }
		void Value.ForeachArray(ForeachArrayCallback func){}
		void Value.ForeachObject(ForeachObjectCallback func){}
	}

	/// <summary>
	/// Immutable 64-bit integer, produced by the parser for whole numbers outside the int range.
	/// AsInt keeps only the low 32 bits in the default unchecked context; for example, 4294967297
	/// reads back as 1.
	/// </summary>
	private sealed class LongValue : Value {
		long _value;
		
		public LongValue(long value) {
			_value = value;
		}
		
		LocalJson.ValueType Value.Type {
			get { return LocalJson.ValueType.Long; }
		}
		bool Value.IsNull {
			get { return false; }
		}
		bool Value.IsBoolean {
			get { return false; }
		}
		bool Value.IsInt {
			get { return false; }
		}
		bool Value.IsLong {
			get { return true; }
		}
		bool Value.IsFloat {
			get { return false; }
		}
		bool Value.IsString {
			get { return false; }
		}
		bool Value.IsArray {
			get { return false; }
		}
		bool Value.IsObject {
			get { return false; }
		}
		
		bool Value.AsBoolean { get { return _value != 0L; } }
		int Value.AsInt { get { return (int)_value; } }
		long Value.AsLong { get { return _value; } }
		float Value.AsFloat { get { return _value; } }
		string Value.AsString { get { return _value.ToString(); } }
		
		LocalJson.Value Value.this[int index] {
			get { return LocalJson.Factory.Null; }
			set {}
		}
		LocalJson.Value Value.this[string key] { 
			get { return LocalJson.Factory.Null; } 
			set {}                                        
		}
		
		int Value.Size { get { return 0; } }
		bool Value.IsEmpty { get { return false; } }
		IList<string> Value.MemberNames { get { return null; } }
		void Value.ForeachArray(ForeachArrayCallback func){}
		void Value.ForeachObject(ForeachObjectCallback func){}
	}

	/// <summary>
	/// Immutable single-precision number. The integer accessors truncate toward zero, so 2.9 gives
	/// 2 and -2.9 gives -2.
	/// </summary>
	private sealed class FloatValue : Value {
		float _value;
		
		public FloatValue(float value) {
			_value = value;
		}
		
		LocalJson.ValueType Value.Type {
			get { return LocalJson.ValueType.Float; }
		}
		bool Value.IsNull {
			get { return false; }
		}
		bool Value.IsBoolean {
			get { return false; }
		}
		bool Value.IsInt {
			get { return false; }
		}
		bool Value.IsLong {
			get { return false; }
		}
		bool Value.IsFloat {
			get { return true; }
		}
		bool Value.IsString {
			get { return false; }
		}
		bool Value.IsArray {
			get { return false; }
		}
		bool Value.IsObject {
			get { return false; }
		}
		
		bool Value.AsBoolean { get { return _value != 0.0f; } }
		int Value.AsInt { get { return (int)_value; } }
		long Value.AsLong { get { return (long)_value; } }
		float Value.AsFloat { get { return _value; } }
		/// <summary>
		/// The invariant culture keeps '.' as the decimal separator, so the text the Writer emits
		/// for a FloatValue parses back through TokenToNumber.
		/// </summary>
		string Value.AsString { get { return _value.ToString (System.Globalization.CultureInfo.InvariantCulture); } }

		LocalJson.Value Value.this[int index] {
			get { return LocalJson.Factory.Null; }
			set {}
		}
		LocalJson.Value Value.this[string key] { 
			get { return LocalJson.Factory.Null; } 
			set {}                                        
		}
		
		int Value.Size { get { return 0; } }
		bool Value.IsEmpty { get { return false; } }
		IList<string> Value.MemberNames { get { return null; } }
		void Value.ForeachArray(ForeachArrayCallback func){}
		void Value.ForeachObject(ForeachObjectCallback func){}
	}

	/// <summary>
	/// Immutable string. Size is its char count, AsBoolean is true when the string is non-empty,
	/// and the numeric accessors parse the text and fall back to zero.
	/// </summary>
	private sealed class StringValue : Value {
		string _value;

		public StringValue(string value) {
			// A null input is stored as an empty string, so AsString on a StringValue is never
			// null and the Writer's Replace calls always have a string to work on.
			_value = value == null ? string.Empty : string.Copy (value);
		}

		LocalJson.ValueType Value.Type {
			get { return LocalJson.ValueType.String; }
		}
		bool Value.IsNull {
			get { return false; }
		}
		bool Value.IsBoolean {
			get { return false; }
		}
		bool Value.IsInt {
			get { return false; }
		}
		bool Value.IsLong {
			get { return false; }
		}
		bool Value.IsFloat {
			get { return false; }
		}
		bool Value.IsString {
			get { return true; }
		}
		bool Value.IsArray {
			get { return false; }
		}
		bool Value.IsObject {
			get { return false; }
		}
		
		bool Value.AsBoolean { get { return _value.Length > 0; } }
		int Value.AsInt { 
			get { 
				int i;
				// TryParse here uses the current culture and the integer style, so "12" gives 12
				// while "12.5" or "" gives 0.
				return int.TryParse (_value, out i) ? i : 0;
			} 
		}
		long Value.AsLong { 
			get { 
				long i;
				return long.TryParse (_value, out i) ? i : 0L; 
			} 
		}
		float Value.AsFloat { 
			get {
				float f;
				return float.TryParse (_value, out f) ? f : 0.0f; 
			} 
		}
		string Value.AsString { get { return _value; } }

		LocalJson.Value Value.this[int index] {
			get { return LocalJson.Factory.Null; }
			set {}
		}
		LocalJson.Value Value.this[string key] { 
			get { return LocalJson.Factory.Null; } 
			set {}                                        
		}
		
		int Value.Size { get { return _value.Length; } }
		bool Value.IsEmpty { get { return _value.Length == 0; } }
		IList<string> Value.MemberNames { get { return null; } }
		void Value.ForeachArray(ForeachArrayCallback func){}
		void Value.ForeachObject(ForeachObjectCallback func){}
	}
	
	/// <summary>
	/// Growable list of values. Both indexer accessors pad with Null up to the requested index, so
	/// even a read past the end enlarges the array; ReadArray and Builder rely on this to assign
	/// indices in sequence.
	/// </summary>
	private sealed class ArrayValue : Value {
		List<Value> _value;
		
		public ArrayValue(List<Value> value) {
			// Copies the list's entries into a new private list; the element Values themselves are
			// shared, not cloned.
			_value = new List<Value>();
			if (value != null)
				_value.AddRange(value);
		}
		
		LocalJson.ValueType Value.Type {
			get { return LocalJson.ValueType.Array; }
		}
		bool Value.IsNull {
			get { return false; }
		}
		bool Value.IsBoolean {
			get { return false; }
		}
		bool Value.IsInt {
			get { return false; }
		}
		bool Value.IsLong {
			get { return false; }
		}
		bool Value.IsFloat {
			get { return false; }
		}
		bool Value.IsString {
			get { return false; }
		}
		bool Value.IsArray {
			get { return true; }
		}
		bool Value.IsObject {
			get { return false; }
		}
		
		bool Value.AsBoolean { get { return _value.Count > 0; } }
		int Value.AsInt { get { return 0; } }
		long Value.AsLong { get { return 0L; } }
		float Value.AsFloat { get { return 0.0f; } }
		string Value.AsString { get { return null; } }
		
		LocalJson.Value Value.this[int index] {
			get { 
				// For index 2 on an empty array, size is 3, and three Nulls are appended before
				// the read. A negative index appends nothing, and the List indexer then throws.
				int size = index+1;
				while(_value.Count < size){
					_value.Add(LocalJson.Factory.Null);
				}
				return _value[index];
			}
			set{
				int size = index+1;
				while(_value.Count < size){
					_value.Add(LocalJson.Factory.Null);
				}
				_value[index] = value;
			}
		}
		LocalJson.Value Value.this[string key] { 
			get { return LocalJson.Factory.Null; } 
			set {}                                        
		}
		
		int Value.Size { get { return _value.Count; } }
		bool Value.IsEmpty { get { return _value.Count == 0; } }
		IList<string> Value.MemberNames { get { return null; } }
		void Value.ForeachArray(ForeachArrayCallback func){
			// The count is read once before the loop, so elements appended by the callback are not
			// visited.
			int max = _value.Count;
			for (int i = 0; i < max; i++)
				func (i, _value [i]);
		}
		void Value.ForeachObject(ForeachObjectCallback func){}
	}
	
	/// <summary>
	/// String-keyed map of values. Missing keys read as Null, writes add a key or replace its
	/// value, and iteration follows the underlying Dictionary, whose order the interface does not
	/// promise.
	/// </summary>
	private sealed class ObjectValue : Value {
		Dictionary<string, Value> _value;
		
		public ObjectValue(Dictionary<string, Value> value) {
			// Entries are copied into a private dictionary, so later changes to the caller's
			// dictionary do not affect this value; a null argument gives an empty object.
			_value = new Dictionary<string, Value>();
			if (value != null) {
				Dictionary<string, Value>.Enumerator itr = value.GetEnumerator ();
				KeyValuePair<string, Value> i;
				while (itr.MoveNext ()) {
					i = itr.Current;
					_value.Add (i.Key, i.Value);
				}
			}
		}
		
		LocalJson.ValueType Value.Type {
			get { return LocalJson.ValueType.Object; }
		}
		bool Value.IsNull {
			get { return false; }
		}
		bool Value.IsBoolean {
			get { return false; }
		}
		bool Value.IsInt {
			get { return false; }
		}
		bool Value.IsLong {
			get { return false; }
		}
		bool Value.IsFloat {
			get { return false; }
		}
		bool Value.IsString {
			get { return false; }
		}
		bool Value.IsArray {
			get { return false; }
		}
		bool Value.IsObject {
			get { return true; }
		}
		
		bool Value.AsBoolean { get { return _value.Count > 0; } }
		int Value.AsInt { get { return 0; } }
		long Value.AsLong { get { return 0L; } }
		float Value.AsFloat { get { return 0.0f; } }
		string Value.AsString { get { return null; } }
		
		LocalJson.Value Value.this[int index] {
			get { return LocalJson.Factory.Null; } 
			set {   }
		}
		LocalJson.Value Value.this[string key] { 
			get {
				LocalJson.Value v;
				return _value.TryGetValue (key, out v) ? v : LocalJson.Factory.Null; 
			} 
			// Assignment adds the key or replaces its value. Storing Null keeps the key present
			// with a null value, and that key still counts in Size.
			set {  _value [key] = value; }                                        
		}
		
		int Value.Size { get { return _value.Count; } }
		bool Value.IsEmpty { get { return _value.Count == 0; } }
		/// <summary>
		/// Returns a read-only snapshot, so keys added after the call do not appear in a list that
		/// was already returned.
		/// </summary>
		IList<string> Value.MemberNames { get { return new List<string>(_value.Keys).AsReadOnly(); } }
		void Value.ForeachArray(ForeachArrayCallback func){}
		void Value.ForeachObject(ForeachObjectCallback func){
			Dictionary<string, Value>.Enumerator itr = _value.GetEnumerator();
			while(itr.MoveNext()){
				KeyValuePair<string, Value> i = itr.Current;
				func(i.Key, i.Value);
			}
		}
	}
	
	/// <summary>
	/// Constructors for the private value classes, which outside code reaches only through the
	/// Value interface.
	/// </summary>
	public static class Factory {
		/// <summary>
		/// The one shared Null value. Because no other NullValue is created, a reference comparison
		/// against it identifies a null.
		/// </summary>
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
		public static Value CreateString(string value)
		{
			return new StringValue(value);
		}
		public static Value CreateArray(List<Value> value = null) {
			return new ArrayValue(value);
		}
		public static Value CreateObject(Dictionary<string, Value> value = null) {
			return new ObjectValue(value);
		}

		/// <summary>
		/// Deep copy that rebuilds every scalar and recurses into arrays and objects, reading only
		/// through the Value interface. Any source, including a Builder or a CompiledValue, yields
		/// plain Factory values, and Null returns the shared instance. Example: cloning a compiled
		/// [1, "a"] gives a new ArrayValue holding an IntValue 1 and a StringValue "a".
		/// </summary>
		public static Value Clone(Value value) {
			switch (value.Type) {
			case ValueType.Boolean:
				return new BooleanValue(value.AsBoolean);
			case ValueType.Int:
				return new IntValue(value.AsInt);
			case ValueType.Long:
				return new LongValue(value.AsLong);
			case ValueType.Float:
				return new FloatValue(value.AsFloat);
            case ValueType.String:
                return new StringValue(value.AsString);
            case ValueType.Array:
                List<Value> arr = new List<Value>();
                arr.Capacity = value.Size;
                value.ForeachArray((i, v) => {
                    arr.Add(Clone(v));
                });
                return new ArrayValue(arr);
            case ValueType.Object:
                Dictionary<string, Value> obj = new Dictionary<string, Value>();
                value.ForeachObject((k, v) => {
                    obj.Add(k, Clone(v));
                });
                return new ObjectValue(obj);
			default:
				return Factory.Null;
			}
		}
	}
	#endregion
	
	#region Parser
	// You can mark your members with this attribute to indicate
	// how it will be described in JSON.
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class Parsable : System.Attribute {
		/// <summary>
		/// Optional JSON name for the member. A null or empty name makes ParseObject and
		/// WriteToObjectReflection fall back to the member's own name.
		/// </summary>
		private string _name;
		public Parsable() { _name = null; }
		public Parsable(string name) {
			_name = name;
		}
		public string Name {
			get { return _name; }
		}
	}
	
	// You can mark your members with this attribute to indicate
	// how it WILL NOT be described in JSON
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class NonParsable : System.Attribute {
		/// <summary>
		/// Marker only. Members carrying it are skipped by both ParseObject and
		/// WriteToObjectReflection, even when they also carry Parsable.
		/// </summary>
		public NonParsable() {}
	}
	
	/// <summary>
	/// Recursive-descent JSON reader plus the object-to-value converter. Reading shares one cursor,
	/// passed by ref: ReadToken classifies the next token and moves past it, ReadValue dispatches
	/// on that token, and ReadObject and ReadArray loop over members, so each step starts exactly
	/// where the previous one stopped.
	/// </summary>
	public static class Parser {
		// Parses a json string and returns the value.
		// Throws a ParseException is invalid markup is given
		public static Value Parse(string json) {
			// Null or empty text yields the Null value instead of an error. Text made only of
			// whitespace throws instead, because ReadValue then meets EOF.
			if (string.IsNullOrEmpty(json))	return LocalJson.Factory.Null;
			
			int currentStart = 0;
			Value v = ReadValue(json, ref currentStart);
			
			// After the single top-level value only whitespace may remain. Any further token, such
			// as the second value in "1 2", raises a ParseException.
			Token token = new Token();
			ReadToken(json, ref currentStart, ref token);
			if (token.type != TokenType.EOF)
				throw new ParseException("End of file not found.");
			return v;
		}
		
		// Converts a any object value to a json value.
		public static Value ParseObject(object obj, ParseObjectFlag flags)
		{
			// Converts an arbitrary object graph into Values, recursing through collections and
			// members; a null object gives Null. The checks run in order, so anything implementing
			// IList, arrays included, becomes a JSON array before the IDictionary and scalar
			// checks are tried.
			Value value = Factory.Null;
			if (obj != null)
			{
				Type tobj = obj.GetType();
				if (typeof(IList).IsAssignableFrom(tobj))
				{
					IList iobj = obj as IList;
					List<Value> arr = new List<Value>(iobj.Count);
					IEnumerator itr = iobj.GetEnumerator();
					while (itr.MoveNext())
					{
						arr.Add(ParseObject(itr.Current, flags));
					}
					value = Factory.CreateArray(arr);
				}
				else if (typeof(IDictionary).IsAssignableFrom(tobj))
				{
					IDictionary idict = obj as IDictionary;
					IDictionaryEnumerator itr = idict.GetEnumerator();
					Dictionary<string, Value> dict = new Dictionary<string, Value>();
					while (itr.MoveNext())
					{
						// Dictionary keys are turned into strings with ToString, so keys 1 and "1"
						// would collide, and Add throws on the second one.
						dict.Add(itr.Key.ToString(), ParseObject(itr.Value, flags));
					}
					value = Factory.CreateObject(dict);
				}
				else if (tobj.IsEnum)
				{
					// Enums are written by name, as a comma-separated list of names for flag
					// combinations, or as a number when no name matches. WriteToObjectReflection
					// accepts either the name or an int when reading back.
					value = Factory.CreateString(obj.ToString());
				}
				else if (obj is string)
				{
					value = Factory.CreateString(obj as string);
				}
				else if (obj is float)
				{
					value = Factory.CreateFloat((float)obj);
				}
				else if (obj is int)
				{
					value = Factory.CreateInt((int)obj);
				}
				else if (obj is long)
				{
					value = Factory.CreateLong((long)obj);
				}
				else if (obj is bool)
				{
					value = Factory.CreateBoolean((bool)obj);
				}
				else if (obj is double || obj is decimal)
				{
					// double and decimal are narrowed to float. A double 0.1 comes back as the
					// float nearest 0.1, and doubles beyond float range become infinity.
					value = Factory.CreateFloat(Convert.ToSingle(obj));
				}
				else if (obj is short || obj is ushort || obj is byte || obj is sbyte)
				{
					value = Factory.CreateInt(Convert.ToInt32(obj));
				}
				else if (obj is uint)
				{
					// uint can exceed int.MaxValue, so it is widened to long. For ulong, values up
					// to long.MaxValue stay exact and larger ones fall back to a float.
					value = Factory.CreateLong((uint)obj);
				}
				else if (obj is ulong)
				{
					ulong u = (ulong)obj;
					value = u <= long.MaxValue ? Factory.CreateLong((long)u) : Factory.CreateFloat(u);
				}
				else
				{
					// Any other object becomes a JSON object built from its fields and then its
					// properties, filtered by the flags and the Parsable and NonParsable
					// attributes. dict.Add throws if two members map to the same name, for example
					// a field tagged Parsable("x") next to a field named x.
					Dictionary<string, Value> dict = new Dictionary<string, Value>();
					var mflags = GetProtectionFlags(flags, true);
					if ((flags & ParseObjectFlag.Fields) != 0)
					{
						var fields = tobj.GetFields(mflags);
						if (fields != null && fields.Length > 0)
						{
							for (int i = 0; i < fields.Length; i++)
							{
								var f = fields[i];
								var parsable = (Parsable)Attribute.GetCustomAttribute(f, typeof(Parsable), false);
								var nonparsable = (NonParsable)Attribute.GetCustomAttribute(f, typeof(NonParsable), false);
								if (nonparsable != null || ((flags & ParseObjectFlag.OnlyTagged) != 0 && parsable == null)) continue;
								var name = parsable != null && !string.IsNullOrEmpty(parsable.Name) ? parsable.Name : f.Name;
								object o = f.GetValue(obj);
								dict.Add(name, ParseObject(o, flags));
							}
						}
					}
					if ((flags & ParseObjectFlag.Properties) != 0)
					{
						var properties = tobj.GetProperties(mflags);
						if (properties != null && properties.Length > 0)
						{
							for (int i = 0; i < properties.Length; i++)
							{
								var p = properties[i];
								// Indexed properties such as this[int] cannot be read without
								// arguments, so they are skipped.
								if (p.GetIndexParameters().Length > 0) continue;
								var parsable = (Parsable)Attribute.GetCustomAttribute(p, typeof(Parsable), false);
								var nonparsable = (NonParsable)Attribute.GetCustomAttribute(p, typeof(NonParsable), false);
								if (nonparsable != null || ((flags & ParseObjectFlag.OnlyTagged) != 0 && parsable == null)) continue;
								var name = parsable != null && !string.IsNullOrEmpty(parsable.Name) ? parsable.Name : p.Name;
								// GetGetMethod(true) also returns a non-public getter, so a
								// property whose getter is private is still read once
								// GetProperties has returned it.
								object o = p.GetGetMethod(true).Invoke(obj, null);
								dict.Add(name, ParseObject(o, flags));
							}
						}
					}

					value = Factory.CreateObject(dict);
				}
			}

			return value;
		}
		
		public class ParseException : System.Exception {
			public ParseException(string msg) : base(msg){}
		}
		
		/// <summary>
		/// Token kinds produced by ReadToken. Error is assigned just before ReadToken throws.
		/// </summary>
		enum TokenType : int {
			Error = -1,
			EOF,
			ObjectOpen,      // 1 {
			ObjectClose,     // 2 }
			ArrayOpen,       // 3 [
			ArrayClose,      // 4 ]
			String,          // 5 "..."
			Number,          // 6 123.456
			True,            // 7 true
			False,           // 8 false
			Null,            // 9 null
            /// <summary>
            /// The comma token also separates object members, and ReadObject checks for it as well.
            /// </summary>
            MemberSep,       // 10 :
            ArraySep,        // 11 ,
		}
		
		/// <summary>
		/// Span of one token: start is the index of its first character and end the index just past
		/// its last. For example, "abc" at position 4 spans start 4 to end 9, quotes included.
		/// </summary>
		struct Token {
			public TokenType type;
			public int start;
			public int end;
		}
		
		/// <summary>
		/// Reads one complete value starting at current and leaves current just past it. Tokens
		/// that cannot start a value, such as ':' or ']', fall through the switch and give Null
		/// here; the caller's following token check decides whether that is an error.
		/// </summary>
		static Value ReadValue(string json, ref int current)
		{
			bool success = false;
			Value value = Factory.Null;
			Token token = new Token();
			
			success = ReadToken(json, ref current, ref token);
			
			if (success) switch (token.type)
			{
				case TokenType.ObjectOpen:
					value = ReadObject(json, ref current);
					break;
				case TokenType.ArrayOpen:
					value = ReadArray(json, ref current);
					break;
				case TokenType.String:
					string str = TokenToString(json, ref token);
					value = Factory.CreateString(str);
					break;
				case TokenType.Number:
					value = TokenToNumber(json, ref token);
					break;
				case TokenType.True:
					value = Factory.CreateBoolean(true);
					break;
				case TokenType.False: 
					value = Factory.CreateBoolean(false);
					break;
				case TokenType.Null: 
					value = Factory.Null;
					break;
				// Running out of input where a value is required is always an error.
				case TokenType.EOF:
					throw new ParseException("Unexpected end of file");
			}
			return value;
		}
		
		/// <summary>
		/// Skips whitespace, records where the token starts, consumes the token and records where
		/// it ends. It returns true or throws a ParseException carrying the position; it never
		/// returns false.
		/// </summary>
		static bool ReadToken(string json, ref int current, ref Token token)
		{
			SkipWhitespace(json, ref current);
			
			token.start = current;
			bool success = true;
			// NextChar yields '\0' at the end of input, so the end reads as EOF; a literal NUL
			// character in the text also reads as EOF.
			switch (NextChar(json, ref current))
			{
				case '{': token.type = TokenType.ObjectOpen;    break;
				case '}': token.type = TokenType.ObjectClose;   break;
				case '[': token.type = TokenType.ArrayOpen;     break;
				case ']': token.type = TokenType.ArrayClose;    break;
				case '"': token.type = TokenType.String;        success = ReadString(json, ref current);       break;
				case '-':
				case '0':
				case '1':
				case '2':
				case '3':
				case '4':
				case '5':
				case '6':
				case '7':
				case '8':
				case '9': token.type = TokenType.Number;        success = ReadNumber(json, ref current);       break;
				// The first letter selects the literal, and Matches must then find the rest, so
				// input such as "tru" or "trux" raises a ParseException.
				case 't': token.type = TokenType.True;          success = Matches(json, ref current, "rue");   break;
				case 'f': token.type = TokenType.False;         success = Matches(json, ref current, "alse");  break;
				case 'n': token.type = TokenType.Null;          success = Matches(json, ref current, "ull");   break;
                case ',': token.type = TokenType.ArraySep;      break; 
                case ':': token.type = TokenType.MemberSep;     break; 
				
				case '\0': token.type = TokenType.EOF;          break;
				default: success = false;                       break;
			}
			if (!success)
			{
				token.type = TokenType.Error;
				throw new ParseException("Failed to parse token at " + FormatLineColumnNumber(json, token.start));
			}
			
			token.end = current;
			return success;
		}
		
		/// <summary>
		/// Uses char.IsWhiteSpace, so any Unicode whitespace separates tokens, not only the four
		/// JSON whitespace characters.
		/// </summary>
		static void SkipWhitespace(string json, ref int current)
		{
			while (current != json.Length && char.IsWhiteSpace(json[current]))
				current++;
		}
		
		static char NextChar(string json, ref int current)
		{
			// Returns the character at current and advances past it, or returns '\0' without
			// advancing at the end of input.
			return current != json.Length ? json[current++] : '\0';
		}
		
		/// <summary>
		/// Called just after the opening quote. It advances to just past the closing quote,
		/// stepping over the character after each backslash so that an escaped quote does not end
		/// the string, and returns false when input runs out first. Escapes are only skipped here;
		/// TokenToString decodes them.
		/// </summary>
		static bool ReadString(string json, ref int current)
		{
			char token = '\0';
			while (current != json.Length && token != '"')
			{
				token = NextChar(json, ref current);
				if (token == '\\') current++;
			}
			return token == '"';
		}
		
		static bool JsonIn(char value, char a, char b, char c, char d, char e) {
			return value == a || value == b || value == c || value == d || value == e;
		}
		
		/// <summary>
		/// Compares str with the text at current without reading past the end. On success it
		/// advances current by str's length; on failure it leaves current unchanged.
		/// </summary>
		static bool Matches(string json, ref int current, string str) {
			if (json.Length - current < str.Length)
				return false;
			
			int i = 0;
			for (; i != str.Length && json[current + i] == str[i]; i++);
			bool result = i == str.Length;
			if ( result) current += str.Length;
			
			return result;
		}
		
		/// <summary>
		/// Only finds where a number ends: it consumes digits and any of . e E + - in any order, so
		/// text like "1-2" becomes a single token. TokenToNumber validates the text later by
		/// parsing it.
		/// </summary>
		static bool ReadNumber(string json, ref int current) {
			while (current != json.Length &&
				(
					char.IsDigit(json[current]) || 
					JsonIn(json[current], '.', 'e', 'E', '+', '-')
				))
				current++;
			return true;
		}
		
		/// <summary>
		/// Decodes the body of a string token, dropping the quotes at token.start and token.end - 1
		/// and turning each escape into its character. An unknown escape letter raises a
		/// ParseException.
		/// </summary>
		static string TokenToString(string json, ref Token token) {
			int start = token.start + 1;
			int end = token.end - 1;
			StringBuilder result = new StringBuilder();
			result.Capacity = (end - start);
			while (start != end)
			{
				char c = json[start++];
				if (c == '\\')
				{
					char t = json[start++];
					switch (t)
					{
						case '"' : c = '\"'; break;
						case '/' : c = '/';  break;
						case '\\' : c = '\\'; break;
						case 'b' : c = '\b'; break;
						case 'f' : c = '\f'; break;
						case 'n' : c = '\n'; break;
						case 'r' : c = '\r'; break;
						case 't' : c = '\t'; break;
						case 'u':
						if (json.Length - start >= 4)
						{
							string unicodeString = json.Substring(start, 4);
							int unicodeIntVal = Int32.Parse(unicodeString, System.Globalization.NumberStyles.HexNumber); 
							result.Append((char)unicodeIntVal);
							start += 4;
						}
						continue;
						default : throw new ParseException("Unknown escape sequence at " + FormatLineColumnNumber(json, start));
					}
				}
				result.Append(c);
			}
			
			return result.ToString();
		}
		
		/// <summary>
		/// Picks the number kind from the token text. After an optional leading minus, any of . e E
		/// + - marks the number as real and it is parsed as a float; otherwise it is parsed as a
		/// long and narrowed to int when it fits. Examples: "-7" gives Int -7, "3000000000" gives
		/// Long, and "1.5e2" gives Float 150.
		/// </summary>
		static Value TokenToNumber(string json, ref Token token) {
			bool real = false;
			int start = token.start;
			if (json[start] == '-') ++start;
			
			while (start != token.end &&
				   !(real = (real || JsonIn(json[start], '.', 'e', 'E', '+', '-'))))
			{
				++start;
			}
			
			if (real)
			{
				float realNumber;
				// The float is parsed with the invariant culture's number format.
				if(!float.TryParse(json.Substring(token.start,token.end - token.start), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out realNumber)) {
					throw new ParseException("Failed to parse Float at " +  FormatLineColumnNumber(json, token.start));
				}
				return Factory.CreateFloat(realNumber);
			}
			else
			{
				long wholeNumber;
				// Text with more digits than a long can hold fails TryParse and becomes a
				// ParseException, for example "99999999999999999999".
				if(long.TryParse(json.Substring(token.start,token.end - token.start), out wholeNumber)) {
					if (wholeNumber >= int.MinValue && wholeNumber <= int.MaxValue)
						return Factory.CreateInt((int)wholeNumber);
				}
				else {
					throw new ParseException("Failed to parse Int at " +  FormatLineColumnNumber(json, token.start));
				}
				return Factory.CreateLong(wholeNumber);
			}
		}
		
		/// <summary>
		/// Called after '{'. It reads key, ':', value, then ',' or '}' in a loop, and an empty
		/// object is handled by checking whether the first token is '}'. A repeated key keeps its
		/// last value, because the assignment replaces the earlier one.
		/// </summary>
		static Value ReadObject(string json, ref int current)
		{
			Value result = Factory.CreateObject(null);
			
			Token token = new Token();
			string nextName = null;
			
			if (ReadToken(json, ref current, ref token) && token.type == TokenType.ObjectClose) return result;

			do {
				// After '{' or ',' the next token must be a string key, so a trailing comma as in
				// {"a":1,} is rejected here.
				if (token.type != TokenType.String) {
					throw new ParseException("Malformed Object at " + FormatLineColumnNumber(json, token.start));
				}
				
				nextName = TokenToString(json, ref token);
				if (!ReadToken(json, ref current, ref token) || token.type != TokenType.MemberSep) {
					throw new ParseException("Missing ':' in Object at " + FormatLineColumnNumber(json, token.start));
				}
				
				Value val = ReadValue(json, ref current);

				result[nextName] = val;

				if (!ReadToken(json, ref current, ref token) || 
				    (token.type != TokenType.ObjectClose && token.type != TokenType.ArraySep)) {
					throw new ParseException("Missing ',' or '}' in Object at " + FormatLineColumnNumber(json, token.start));
				}
				
				if (token.type == TokenType.ObjectClose) return result;
			}
			while (ReadToken(json, ref current, ref token));
			
			throw new ParseException("Failed to parse Object at " + FormatLineColumnNumber(json, token.start));
		}
		/// <summary>
		/// Called after '['. It peeks at the next non-space character to detect an empty array,
		/// then alternates ReadValue with a check for ',' or ']', storing each value at the next
		/// index.
		/// </summary>
		private static Value ReadArray(string json, ref int current)
		{
			Value result = Factory.CreateArray(null);
			
			Token token = new Token();
			
			SkipWhitespace (json, ref current);
			
			// For an empty array, ReadToken then consumes the ']' so the cursor ends just past it.
			if (json[current] == ']') {
				ReadToken (json, ref current, ref token);
				return result;
			}
			
			bool done = false;
			int index = 0;
			while (!done) {
				Value val = ReadValue (json, ref current);
				
				// Assigning by index grows the ArrayValue through its padding indexer, so index
				// always equals the number of values read so far.
				result [index++] = val;
				
				if (!ReadToken (json, ref current, ref token) || 
				    (token.type != TokenType.ArrayClose && token.type != TokenType.ArraySep)) {
					throw new ParseException ("Missing ',' or ']' in Array at " + FormatLineColumnNumber (json, token.start));
				}
				
				done = token.type == TokenType.ArrayClose;
			}
			
			return result;
		}
		static string FormatLineColumnNumber(string text, int index)
		{
			int line, column;
			GetLineColumnNumber(text, index, out line, out column);
			StringBuilder builder = new StringBuilder();
			builder.Append("Line ").Append(line).Append(" Column ").Append(column).Append('\n');
			
			int start = index - 10;
			int end = index + 10;
			
			start = start < 0 ? 0 : start;
			end = end > text.Length - 1 ? text.Length - 1 : end;
			
			builder.Append(text.Substring(start, end - start)).Append('\n');
			
			return builder.ToString();
		
		}
		/// <summary>
		/// Counts the newlines before index to get a 1-based line. The column is reset at each '\n'
		/// and then incremented, so it counts the newline itself; an index past the end is clamped
		/// to the text length.
		/// </summary>
		static void GetLineColumnNumber(string text, int index, out int line, out int column)
		{
			line = 1;
			column = 0;
			index = text.Length < index ? text.Length : index;
			for (int i = 0; i < index; i++)
			{
				char c = text[i];
				if (c == '\n')
				{
					line++;
					column = 0;
				}
				column++;
			}
		}
	}
	#endregion
	
	#region Writer
	/// <summary>
	/// Turns Values back into JSON text and, through reflection, into CLR objects. Write and
	/// WriteJson use only the Value interface, so parsed, built, Builder and compiled values all
	/// serialize the same way.
	/// </summary>
	public static class Writer {
		/// <summary>
		/// prettyPrint selects indent level 0, which turns on newlines, tab-based indentation and "
		/// : " separators; otherwise -1 turns all three off. Example: {"a":[1]} is written
		/// compactly as {"a":[1]}, or across five lines when pretty.
		/// </summary>
		public static string Write(Value json, bool prettyPrint = true, string tab = "    ", int startingCapacity = 256) {
			StringBuilder str = new StringBuilder(startingCapacity);
			WriteJson(str, json, prettyPrint ? 0 : -1, tab);
			return str.ToString ();
		}
		
		/// <summary>
		/// Recursively appends one value. indent is the nesting level for pretty output, and it
		/// stays -1 throughout compact output because children add 1 only to a non-negative level.
		/// </summary>
		static void WriteJson(StringBuilder str, Value value, int indent, string tab) {
			switch (value.Type) {
				case ValueType.Null:
					str.Append ("null");
					break;
				case ValueType.Boolean:
				case ValueType.Int:
				case ValueType.Long:
				case ValueType.Float:
					// Numbers and booleans reuse each value's AsString text unchanged.
					str.Append(value.AsString);
					break;
				case ValueType.String:
					string arg = value.AsString;
					// Backslashes are escaped first, so the backslashes added by the later
					// replacements are not doubled again.
					arg = arg.Replace("\\", "\\\\");
					arg = arg.Replace("\"", "\\\"");
					arg = arg.Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t").Replace("\b", "\\b").Replace("\f", "\\f");
					for (char cc = '\0'; cc < ' '; cc++)
						arg = arg.Replace(cc.ToString(), "\\u" + ((int)cc).ToString("x4"));
					str.Append('"').Append(arg).Append('"');
					break;
				case ValueType.Array:
					str.Append('[');
					// Empty arrays and objects print as [] or {} with no newline inside.
					if (value.Size > 0) {
						WriteNewLine (str, indent);
						// Children sit one level deeper in pretty mode; in compact mode -1 is
						// passed on unchanged.
						int i = indent >= 0 ? indent + 1 : indent;
						WriteIndent(str, i, tab);
						WriteJson(str, value[0], i, tab);
						for (int j = 1, m = value.Size;j < m;j++){
							str.Append(',');
							WriteNewLine(str, i);
							WriteIndent(str, i, tab);
							WriteJson(str, value[j], i, tab);
						}
						WriteNewLine(str, indent);
						WriteIndent (str, indent, tab);
					}
					str.Append(']');
					break;
				case ValueType.Object:
					str.Append('{');
					if (value.Size > 0) {
						WriteNewLine (str, indent);
						int i = indent >= 0 ? indent + 1 : indent;
						WriteIndent (str, i, tab);
						// Member order comes from MemberNames, and each value is then looked up by
						// name, which works for any Value that implements both.
						IList<string> names = value.MemberNames;
						string name = names[0];
						str.Append('\"').Append(name).Append('\"');
						WriteObjectSeperator(str, i);
						WriteJson(str, value[name], i, tab);
						for (int j = 1, m = names.Count;j < m;j++){
							str.Append(',');
							WriteNewLine(str, i);
							WriteIndent (str, i, tab);
							name = names[j];
							str.Append ('\"').Append(name).Append('\"');
							WriteObjectSeperator(str, i);
							WriteJson(str, value[name], i, tab);
						}
						WriteNewLine(str, indent);
						WriteIndent(str, indent, tab);
					}
					str.Append('}');
					break;
				default:
					break;
			}
		}
		
		static void WriteNewLine(StringBuilder str, int indent){
			if (indent >= 0)
				str.Append ('\n');
		}
		
		/// <summary>
		/// A negative indent appends nothing because the loop never runs.
		/// </summary>
		static void WriteIndent(StringBuilder str, int indent, string tab){
			for (int i = 0; i < indent; i++)
				str.Append (tab);
		}
		
		static void WriteObjectSeperator(StringBuilder str, int indent){
			if (indent >= 0)
				str.Append(" : ");
			else
				str.Append(":");
		}
		
		/// <summary>
		/// Returns a new empty string for the string type and null for any other type.
		/// </summary>
		static object CreateInstanceOrString(Type type)
		{
			return type == typeof(string) ? string.Copy(string.Empty) : null;
		}
		
		/// <summary>
		/// Keeps the declared element type. Only when that type is object does it pick a concrete
		/// CLR type from the JSON kind, with arrays becoming ArrayList and objects Hashtable; Null
		/// stays object.
		/// </summary>
		private static Type TypeForElement(Value json, Type valueType)
		{
			if (valueType != typeof(object)) return valueType;
			switch (json.Type) {
			case ValueType.Boolean: return typeof(bool);
			case ValueType.Int: return typeof(int);
			case ValueType.Long: return typeof(long);
			case ValueType.Float: return typeof(float);
			case ValueType.String: return typeof(string);
			case ValueType.Array: return typeof(ArrayList);
			case ValueType.Object: return typeof(Hashtable);
			}
			return valueType;
		}
		
		[System.Obsolete ("Don't use reflection.")]
		public static void WriteToReflection<T>(Value json, ref T obj, ParseObjectFlag flags)
		{
			// Boxes obj and passes typeof(T) explicitly, so the target type is known even when obj
			// is null. The result is cast back into obj, which also carries value-type results
			// out.
			object oObj = obj;
			WriteToObjectReflection(json, ref oObj, flags, typeof(T));
			obj = (T)oObj;
		}
		
		[Obsolete ("Don't use reflection.")]
		public static void WriteToObjectReflection(Value json, ref object obj, ParseObjectFlag flags, Type t = null) {
			// Fills obj from json according to t, recursing into containers and members. When t is
			// not given it is taken from obj's runtime type, so at least one of them must be
			// known. Scalars replace obj outright, while existing arrays, lists, dictionaries and
			// objects are updated in place.
			if (t == null && obj != null)
				t = obj.GetType();
			
			// A target whose type is a Value receives json itself, by reference.
			if (typeof(Value).IsAssignableFrom(t)) {
				obj = json;
			}
			else if (t == typeof(bool)) {
				obj = json.AsBoolean;
			}
			else if (t == typeof(int)) {
				obj = json.AsInt;
			}
			else if (t == typeof(long)) {
				obj = json.AsLong;
			}
			else if (t == typeof(float)) {
				obj = json.AsFloat;
			}
			else if (t == typeof(string)) {
				obj = json.AsString;
			}
			else if (t.IsEnum) {
				// Strings are parsed as enum names, and Enum.Parse throws for an unknown name. Any
				// other JSON kind stores AsInt, so a non-numeric value becomes 0.
				if (json.IsString) {
					obj = Enum.Parse(t, json.AsString);
				}
				else {
					obj = json.AsInt;
				}
			}
			else if (t.IsArray) {
				Type elemType = t.GetElementType();
				// An existing array keeps its length: only the first min(array length, json size)
				// elements are updated. For example, a 3-element array filled from a 5-element
				// JSON array updates indices 0 to 2 and ignores the rest.
				if (obj != null) {
					Array arr = obj as Array;
					int min = arr.Length < json.Size ? arr.Length : json.Size;
					for (int i = 0; i < min; i++) {
						object o = arr.GetValue(i);
						WriteToObjectReflection(json[i], ref o, flags, elemType);
						arr.SetValue(o, i);
					}
				}
				else {
					// With no existing array, a new one is created with exactly json.Size
					// elements.
					Array arr = Array.CreateInstance(elemType, json.Size);
					for (int i = 0; i < json.Size; i++) {
						object o = null;
						WriteToObjectReflection(json[i], ref o, flags, elemType);
						arr.SetValue(o, i);
					}
					obj = arr;
				}
			}
			else if (typeof(IList).IsAssignableFrom(t)) {
				IList ilist = obj as IList;
				if (ilist != null) {
					// An existing list is updated in place where the two overlap and then extended
					// with the remaining JSON entries. It is never shortened, so a 5-element list
					// filled from a 2-element array keeps its last three items.
					int min = ilist.Count < json.Size ? ilist.Count : json.Size;
					int i = 0;
					// The element type is the list's first generic argument, or object for
					// non-generic lists, in which case TypeForElement chooses a type per element.
					Type valueType = t.GetGenericArguments ().Length > 0 ? t.GetGenericArguments ()[0] : typeof(object);
					for (; i < min; i++) {
						object o = ilist [i];
						WriteToObjectReflection (json [i], ref o, flags, TypeForElement (json [i], valueType));
						ilist [i] = o;
					}

					for (; i < json.Size; i++) {
						object o = null;
						WriteToObjectReflection (json [i], ref o, flags, TypeForElement (json [i], valueType));
						ilist.Add (o);
					}
				}
				else {
					Type valueType = t.GetGenericArguments ().Length > 0 ? t.GetGenericArguments ()[0] : typeof(object);
					// A new list needs a parameterless constructor for Activator.CreateInstance.
					ilist = Activator.CreateInstance (t) as IList;
					for (int i = 0; i < json.Size; i++) {
						object o = null;
						WriteToObjectReflection(json[i], ref o, flags, TypeForElement(json[i], valueType));
						ilist.Add(o);
					}
					obj = ilist;
				}
			}
			else if (typeof(IDictionary).IsAssignableFrom(t)) {
				// For generic dictionaries the key and value types come from the type arguments.
				// Non-generic ones choose each value's type from its JSON kind inside the
				// callbacks below, reassigning the captured valueType.
				Type []gt = t.GetGenericArguments ();
				bool isGeneric = gt.Length > 0;
				Type keyType, valueType;
				if (isGeneric) {
					keyType = gt[0];
					valueType = gt[1];
				}
				else {
					keyType = typeof(object);
					valueType = typeof(object);
				}
				
				IDictionary dic = obj as IDictionary;
				if (dic != null) {
					// An existing dictionary is written through its indexer, so keys already
					// present are overwritten and other entries are kept.
					json.ForeachObject((key,value) => {
						if (!isGeneric) {
							switch (value.Type) {
							case ValueType.Boolean:
								valueType = typeof(bool);
								break;
							case ValueType.Int:
								valueType = typeof(int);
								break;
							case ValueType.Long:
								valueType = typeof(long);
								break;
							case ValueType.Float:
								valueType = typeof(float);
								break;
							case ValueType.String:
								valueType = typeof(string);
								break;
							case ValueType.Array:
								valueType = typeof(ArrayList);
								break;
							case ValueType.Object:
								valueType = typeof(Hashtable);
								break;
							}
						}
						
						object val = null;
						WriteToObjectReflection(value, ref val, flags, valueType);
						object k = null;
						// JSON keys are always strings, so each key is converted to the key type:
						// by name for enums, otherwise with Convert.ChangeType, so "42" becomes 42
						// for int keys.
						if (keyType.IsEnum) {
							k = Enum.Parse(keyType, key);
						}
						else {
							k = Convert.ChangeType(key, keyType);
						}
						dic[k] = val;
					});
				}
				else {
					// A new dictionary uses Add, which relies on ForeachObject yielding each key
					// only once.
					dic = Activator.CreateInstance(t) as IDictionary;
					json.ForeachObject((key, value) => {
						if (!isGeneric) {
							switch (value.Type) {
							case ValueType.Boolean:
								valueType = typeof(bool);
								break;
							case ValueType.Int:
								valueType = typeof(int);
								break;
							case ValueType.Long:
								valueType = typeof(long);
								break;
							case ValueType.Float:
								valueType = typeof(float);
								break;
							case ValueType.String:
								valueType = typeof(string);
								break;
							case ValueType.Array:
								valueType = typeof(ArrayList);
								break;
							case ValueType.Object:
								valueType = typeof(Hashtable);
								break;
							}
						}
						
						object val = null;
						WriteToObjectReflection(value, ref val, flags, valueType);
						object k = null;
						if (keyType.IsEnum) {
							k = Enum.Parse(keyType, key);
						}
						else {
							k = Convert.ChangeType(key, keyType);
						}
						dic.Add(k, val);
					});
					obj = dic;
				}
			}
			else if (typeof(Value).IsAssignableFrom(t)) {
				obj = json;
			}
			else {
				// Plain objects: fields and properties are matched to JSON members by member name
				// or Parsable name, with the same filters as ParseObject. Members absent from json
				// or holding null are skipped, so they keep their current or default values.
				BindingFlags mflags = GetProtectionFlags(flags, false);
				MemberInfo[] members = t.GetMembers (mflags);
				if (obj == null) {
					// A missing target is created with Activator.CreateInstance, which needs a
					// parameterless constructor for reference types.
					obj = Activator.CreateInstance(t);
				}
				if (members != null && members.Length > 0) {
					for (int i = 0; i < members.Length; i++) {
						MemberInfo mi = members[i];
						if (mi.MemberType != MemberTypes.Field && mi.MemberType != MemberTypes.Property) continue;
						Parsable parsable = (Parsable)Attribute.GetCustomAttribute(mi, typeof(Parsable), false);
						NonParsable nonparsable = (NonParsable)Attribute.GetCustomAttribute(mi, typeof(NonParsable), false);
						if (nonparsable != null || ((flags & ParseObjectFlag.OnlyTagged) != 0 && parsable == null)) continue;
						
						var name = parsable != null && !string.IsNullOrEmpty(parsable.Name) ? parsable.Name : mi.Name;
						Value v = json[name];
						if (v.IsNull) continue;
						object val = null;
						switch (mi.MemberType) {
						case MemberTypes.Field:
							FieldInfo fi = mi as FieldInfo;
							val = null;
							WriteToObjectReflection(v, ref val, flags, fi.FieldType);
							fi.SetValue(obj, val);
							break;
						case MemberTypes.Property:
							PropertyInfo pi = mi as PropertyInfo;
							// Indexed and read-only properties cannot be set from a single value,
							// so they are skipped.
							if (pi.GetIndexParameters().Length > 0 || !pi.CanWrite) continue;
							val = null;
							WriteToObjectReflection(v, ref val, flags, pi.PropertyType);
							pi.SetValue(obj, val, null);
							break;
						}
					}
				}
			}
		}
	}
	#endregion
	
	#region Merger
	/// <summary>
	/// Deep-merges options into target. Containers are merged entry by entry, a Null in options
	/// leaves the target entry alone, and any scalar in options replaces the target entry. Nested
	/// writes go through target's indexers, so they take effect only when target is a container
	/// that stores them.
	/// </summary>
	public static class Merger {
		public static void Merge(ref Value target, Value options) {
			switch (options.Type) {
			case ValueType.Null:
				return;
			case ValueType.Array:
				// Lambdas cannot capture a ref parameter, so target is copied into a local. The
				// container itself is shared, so writes through t reach target.
				Value t = target;
				options.ForeachArray(delegate(int i, Value v) {
					// Reading t[i] on an ArrayValue pads it with Null, so a longer options array
					// extends target. For example, target [1] merged with [null, 2] becomes [1,
					// 2].
					Value tv = t[i];
					Merge(ref tv, v);
					t[i] = tv;
				});
				break;
			case ValueType.Object:
				Value t2 = target;
				options.ForeachObject(delegate(string key, Value v) {
					// Keys missing from target read as Null and are added by the write-back. For
					// example, {"a":1} merged with {"a":3,"b":2} becomes {"a":3,"b":2}.
					Value tv = t2[key];
					Merge(ref tv, v);
					t2[key] = tv;
				});
				break;
			default:
				// Scalars replace by reference, so target ends up sharing the options value.
				target = options;
				break;
			}
		}
	}
	#endregion

	#region Compiler
	/// <summary>
	/// Binary format writer and reader. A compiled file is a 20-byte header (id, version, salt,
	/// root offset, hash), then a table holding each distinct string once, then the value tree,
	/// whose containers store absolute byte offsets to their children and strings. Multi-byte
	/// numbers use BitConverter's machine byte order for both writing and reading.
	/// </summary>
	public static class Compiler {
		#region Hash
		/// <summary>
		/// FNV-1 style hash over the string's UTF-16 chars: each step multiplies by the 32-bit FNV
		/// prime and then XORs in the whole char, starting from h. Unsigned arithmetic wraps modulo
		/// 2^32, and the salt passed as h changes every result.
		/// </summary>
		public static uint FnvHash32String(string c, uint h) {
			for (int i = 0, j = c.Length; i < j; i++) {
				h *= 16777619u; /*0x01000193*/
				h ^= c [i];
			}
			return h;
		}
		/// <summary>
		/// Same step applied to length bytes starting at offset; the range must lie within b.
		/// </summary>
		public static uint FnvHash32Data(byte [] b, int offset, int length, uint h) {
			for (int i = offset, j = offset + length; i < j; i++) {
				h *= 16777619u; /*0x01000193*/
				h ^= b [i];
			}
			return h;
		}
		/// <summary>
		/// Hashes the four bytes of i in BitConverter order.
		/// </summary>
		public static uint FnvHash32UInt(uint i, uint h) {
			byte[] b = BitConverter.GetBytes(i);
			return FnvHash32Data(b, 0, b.Length, h);
		}
		#endregion
		
		/// <summary>
		/// Magic number packed from four characters, with the first character in the lowest byte.
		/// </summary>
		public static readonly uint HeaderId = MakeFourCC('W', 'B', 'S', 'N');
		/// <summary>
		/// Byte offsets of the five 4-byte header fields; the string table begins right after the
		/// last one, at byte 20.
		/// </summary>
		public static readonly int HeaderIDPosition = 0;
		public static readonly int FileVersionPosition = 4;
		public static readonly int StringHashSaltPosition = 8;
		public static readonly int RootPosition = 12;
		public static readonly int FileHashPosition = 16;

        public class CompilerException : System.Exception
        {
            public CompilerException(string msg) : base(msg) {}
        };
		
		/// <summary>
		/// Masks each char to its low 8 bits and places a, b, c and d in bytes 0 to 3 of the
		/// result.
		/// </summary>
		static uint MakeFourCC(char a, char b, char c, char d) {
			return ((uint)((((a) & 0xFF) | (((b) & 0xFF) << 8) | 
					      (((c) & 0xFF) << 16) | (((d) & 0xFF) << 24))));
		}
		
		/// <summary>
		/// Builds the whole file in memory, then copies it to stream in one write. The order
		/// matters: every string must be collected and given an offset before the tree is written,
		/// because string values and object keys are stored as offsets into the table, and the hash
		/// is computed last over the finished bytes.
		/// </summary>
		public static void Compile(Value json, Stream stream, uint fileVersion, uint stringHashSalt) {
			MemoryStream mstream = new MemoryStream();
			Dictionary<string, uint> stringTable = new Dictionary<string, uint>();
			
			// Generate string union
			CompileStringTable(json, stringTable);
			
			// Append header
			WriteHeader(mstream, fileVersion, stringHashSalt);
			
			// Append string table
			WriteStringTable(mstream, stringTable, stringHashSalt);
			
			// Append root object 
			uint rootLocation = (uint)mstream.Position;
			
			// Fix root offset
			WriteToStreamAt(mstream, rootLocation, RootPosition);

			// The tree starts at rootLocation, right after the string table, and the root offset
			// was patched into the header just before; Compiler.Parse starts decoding there.
			WriteToStream(mstream, json, stringTable);
			
			// Compute hash
			WriteFileHash(mstream, fileVersion, stringHashSalt, rootLocation);
			
			// WriteTo copies exactly the bytes written, not any spare capacity of the memory
			// stream's buffer.
			mstream.WriteTo(stream);
		}
		
		// Write the header to the stream
		static void WriteHeader(MemoryStream stream, uint fileVersion, uint stringHashSalt) {
			// Writes the five header fields in position order. The root offset and the hash start
			// as zero and are patched later through WriteToStreamAt.
			WriteToStreamRaw(stream, HeaderId);
			WriteToStreamRaw(stream, fileVersion);
			WriteToStreamRaw(stream, stringHashSalt);
			WriteToStreamRaw(stream, 0); // file root offset
			WriteToStreamRaw(stream, 0); // hash of entire file
		}
		// Compute hash of file and write it to the correct location
		static void WriteFileHash(MemoryStream stream, uint fileVersion, uint stringHashSalt, uint rootOffset) {
			uint fileHash = GenerateFileHash(stream, fileVersion, stringHashSalt, rootOffset);
			
			WriteToStreamAt(stream, fileHash, FileHashPosition);
		}
		
		/// <summary>
		/// Chains several FNV passes: the version hashed with the salt as seed, then the string
		/// table bytes from 20 up to the root, whose result is folded in again as a 4-byte value,
		/// then the root offset, then every byte from the root to the end of the buffer. Bytes 0 to
		/// 19 are never hashed directly, which is why the hash can be stored at 16 afterwards
		/// without changing it. Compiler.Parse repeats this computation on the loaded bytes and
		/// compares the results.
		/// </summary>
		static uint GenerateFileHash(MemoryStream stream, uint fileVersion, uint stringHashSalt, uint rootOffset) {
			// Get the buffer of the stream
			byte[] buff = stream.GetBuffer();
			// Generate salted hash using file version
			uint hash = FnvHash32UInt(fileVersion, stringHashSalt);
			
			
			// Hash the header starting after the file hash value and up until the root offset
			int headerStart = FileHashPosition + 4;
			uint hashStep2 = FnvHash32Data(buff, headerStart, (int)rootOffset-headerStart, hash);
			hash = FnvHash32UInt (hashStep2, hash);
			// After the header has been hashed, hash the root offset
			hash = FnvHash32UInt (rootOffset, hash);
			// After root offset has been hashed, hash the rest of the file
			return FnvHash32Data (buff, (int)rootOffset, buff.Length - (int)rootOffset, hash);
		}
		
		// Generates a union of strings used by the json, and maps
		// the string values to the string hash
		static void CompileStringTable(Value json, Dictionary<string, uint> stringTable) {
			// Walks the tree and records every string value and object key with a placeholder of
			// 0; the dictionary keys remove duplicates, so a string used many times is stored
			// once. WriteToStream later looks each string up, so this walk must reach every string
			// that will be written.
			switch (json.Type) {
				case ValueType.String:
					stringTable[json.AsString] = 0;
					break;
				case ValueType.Array:
					json.ForeachArray((index,v) => {
						CompileStringTable(v, stringTable);
					});
					break;
				case ValueType.Object:
					json.ForeachObject((key, v) => {
						stringTable[key] = 0; // The member name being used as index into an object
						CompileStringTable(v, stringTable);
					});
					break;
			}
		}
		
		// Generates a string table from the union of strings used
		static void WriteStringTable(MemoryStream stream, Dictionary<string, uint> stringTable, uint stringHashSalt) {
			// Each entry is a 4-byte salted hash, a 4-byte UTF-8 byte length, then the UTF-8
			// bytes, with no padding. Each string's table value becomes the absolute offset of its
			// hash field, which is what string values and object key slots store; the keys are
			// copied to a list first so the loop can write those values while iterating. Example:
			// the first entry starts at 20, so a 3-byte string puts the next entry at 31.
			List<string> keys = new List<string>(stringTable.Keys);
			for (int i = 0, max = keys.Count; i < max; i++) {
				string key = keys[i];
				stringTable[key] = (uint)stream.Position;
				uint hash = FnvHash32String(key, stringHashSalt);
				WriteToStreamRaw(stream, hash);
				WriteToStreamRaw(stream, (uint)Encoding.UTF8.GetByteCount(key));
				WriteToStreamRaw(stream, key);
			}
		}
		
		#region WriteToStream
		static void WriteNullToStream(MemoryStream stream) {
			stream.WriteByte((byte)CompiledValueType.Null);
		}
		static void WriteToStream(MemoryStream stream, bool v) {
			stream.WriteByte((byte)(v ? CompiledValueType.BooleanTrue : CompiledValueType.BooleanFalse));
		}
		/// <summary>
		/// Small integers are stored as a tag byte plus one byte, and the reader casts that byte
		/// back to sbyte to restore the sign.
		/// </summary>
		static void WriteToStream(MemoryStream stream, sbyte v) {
			stream.WriteByte((byte)CompiledValueType.Byte);
			stream.WriteByte((byte)v);
		}
		static void WriteToStream(MemoryStream stream, short v) {
			stream.WriteByte((byte)CompiledValueType.Short);
			byte[] data = BitConverter.GetBytes(v);
			stream.Write(data, 0, data.Length);
		}
		static void WriteToStream(MemoryStream stream, int v) {
			stream.WriteByte((byte)CompiledValueType.Int);
			byte[] data = BitConverter.GetBytes(v);
			stream.Write(data, 0, data.Length);
		}
		static void WriteToStream(MemoryStream stream, long v) {
			stream.WriteByte((byte)CompiledValueType.Long);
			byte[] data = BitConverter.GetBytes(v);
			stream.Write(data, 0, data.Length);
		}
		static void WriteToStream(MemoryStream stream, float v) {
			stream.WriteByte((byte)CompiledValueType.Float);
			byte[] data = BitConverter.GetBytes(v);
			stream.Write(data, 0, data.Length);
		}
		static void WriteToStream(MemoryStream stream, double v) {
			stream.WriteByte((byte)CompiledValueType.Double);
			byte[] data = BitConverter.GetBytes(v);
			stream.Write(data, 0, data.Length);
		}
		//
		static void WriteToStreamRaw(MemoryStream stream, byte v) {
			stream.WriteByte(v);
		}
		static void WriteToStreamRaw(MemoryStream stream, short v) {
			byte[] data = BitConverter.GetBytes(v);
			stream.Write(data, 0, data.Length);
		}
		static void WriteToStreamRaw(MemoryStream stream, ushort v) {
			byte[] data = BitConverter.GetBytes(v);
			stream.Write(data, 0, data.Length);
		}
		static void WriteToStreamRaw(MemoryStream stream, int v) {
			byte[] data = BitConverter.GetBytes(v);
			stream.Write(data, 0, data.Length);
		}
		static void WriteToStreamRaw(MemoryStream stream, uint v) {
			byte[] data = BitConverter.GetBytes(v);
			stream.Write(data, 0, data.Length);
		}
		static void WriteToStreamRaw(MemoryStream stream, long v) {
			byte[] data = BitConverter.GetBytes(v);
			stream.Write(data, 0, data.Length);
		}
		static void WriteToStreamRaw(MemoryStream stream, float v) {
			byte[] data = BitConverter.GetBytes(v);
			stream.Write(data, 0, data.Length);
		}
		static void WriteToStreamRaw(MemoryStream stream, double v) {
			byte[] data = BitConverter.GetBytes(v);
			stream.Write(data, 0, data.Length);
		}
		static void WriteToStreamRaw(MemoryStream stream, string v) {
			byte[] data = Encoding.UTF8.GetBytes(v);
			stream.Write(data, 0, data.Length);
		}
		/// <summary>
		/// Overwrites 4 bytes at position and then restores the previous position, so appending
		/// continues where it stopped; this patches header fields and child offset slots.
		/// </summary>
		static void WriteToStreamAt(MemoryStream stream, uint v, long position) {
			long prevPosition = stream.Position;
			stream.Position = position;
			WriteToStreamRaw(stream, v);
			stream.Position = prevPosition;
		}
		//
		static void WriteToStream(MemoryStream stream, string v, Dictionary<string, uint> stringTable) {
			// A string value is a String tag followed by the 4-byte offset of its table entry. The
			// indexer throws KeyNotFoundException if the string was not collected beforehand.
			uint location = stringTable[v];
			stream.WriteByte((byte)CompiledValueType.String);
			WriteToStreamRaw(stream, location);
			
		}
		// Write a json value to the stream
		static void WriteToStream(MemoryStream stream, Value v, Dictionary<string, uint> stringTable) {
			// Writes a tag and payload for one value. Containers reserve one 4-byte offset slot
			// per child, two per object member, and patch each slot as that child is appended, so
			// children follow their parent in order.
			switch (v.Type) {
				case ValueType.Null:
					WriteNullToStream(stream);
					break;
				case ValueType.Boolean:
					WriteToStream(stream, v.AsBoolean);
					break;
				case ValueType.Int:
				{
					int val = v.AsInt;
					// The bounds are exclusive, so the narrowest form is chosen only strictly
					// inside its range: 100 is written as Byte, 127 and -128 as Short, and 40000
					// as Int.
					if (val > sbyte.MinValue && val < sbyte.MaxValue) {
						WriteToStream(stream, (sbyte)val);
					}
					else if (val > short.MinValue && val < short.MaxValue) {
						WriteToStream(stream, (short)val);
					}
					else {
						WriteToStream(stream, val);
					}
					break;
				}
				case ValueType.Float:
					WriteToStream(stream, v.AsFloat);
					break;
				case ValueType.Long:
				{
					// Longs that fit a smaller form are narrowed the same way, so a compiled
					// LongValue 5 is written as Byte and CompiledValue reports it as Int. Only
					// values outside the open int range keep the Long tag.
					long val = v.AsLong;
					if (val > sbyte.MinValue && val < sbyte.MaxValue) {
						WriteToStream(stream, (sbyte)val);
					}
					else if (val > short.MinValue && val < short.MaxValue) {
						WriteToStream(stream, (short)val);
					}
					else if (val > int.MinValue && val < int.MaxValue) {
						WriteToStream(stream, (int)val);
					}
					else {
						WriteToStream(stream, val);
					}
					break;
				}
				case ValueType.String:
					WriteToStream(stream, v.AsString, stringTable);
					break;
				case ValueType.Array:
				{
					int count = v.Size;
					// The count width follows the size: below 255 entries Array8 with a 1-byte
					// count, below 65535 Array16 with 2 bytes, otherwise Array32 with 4 bytes. For
					// example, 255 elements use Array16.
					if (count < byte.MaxValue) {
						WriteToStreamRaw(stream, (byte)CompiledValueType.Array8);
						WriteToStreamRaw(stream, (byte)count);
					}
					else if (count < ushort.MaxValue) {
						WriteToStreamRaw(stream, (byte)CompiledValueType.Array16);
                        WriteToStreamRaw(stream, (ushort)count);
					}
					else {
						WriteToStreamRaw(stream, (byte)CompiledValueType.Array32);
                        WriteToStreamRaw(stream, (uint)count);
                    }
					// start points at the first reserved slot. Zeros are written now and replaced
					// as each child's position becomes known.
					long start = stream.Position;
					byte [] dummy = BitConverter.GetBytes (0);
					for (int i = 0; i < count; i++) {
						stream.Write (dummy, 0, dummy.Length);
					}
                    v.ForeachArray((index, json) =>
                    {
                        // The child's position is taken before the child is written, patched into
                        // its slot, and then start moves on to the next slot. Nested containers
                        // append after their own slots, so all offsets stay absolute.
                        long current = stream.Position;
						WriteToStreamAt(stream, (uint)current, start);
						start += 4;
						WriteToStream(stream, json, stringTable);
					});
					break;
				}
				case ValueType.Object:
				{
					int count = v.Size;
					if (count < byte.MaxValue) {
						WriteToStreamRaw(stream, (byte)CompiledValueType.Object8);
						WriteToStreamRaw(stream, (byte)count);
					}
					else if (count < ushort.MaxValue) {
						WriteToStreamRaw(stream, (byte)CompiledValueType.Object16);
                        WriteToStreamRaw(stream, (ushort)count);
					}
					else {
						WriteToStreamRaw(stream, (byte)CompiledValueType.Object32);
                        WriteToStreamRaw(stream, (uint)count);
                    }
					long start = stream.Position;
					byte [] dummy = BitConverter.GetBytes (0);
					
					// 2 values, key & value need to be stored per size
					for (int i = 0, j = count * 2; i < j; i++) {
						stream.Write (dummy, 0, dummy.Length);
					}
                    v.ForeachObject((key, json) => 
                    {
						// Each member fills two slots: first the key's string table offset, then
						// the position where the member's value begins.
						WriteToStreamAt(stream, stringTable[key], start);
						start += 4;
						long current = stream.Position;
						WriteToStreamAt(stream, (uint)current, start);
						start += 4;
						WriteToStream(stream, json, stringTable);

					});
					break;
				}
			}
		}
		#endregion



		/// <summary>
		/// Reads a compiled file and returns a lazy view over it. The stream must support seeking
		/// because it is rewound to 0, and it is read fully into memory. The id and version are
		/// checked before the hash, and any mismatch throws CompilerException; on success the root
		/// value is decoded from the bytes at the stored root offset.
		/// </summary>
		public static Value Parse(Stream stream, uint fileVersion) {
			stream.Position = 0; // Rewind
			MemoryStream memStream = new MemoryStream();
			byte[] buff = new byte[256];
			int nread = 0;
			while ((nread = stream.Read(buff, 0, buff.Length)) != 0) {
				memStream.Write(buff, 0, nread);
			}

            byte[] data = memStream.GetBuffer();
            uint id = 0;
            uint fileVer = 0;
            uint stringSalt = 0;
            uint rootOffset = 0;
            uint fileHash = 0;

            ReadFromBytes(data, HeaderIDPosition, ref id);
            ReadFromBytes(data, FileVersionPosition, ref fileVer);
            ReadFromBytes(data, StringHashSaltPosition, ref stringSalt);
            ReadFromBytes(data, RootPosition, ref rootOffset);
            ReadFromBytes(data, FileHashPosition, ref fileHash);
			
			if (id != HeaderId) {
				throw new CompilerException("Invalid Header");
			}
			if (fileVersion != fileVer) {
				throw new CompilerException("Requested file version does not match version in file");
			}
			uint computedFileHash = GenerateFileHash(memStream, fileVer, stringSalt, rootOffset);
			if (computedFileHash != fileHash) {
				throw new CompilerException("File hashes do not match");
			}
			return new CompiledValue(data, (int)rootOffset);
		}
		
		// Used internally to read from a data buffer
		static void ReadFromBytes(byte[] buff, int offset, ref uint v) {
			v = BitConverter.ToUInt32(buff, offset);
		}
		

	}

	/// <summary>
	/// Tag byte stored before every compiled value. The reader maps Byte, Short and Int to
	/// ValueType.Int, and Float and Double to ValueType.Float.
	/// </summary>
	enum CompiledValueType : byte {
		Null = 0, // null
		BooleanTrue = 1, // true
		BooleanFalse = 2, // false
		Byte = 3, // 1 byte value 
		Short = 4, // 2 byte value
		Int = 5, // 4 byte value
		Long = 6, // 8 byte value
		Float = 7, // 4 byte IEEE float
		Double = 8, // 8 byte IEEE double
		String = 9, // Index into string table
		Array8 = 10, // 3 bytes + n * 4 for n values
		Array16 = 11, // 4 bytes + n * 4 for n values
		Array32 = 12, // 6 bytes + n * 4 for n values
		Object8 = 13, // 3 bytes + n * 8 for n values
		Object16 = 14, // 4 bytes + n * 8 for n values
		Object32 = 15, // 6 bytes + n * 8 for n values
	}
	
	/// <summary>
	/// Read-only Value over a compiled buffer that decodes on every access instead of building
	/// objects. Each child lookup creates a new CompiledValue at the stored offset, all sharing one
	/// byte array, and both indexer setters ignore writes.
	/// </summary>
	sealed class CompiledValue : Value {
		byte[] data; // Pointer to the fill file buffer
		CompiledValueType type; // All Values have a type, and by being a memory pointer, we can just cast the data pointer to the type
		int offset; // The location of this value
		
		/// <summary>
		/// data is kept by reference, not copied, so every view into a file shares and keeps alive
		/// the whole buffer.
		/// </summary>
		public CompiledValue(byte [] data, int offset) {
			this.data = data;
			this.offset = offset + 1; // Jump forward to the actual data not including type
			this.type = (CompiledValueType)data[offset];
		}
		
		/// <summary>
		/// Tags outside the known set report Null.
		/// </summary>
		public ValueType Type {
			get {
				switch (type) {
				case CompiledValueType.Null:
					return ValueType.Null;
				case CompiledValueType.BooleanTrue:
				case CompiledValueType.BooleanFalse:
					return ValueType.Boolean;
				case CompiledValueType.Byte:
				case CompiledValueType.Short:
				case CompiledValueType.Int:
					return ValueType.Int;
				case CompiledValueType.Long:
					return ValueType.Long;
				case CompiledValueType.Float:
				case CompiledValueType.Double:
					return ValueType.Float;
				case CompiledValueType.String:
					return ValueType.String;
				case CompiledValueType.Array8:
				case CompiledValueType.Array16:
				case CompiledValueType.Array32:
					return ValueType.Array;
				case CompiledValueType.Object8:
				case CompiledValueType.Object16:
				case CompiledValueType.Object32:
					return ValueType.Object;
				}
				return ValueType.Null;
			}
		}
		public bool IsNull {
			get { return this.Type == ValueType.Null; }
		}
		public bool IsBoolean {
			get { return this.Type == ValueType.Boolean; }
		}
		public bool IsInt {
			get { return this.Type == ValueType.Int; }
		}
		public bool IsLong {
			get { return this.Type == ValueType.Long; }
		}
		public bool IsFloat {
			get { return this.Type == ValueType.Float; }
		}
		public bool IsString {
			get { return this.Type == ValueType.String; }
		}
		public bool IsArray {
			get { return this.Type == ValueType.Array; }
		}
		public bool IsObject {
			get { return this.Type == ValueType.Object; }
		}
		
		/// <summary>
		/// Numbers are true when nonzero, and strings and containers are true when their Size is
		/// nonzero, matching the in-memory classes.
		/// </summary>
		public bool AsBoolean {
			get {
				switch (type) {				
				case CompiledValueType.Null:
					return false;
				case CompiledValueType.BooleanTrue:
					return true;
				case CompiledValueType.BooleanFalse:
					return false;
				case CompiledValueType.Byte: {
					byte v = data[offset];
					return v != 0;
					}
				case CompiledValueType.Short: {
					short v = BitConverter.ToInt16(data, offset);
					return v != 0;
					}
				case CompiledValueType.Int: {
					int v = BitConverter.ToInt32(data, offset);
					return v != 0;
					}
				case CompiledValueType.Long: {
					long v = BitConverter.ToInt64(data, offset);
					return v != 0;
					}
				case CompiledValueType.Float: {
					float v = BitConverter.ToSingle(data, offset);
					return v != 0;
					}
				case CompiledValueType.Double: {
					double v = BitConverter.ToDouble(data, offset);
					return v != 0;
					}
				case CompiledValueType.String:
				case CompiledValueType.Array8:
				case CompiledValueType.Array16:
				case CompiledValueType.Array32:
				case CompiledValueType.Object8:
				case CompiledValueType.Object16:
				case CompiledValueType.Object32:
					return Size != 0;
				}
				return false;
			}
		}
		public int AsInt {
			get {
				int result = 0;
				switch (type) {
				case CompiledValueType.Null:
					break;
				case CompiledValueType.BooleanTrue:
					result = 1;
					break;
				case CompiledValueType.BooleanFalse:
					break;
				case CompiledValueType.Byte:
					{
						// Byte payloads are read back as sbyte, so a value written as -5, stored
						// as the byte 251, reads back as -5.
						sbyte v = (sbyte)data[offset];
						result = v;
						break;
					}
				case CompiledValueType.Short:
					{
						short v = BitConverter.ToInt16(data, offset);
						result = v;
						break;
					}
				case CompiledValueType.Int:
					{
						result = BitConverter.ToInt32(data, offset);
						break;
					}
				case CompiledValueType.Long:
					{
						long v = BitConverter.ToInt64(data, offset);
						result = (int)v;
						break;
					}
				case CompiledValueType.Float:
					{
						float v = BitConverter.ToSingle(data, offset);
						result = (int)v;
						break;
					}
				case CompiledValueType.Double:
					{
						double v = BitConverter.ToDouble(data, offset);
						result = (int)v;
						break;
					}
				case CompiledValueType.String:
				case CompiledValueType.Array8:
				case CompiledValueType.Array16:
				case CompiledValueType.Array32:
				case CompiledValueType.Object8:
				case CompiledValueType.Object16:
				case CompiledValueType.Object32:
					break;
				}
				return result;
			}
		}
		public long AsLong {
			get {
				long result = 0;
				switch (type) {
				case CompiledValueType.Null:
					break;
				case CompiledValueType.BooleanTrue:
					result = 1;
					break;
				case CompiledValueType.BooleanFalse:
					break;
				case CompiledValueType.Byte:
					{
						sbyte v = (sbyte)data[offset];
						result = v;
						break;
					}
				case CompiledValueType.Short:
					{
						short v = BitConverter.ToInt16(data, offset);
						result = v;
						break;
					}
				case CompiledValueType.Int:
					{
						int v = BitConverter.ToInt32(data, offset);
						result = v;
						break;
					}
				case CompiledValueType.Long:
					{
						result = BitConverter.ToInt64(data, offset);
						break;
					}
				case CompiledValueType.Float:
					{
						float v = BitConverter.ToSingle(data, offset);
						result = (long)v;
						break;
					}
				case CompiledValueType.Double:
					{
						double v = BitConverter.ToDouble(data, offset);
						result = (long)v;
						break;
					}
				case CompiledValueType.String:
				case CompiledValueType.Array8:
				case CompiledValueType.Array16:
				case CompiledValueType.Array32:
				case CompiledValueType.Object8:
				case CompiledValueType.Object16:
				case CompiledValueType.Object32:
					break;
				}
				return result;
			}
		}
		public float AsFloat {
			get {
				float result = 0;
				switch (type) {
				case CompiledValueType.Null:
					break;
				case CompiledValueType.BooleanTrue:
					result = 1;
					break;
				case CompiledValueType.BooleanFalse:
					break;
				case CompiledValueType.Byte:
					{
						sbyte v = (sbyte)data[offset];
						result = v;
						break;
					}
				case CompiledValueType.Short:
					{
						short v = BitConverter.ToInt16(data, offset);
						result = v;
						break;
					}
				case CompiledValueType.Int:
					{
						int v = BitConverter.ToInt32(data, offset);
						result = v;
						break;
					}
				case CompiledValueType.Long:
					{
						long v = BitConverter.ToInt64(data, offset);
						result = v;
						break;
					}
				case CompiledValueType.Float:
					{
						result = BitConverter.ToSingle(data, offset);
						break;
					}
				case CompiledValueType.Double:
					{
						double v = BitConverter.ToDouble(data, offset);
						result = (float)v;
						break;
					}
				case CompiledValueType.String:
				case CompiledValueType.Array8:
				case CompiledValueType.Array16:
				case CompiledValueType.Array32:
				case CompiledValueType.Object8:
				case CompiledValueType.Object16:
				case CompiledValueType.Object32:
					break;
				}
				return result;
			}
		}
		/// <summary>
		/// Numbers are formatted with the current culture, and a string is read from the table
		/// entry whose offset the payload holds.
		/// </summary>
		public string AsString {
			get {
				switch (type) {
				case CompiledValueType.Null:
					return null;
				case CompiledValueType.BooleanTrue:
					return "true";
				case CompiledValueType.BooleanFalse:
					return "false";
				case CompiledValueType.Byte:
					{
						sbyte v = (sbyte)data[offset];
						return v.ToString();
					}
				case CompiledValueType.Short:
					{
						short v = BitConverter.ToInt16(data, offset);
						return v.ToString();
					}
				case CompiledValueType.Int:
					{
						int v = BitConverter.ToInt32(data, offset);
						return v.ToString();
					}
				case CompiledValueType.Long:
					{
						long v = BitConverter.ToInt64(data, offset);
						return v.ToString();
					}
				case CompiledValueType.Float:
					{
						float v = BitConverter.ToSingle(data, offset);
						return v.ToString();
					}
				case CompiledValueType.Double:
					{
						double v = BitConverter.ToDouble(data, offset);
						return v.ToString();
					}
				case CompiledValueType.String:
				{
					// The payload is the entry's absolute offset. The length sits 4 bytes after
					// it, past the hash, and the UTF-8 bytes start 8 bytes after it.
					int stringLocation = (int)BitConverter.ToUInt32(data, offset);
					int stringLength = (int)BitConverter.ToUInt32(data, stringLocation + 4);

					int dataStringBegin = stringLocation + 4 + 4;
					string str = Encoding.UTF8.GetString(data, dataStringBegin, stringLength);

					return str;
				}
				case CompiledValueType.Array8:
				case CompiledValueType.Array16:
				case CompiledValueType.Array32:
				case CompiledValueType.Object8:
				case CompiledValueType.Object16:
				case CompiledValueType.Object32:
                        return null;
				}
				return null;
			}
		}
		
		/// <summary>
		/// offsetSize is the width of the count field, so slot i lives at offset + offsetSize + i *
		/// 4. An index at or beyond Size, or any read on a non-array, returns Null.
		/// </summary>
		public Value this[int index] {
			get {
				int offsetSize = 0;
				
				switch (type) {
				case CompiledValueType.Array8:
					offsetSize = 1;
					break;
				case CompiledValueType.Array16:
					offsetSize = 2;
					break;
				case CompiledValueType.Array32:
					offsetSize = 4;
					break;
				}
				if (offsetSize != 0) {
					int count = Size;
					if (index < count) {
						int start = (int)BitConverter.ToUInt32(data, offset + offsetSize + (index * 4));
						return new CompiledValue(data, start);
					}
				}
				return LocalJson.Factory.Null;
			}
			set {}
		}
		/// <summary>
		/// Finds a key by scanning the key slots. It hashes key with the salt stored in the header
		/// and decodes and compares the stored name only when the hashes match, so a hash collision
		/// cannot return the wrong member. The cost grows linearly with the member count, and a
		/// missing key returns Null.
		/// </summary>
		public Value this[string key] {
			get {
				int offsetSize = 0;
				switch (type) {
				case CompiledValueType.Object8:
					offsetSize = 1;
					break;
				case CompiledValueType.Object16:
					offsetSize = 2;
					break;
				case CompiledValueType.Object32:
					offsetSize = 4;
					break;
				}
				if (offsetSize != 0) {
					uint hash = BitConverter.ToUInt32(data, Compiler.StringHashSaltPosition);
					uint stringHash = Compiler.FnvHash32String(key, hash);
					// Slots alternate between key and value, so i steps by 2 over Size * 2 slots
					// and the value slot is i + 1.
					int count = Size * 2;
					for (int i = 0;i < count; i += 2) {
						int start = (int)BitConverter.ToUInt32(data, offset + offsetSize + (i * 4));
						uint keyHash = BitConverter.ToUInt32(data, start);
						if (stringHash == keyHash) {
							int stringLength = (int)BitConverter.ToUInt32(data, start + 4);
							
							int dataStringBegin = start + 4 + 4;
							string str = Encoding.UTF8.GetString(data, dataStringBegin, stringLength);

							if (key.Equals (str)) {
								int value = (int)BitConverter.ToUInt32(data, offset + offsetSize + ((i+1) * 4));
								return new CompiledValue(data, value);
							}
						}
					}
				}
				return LocalJson.Factory.Null;
			}
			set { }
		}
		
		/// <summary>
		/// For strings this is the UTF-8 byte count stored in the table, e.g. 2 for "é"; for
		/// containers it is the stored count field, and scalars give 0.
		/// </summary>
		public int Size {
			get { 
				int result = 0;
				switch (type) {
				case CompiledValueType.String: {
					int start = (int)BitConverter.ToUInt32(data, this.offset);
						result = (int)BitConverter.ToUInt32(data, start + 4);
						break;
				}
				case CompiledValueType.Array8:
				case CompiledValueType.Object8: {
					result = this.data[offset];
						break;
				}
				case CompiledValueType.Array16:
				case CompiledValueType.Object16: {
						result = BitConverter.ToUInt16(data, offset);
						break;
				}
				case CompiledValueType.Array32:
				case CompiledValueType.Object32: {
						result = (int)BitConverter.ToUInt32(data, offset);
						break;
				}
				}
				return result;
			}
		}
		/// <summary>
		/// Null is empty and scalars never are; strings and containers are empty when their Size is
		/// 0.
		/// </summary>
		public bool IsEmpty {
			get {
				switch (type) {
				case CompiledValueType.Null:
					return true;
				case CompiledValueType.String: 
				case CompiledValueType.Array8:
				case CompiledValueType.Array16:
				case CompiledValueType.Array32:
				case CompiledValueType.Object8:
				case CompiledValueType.Object16:
				case CompiledValueType.Object32:
						return Size == 0;
				}
				return false;
			}
		}
		
		/// <summary>
		/// Decodes the key of every member in stored order, which is the order ForeachObject
		/// produced at compile time; non-objects return null. Each call builds a new list.
		/// </summary>
		public IList<string> MemberNames {
			get {
				List<string> sl = null;
				int offsetSize = 0;
				switch (type) {
				case CompiledValueType.Object8:
					offsetSize = 1;
					break;
				case CompiledValueType.Object16:
					offsetSize = 2;
					break;
				case CompiledValueType.Object32:
					offsetSize = 4;
					break;
				}
				if (offsetSize != 0) {
					int count = Size;
					sl = new List<string>(count);
					for (int i = 0, j = count * 2; i < j; i += 2) {
						int start = (int)BitConverter.ToUInt32(data, offset + offsetSize + (i * 4));
						
						int stringLength = (int)BitConverter.ToUInt32(data, start + 4);
						int dataStringBegin = start + 4 + 4;
						string str = Encoding.UTF8.GetString(data, dataStringBegin, stringLength);
						sl.Add(str);
					}
				}
				return sl;
			}
		}
		
		/// <summary>
		/// Visits the offset slots in order and wraps each child in a new CompiledValue; non-arrays
		/// do nothing.
		/// </summary>
		public void ForeachArray(ForeachArrayCallback func) {
			int offsetSize = 0;
				
			switch (type) {
			case CompiledValueType.Array8:
				offsetSize = 1;
				break;
			case CompiledValueType.Array16:
				offsetSize = 2;
				break;
			case CompiledValueType.Array32:
				offsetSize = 4;
				break;
			}
			if (offsetSize != 0) {
				for (int i = 0, j = Size; i < j; i++) {
					int start = (int)BitConverter.ToUInt32(data, offset + offsetSize + (i * 4));
					CompiledValue cv = new CompiledValue(data, start);
					func(i, cv);
				}
			}
		}
		
		/// <summary>
		/// Decodes each key from the string table and passes it together with a view of the
		/// matching value, in stored order; non-objects do nothing.
		/// </summary>
		public void ForeachObject(ForeachObjectCallback func) {
			int offsetSize = 0;
			switch (type) {
			case CompiledValueType.Object8:
				offsetSize = 1;
				break;
			case CompiledValueType.Object16:
				offsetSize = 2;
				break;
			case CompiledValueType.Object32:
				offsetSize = 4;
				break;
			}
			if (offsetSize != 0) {
				for (int i = 0, j = Size * 2; i < j; i += 2) {
					int start = (int)BitConverter.ToUInt32(data, offset + offsetSize + (i * 4));
					
					int stringLength = (int)BitConverter.ToUInt32(data, start + 4);
					int dataStringBegin = start + 4 + 4;
					string key = Encoding.UTF8.GetString(data, dataStringBegin, stringLength);

					int value = (int)BitConverter.ToUInt32(data, offset + offsetSize + ((i+1) * 4));
					CompiledValue cv = new CompiledValue(data, value);
					
					func(key, cv);
				}
			}
		}
	}
	#endregion

	
}
