/*
 * Reads one value straight out of a compiled byte buffer without building a tree. Each instance is
 * only a position: the tag byte at _offset decides how the bytes after it are read. Count and the
 * offset helpers decode the four-byte fields of arrays and objects, and At wraps a child position
 * in a new instance that shares the same buffer and string tables. Strings live in _strings and
 * are referred to by index, and _stringIndex maps them back for member lookup. Every multi-byte
 * read goes through BitConverter, in the machine's byte order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Json
{
	/// <summary>
	/// A value read in place from a compiled file (see Compiler for the layout). Read-only: writes
	/// are ignored. Children are made on each access.
	/// </summary>
	internal sealed class CompiledValue : Value
	{
		#region Fields

		private readonly byte[] _data;
		private readonly int _offset; // of the tag byte
		private readonly string[] _strings;
		/// <summary>
		/// The reverse of _strings (text to index). GetMember uses it to turn a name into the index
		/// stored in member entries.
		/// </summary>
		private readonly Dictionary<string, int> _stringIndex;

		#endregion

		public CompiledValue(byte[] data, int offset, string[] strings, Dictionary<string, int> stringIndex)
		{
			_data = data;
			_offset = offset;
			_strings = strings;
			_stringIndex = stringIndex;
		}

		#region Reading

		private CompiledValueType Tag { get { return (CompiledValueType)_data[_offset]; } }

		/// <summary>
		/// Arrays and objects store their entry count as four bytes right after the tag.
		/// </summary>
		private int Count { get { return (int)BitConverter.ToUInt32(_data, _offset + 1); } }

		private CompiledValue At(int offset)
		{
			return new CompiledValue(_data, offset, _strings, _stringIndex);
		}

		/// <summary>
		/// Array entries start 5 bytes after the tag (the tag plus the count) and take 4 bytes
		/// each. Each entry holds a child's offset in the whole buffer, not relative to this value,
		/// so element 2's entry is at _offset + 13.
		/// </summary>
		private int ElementOffset(int index)
		{
			return (int)BitConverter.ToUInt32(_data, _offset + 5 + index * 4);
		}

		/// <summary>
		/// Object entries are 8 bytes each: a 4-byte name index, then a 4-byte value offset. Member
		/// 1 therefore has its name at _offset + 13 and its value offset at _offset + 17.
		/// </summary>
		private int NameIndex(int member)
		{
			return (int)BitConverter.ToUInt32(_data, _offset + 5 + member * 8);
		}

		private int MemberOffset(int member)
		{
			return (int)BitConverter.ToUInt32(_data, _offset + 9 + member * 8);
		}

		#endregion

		#region Value

		public override ValueType Type
		{
			get
			{
				switch (Tag)
				{
					case CompiledValueType.True:
					case CompiledValueType.False:
						return ValueType.Boolean;
					case CompiledValueType.Int:
						return ValueType.Int;
					case CompiledValueType.Long:
						return ValueType.Long;
					case CompiledValueType.Float:
						return ValueType.Float;
					case CompiledValueType.String:
						return ValueType.String;
					case CompiledValueType.Array:
						return ValueType.Array;
					case CompiledValueType.Object:
						return ValueType.Object;
					default:
						return ValueType.Null;
				}
			}
		}

		public override bool AsBoolean
		{
			get
			{
				// String tags defer to the rules of a string value made by Factory, so a compiled
				// string and a parsed string give the same answer.
				switch (Tag)
				{
					case CompiledValueType.True:
						return true;
					case CompiledValueType.Int:
					case CompiledValueType.Long:
						return AsLong != 0L;
					case CompiledValueType.Float:
						return AsFloat != 0.0f;
					case CompiledValueType.String:
						return Factory.CreateString(AsString).AsBoolean;
					case CompiledValueType.Array:
					case CompiledValueType.Object:
						return Count > 0;
					default:
						return false;
				}
			}
		}

		public override int AsInt
		{
			get
			{
				switch (Tag)
				{
					case CompiledValueType.Float:
						return (int)AsFloat;
					case CompiledValueType.String:
						return Factory.CreateString(AsString).AsInt;
					default:
						// True, Int and Long come through AsLong, and for Long the cast keeps only
						// the low 32 bits. Null, False, arrays and objects give 0.
						return (int)AsLong;
				}
			}
		}

		public override long AsLong
		{
			get
			{
				switch (Tag)
				{
					case CompiledValueType.True:
						return 1L;
					case CompiledValueType.Int:
						return BitConverter.ToInt32(_data, _offset + 1);
					case CompiledValueType.Long:
						return BitConverter.ToInt64(_data, _offset + 1);
					case CompiledValueType.Float:
						return (long)AsFloat;
					case CompiledValueType.String:
						return Factory.CreateString(AsString).AsLong;
					default:
						return 0L;
				}
			}
		}

		public override float AsFloat
		{
			get
			{
				switch (Tag)
				{
					case CompiledValueType.Float:
						return BitConverter.ToSingle(_data, _offset + 1);
					case CompiledValueType.String:
						return Factory.CreateString(AsString).AsFloat;
					default:
						// Every tag except Float and String goes through AsLong, so True gives 1f
						// and arrays and objects give 0f.
						return AsLong;
				}
			}
		}

		public override string AsString
		{
			get
			{
				switch (Tag)
				{
					case CompiledValueType.True:
						return "true";
					case CompiledValueType.False:
						return "false";
					case CompiledValueType.Int:
					case CompiledValueType.Long:
						return AsLong.ToString(CultureInfo.InvariantCulture);
					case CompiledValueType.Float:
						return AsFloat.ToString("R", CultureInfo.InvariantCulture);
					case CompiledValueType.String:
						// The payload of a String tag is an index into _strings, not the
						// characters themselves.
						return _strings[(int)BitConverter.ToUInt32(_data, _offset + 1)];
					default:
						return null;
				}
			}
		}

		public override int Size
		{
			get
			{
				switch (Tag)
				{
					case CompiledValueType.String:
						return AsString.Length;
					case CompiledValueType.Array:
					case CompiledValueType.Object:
						return Count;
					default:
						return 0;
				}
			}
		}

		public override bool IsEmpty
		{
			get
			{
				// Null is always empty; numbers and booleans never are, even 0 or false.
				switch (Tag)
				{
					case CompiledValueType.Null:
						return true;
					case CompiledValueType.String:
					case CompiledValueType.Array:
					case CompiledValueType.Object:
						return Size == 0;
					default:
						return false;
				}
			}
		}

		public override IList<string> MemberNames
		{
			get
			{
				if (Tag != CompiledValueType.Object)
				{
					return null;
				}
				int count = Count;
				List<string> names = new List<string>(count);
				for (int i = 0; i < count; i++)
				{
					names.Add(_strings[NameIndex(i)]);
				}
				// A new read-only list on each call, in the stored member order.
				return names.AsReadOnly();
			}
		}

		public override void ForeachArray(Action<int, Value> func)
		{
			if (Tag != CompiledValueType.Array)
			{
				return;
			}
			for (int i = 0, count = Count; i < count; i++)
			{
				func(i, At(ElementOffset(i)));
			}
		}

		public override void ForeachObject(Action<string, Value> func)
		{
			if (Tag != CompiledValueType.Object)
			{
				return;
			}
			for (int i = 0, count = Count; i < count; i++)
			{
				func(_strings[NameIndex(i)], At(MemberOffset(i)));
			}
		}

		protected override Value GetElement(int index)
		{
			if (Tag != CompiledValueType.Array || index < 0 || index >= Count)
			{
				return Factory.Null;
			}
			return At(ElementOffset(index));
		}

		/// <summary>A name that is in no string of the file is in no object of it either.</summary>
		protected override Value GetMember(string key)
		{
			int nameIndex;
			if (Tag != CompiledValueType.Object || key == null || !_stringIndex.TryGetValue(key, out nameIndex))
			{
				return Factory.Null;
			}
			// A linear scan that compares indexes, not text; when a name repeats, the first entry
			// wins.
			for (int i = 0, count = Count; i < count; i++)
			{
				if (NameIndex(i) == nameIndex)
				{
					return At(MemberOffset(i));
				}
			}
			return Factory.Null;
		}

		#endregion
	}
}
