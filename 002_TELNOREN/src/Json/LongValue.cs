/*
 * Holds one 64-bit whole number as a JSON value. AsInt keeps only the low 32 bits, so 4294967297
 * reads as 1, and AsFloat rounds, while AsLong and AsString give the exact number.
 */
using System.Globalization;

namespace Json
{
	/// <summary>A whole number kept in 64 bits (times in milliseconds, ids); AsInt truncates.</summary>
	internal sealed class LongValue : Value
	{
		#region Fields

		private readonly long _value;

		#endregion

		public LongValue(long value)
		{
			_value = value;
		}

		public override ValueType Type { get { return ValueType.Long; } }
		public override bool AsBoolean { get { return _value != 0L; } }
		public override int AsInt { get { return (int)_value; } }
		public override long AsLong { get { return _value; } }
		public override float AsFloat { get { return _value; } }
		public override string AsString { get { return _value.ToString(CultureInfo.InvariantCulture); } }
	}
}
