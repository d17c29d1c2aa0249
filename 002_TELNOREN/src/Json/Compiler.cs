using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Json
{
	/// <summary>
	/// The compact binary form of a value, used for the downloaded manifests, the ProtoDB and the
	/// strings files. All numbers little-endian:
	/// <code>
	///  0  4 bytes  "JSNC"
	///  4  uint     file version (Parse checks it)
	///  8  uint     salt (seeds the checksum)
	/// 12  uint     checksum: FNV-1a of every byte from 16 to the end, seeded with the salt
	/// 16  uint     string count, then each string as a uint byte length and its UTF-8 bytes
	///              (member names and string values, each once)
	///     root value: a CompiledValueType tag byte and its payload; arrays and objects hold the
	///     file offsets of their elements, so a parsed file is read in place, only as far as the
	///     caller looks.
	/// </code>
	/// Parse gives a read-only value (writes to it are ignored); Factory.Clone makes a changeable copy.
	/// </summary>
	public static class Compiler
	{
		#region Constants

		private static readonly byte[] _magic = { (byte)'J', (byte)'S', (byte)'N', (byte)'C' };
		private const int _headerSize = 16;
		private const uint _fnvOffsetBasis = 2166136261u;
		private const uint _fnvPrime = 16777619u;

		#endregion

		#region Hash

		/// <summary>The FNV-1a 32-bit hash of the string's UTF-8 bytes.</summary>
		public static uint FnvHash32String(string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
			return FnvHash32(bytes, 0, bytes.Length, _fnvOffsetBasis);
		}

		private static uint FnvHash32(byte[] data, int offset, int length, uint hash)
		{
			for (int i = offset, end = offset + length; i < end; i++)
			{
				hash ^= data[i];
				hash *= _fnvPrime;
			}
			return hash;
		}

		#endregion

		#region Compile

		/// <summary>Writes the compiled form of json to the stream.</summary>
		public static void Compile(Value json, Stream stream, uint fileVersion = 0, uint salt = 0)
		{
			json = json ?? Factory.Null;
			List<string> strings = new List<string>();
			Dictionary<string, int> stringIndex = new Dictionary<string, int>();
			CollectStrings(json, strings, stringIndex);

			MemoryStream buffer = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(buffer, new UTF8Encoding(false));
			writer.Write(_magic);
			writer.Write(fileVersion);
			writer.Write(salt);
			writer.Write(0u); // checksum, filled in below
			writer.Write((uint)strings.Count);
			for (int i = 0; i < strings.Count; i++)
			{
				byte[] bytes = Encoding.UTF8.GetBytes(strings[i]);
				writer.Write((uint)bytes.Length);
				writer.Write(bytes);
			}
			WriteValue(writer, json, stringIndex);
			writer.Flush();

			byte[] data = buffer.ToArray();
			uint checksum = FnvHash32(data, _headerSize, data.Length - _headerSize, _fnvOffsetBasis ^ salt);
			BitConverter.GetBytes(checksum).CopyTo(data, 12);
			stream.Write(data, 0, data.Length);
		}

		private static void CollectStrings(Value json, List<string> strings, Dictionary<string, int> stringIndex)
		{
			switch (json.Type)
			{
				case ValueType.String:
					AddString(json.AsString, strings, stringIndex);
					break;
				case ValueType.Array:
					json.ForeachArray((i, v) => CollectStrings(v, strings, stringIndex));
					break;
				case ValueType.Object:
					json.ForeachObject((k, v) =>
					{
						AddString(k, strings, stringIndex);
						CollectStrings(v, strings, stringIndex);
					});
					break;
			}
		}

		private static void AddString(string s, List<string> strings, Dictionary<string, int> stringIndex)
		{
			if (!stringIndex.ContainsKey(s))
			{
				stringIndex[s] = strings.Count;
				strings.Add(s);
			}
		}

		private static void WriteValue(BinaryWriter writer, Value json, Dictionary<string, int> stringIndex)
		{
			switch (json.Type)
			{
				case ValueType.Boolean:
					writer.Write((byte)(json.AsBoolean ? CompiledValueType.True : CompiledValueType.False));
					break;
				case ValueType.Int:
					writer.Write((byte)CompiledValueType.Int);
					writer.Write(json.AsInt);
					break;
				case ValueType.Long:
					writer.Write((byte)CompiledValueType.Long);
					writer.Write(json.AsLong);
					break;
				case ValueType.Float:
					writer.Write((byte)CompiledValueType.Float);
					writer.Write(json.AsFloat);
					break;
				case ValueType.String:
					writer.Write((byte)CompiledValueType.String);
					writer.Write((uint)stringIndex[json.AsString]);
					break;
				case ValueType.Array:
				{
					List<Value> items = new List<Value>(json.Size);
					json.ForeachArray((i, v) => items.Add(v));
					writer.Write((byte)CompiledValueType.Array);
					writer.Write((uint)items.Count);
					long slots = writer.BaseStream.Position;
					writer.Write(new byte[items.Count * 4]);
					for (int i = 0; i < items.Count; i++)
					{
						Patch(writer, slots + i * 4, (uint)writer.BaseStream.Position);
						WriteValue(writer, items[i], stringIndex);
					}
					break;
				}
				case ValueType.Object:
				{
					List<string> names = new List<string>(json.Size);
					List<Value> members = new List<Value>(json.Size);
					json.ForeachObject((k, v) =>
					{
						names.Add(k);
						members.Add(v);
					});
					writer.Write((byte)CompiledValueType.Object);
					writer.Write((uint)names.Count);
					long slots = writer.BaseStream.Position;
					writer.Write(new byte[names.Count * 8]);
					for (int i = 0; i < names.Count; i++)
					{
						Patch(writer, slots + i * 8, (uint)stringIndex[names[i]]);
						Patch(writer, slots + i * 8 + 4, (uint)writer.BaseStream.Position);
						WriteValue(writer, members[i], stringIndex);
					}
					break;
				}
				default:
					writer.Write((byte)CompiledValueType.Null);
					break;
			}
		}

		private static void Patch(BinaryWriter writer, long position, uint value)
		{
			long end = writer.BaseStream.Position;
			writer.BaseStream.Position = position;
			writer.Write(value);
			writer.BaseStream.Position = end;
		}

		#endregion

		#region Parse

		/// <summary>Reads a compiled file from the whole stream (rewound first when it can seek).</summary>
		public static Value Parse(Stream stream, uint fileVersion)
		{
			if (stream.CanSeek)
			{
				stream.Position = 0;
			}
			MemoryStream copy = new MemoryStream();
			stream.CopyTo(copy);
			byte[] data = copy.ToArray();
			return Parse(data, data.Length, fileVersion);
		}

		/// <summary>
		/// Reads a compiled file from the first length bytes of data. Throws InvalidDataException
		/// for bytes that are not a compiled file, are damaged, or were compiled with another file
		/// version.
		/// </summary>
		public static Value Parse(byte[] data, int length, uint fileVersion = 0)
		{
			if (data == null || length < _headerSize + 4 || length > data.Length)
			{
				throw new InvalidDataException("Not a compiled JSON file: too short");
			}
			if (length != data.Length)
			{
				byte[] part = new byte[length];
				Array.Copy(data, part, length);
				data = part;
			}
			for (int i = 0; i < _magic.Length; i++)
			{
				if (data[i] != _magic[i])
				{
					throw new InvalidDataException("Not a compiled JSON file");
				}
			}
			uint version = BitConverter.ToUInt32(data, 4);
			if (version != fileVersion)
			{
				throw new InvalidDataException("Compiled JSON file version " + version + ", expected " + fileVersion);
			}
			uint salt = BitConverter.ToUInt32(data, 8);
			uint checksum = BitConverter.ToUInt32(data, 12);
			if (FnvHash32(data, _headerSize, length - _headerSize, _fnvOffsetBasis ^ salt) != checksum)
			{
				throw new InvalidDataException("Compiled JSON file is damaged (checksum)");
			}
			int pos = _headerSize;
			int count = (int)BitConverter.ToUInt32(data, pos);
			pos += 4;
			string[] strings = new string[count];
			Dictionary<string, int> stringIndex = new Dictionary<string, int>(count);
			for (int i = 0; i < count; i++)
			{
				int size = (int)BitConverter.ToUInt32(data, pos);
				strings[i] = Encoding.UTF8.GetString(data, pos + 4, size);
				stringIndex[strings[i]] = i;
				pos += 4 + size;
			}
			return new CompiledValue(data, pos, strings, stringIndex);
		}

		#endregion
	}
}
