using System.Globalization;

namespace Json
{
	/// <summary>A number with a fraction or an exponent; AsInt and AsLong truncate toward zero.</summary>
	internal sealed class FloatValue : Value
	{
		#region Fields

		private readonly float _value;

		#endregion

		public FloatValue(float value)
		{
			_value = value;
		}

		public override ValueType Type { get { return ValueType.Float; } }
		public override bool AsBoolean { get { return _value != 0.0f; } }
		public override int AsInt { get { return (int)_value; } }
		public override long AsLong { get { return (long)_value; } }
		public override float AsFloat { get { return _value; } }
		public override string AsString { get { return _value.ToString("R", CultureInfo.InvariantCulture); } }
	}
}
