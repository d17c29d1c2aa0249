/*
 * Holds one 32-bit whole number as a JSON value. Every read widens it without loss except AsFloat,
 * which rounds values beyond 2^24, so 16777217 reads as 16777216f.
 */
using System.Globalization;

namespace Json
{
	/// <summary>A whole number that fits 32 bits.</summary>
	internal sealed class IntValue : Value
	{
		#region Fields

		private readonly int _value;

		#endregion

		public IntValue(int value)
		{
			_value = value;
		}

		public override ValueType Type { get { return ValueType.Int; } }
		public override bool AsBoolean { get { return _value != 0; } }
		public override int AsInt { get { return _value; } }
		public override long AsLong { get { return _value; } }
		public override float AsFloat { get { return _value; } }
		public override string AsString { get { return _value.ToString(CultureInfo.InvariantCulture); } }
	}
}
