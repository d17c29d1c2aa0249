/*
 * Holds one bool as a JSON value that can be read as any scalar. The numeric reads give 1 for true
 * and 0 for false, and AsString gives the JSON words true and false.
 */
namespace Json
{
	/// <summary>JSON true or false; reads as 1 or 0 as a number.</summary>
	internal sealed class BooleanValue : Value
	{
		#region Fields

		private readonly bool _value;

		#endregion

		public BooleanValue(bool value)
		{
			_value = value;
		}

		public override ValueType Type { get { return ValueType.Boolean; } }
		public override bool AsBoolean { get { return _value; } }
		public override int AsInt { get { return _value ? 1 : 0; } }
		public override long AsLong { get { return _value ? 1L : 0L; } }
		public override float AsFloat { get { return _value ? 1.0f : 0.0f; } }
		public override string AsString { get { return _value ? "true" : "false"; } }
	}
}
