using System.Globalization;

namespace Json
{
	/// <summary>
	/// A string. Numbers and booleans sent as text ("12", "true") read as numbers and booleans;
	/// other text reads as 0, and as true when it is not empty.
	/// </summary>
	internal sealed class StringValue : Value
	{
		#region Fields

		private readonly string _value;

		#endregion

		/// <summary>Null becomes the empty string.</summary>
		public StringValue(string value)
		{
			_value = value ?? string.Empty;
		}

		public override ValueType Type { get { return ValueType.String; } }

		public override bool AsBoolean
		{
			get
			{
				bool b;
				if (bool.TryParse(_value, out b))
				{
					return b;
				}
				double d;
				if (double.TryParse(_value, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
				{
					return d != 0.0;
				}
				return _value.Length > 0;
			}
		}

		public override int AsInt
		{
			get
			{
				int i;
				if (int.TryParse(_value, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
				{
					return i;
				}
				return (int)AsFloat;
			}
		}

		public override long AsLong
		{
			get
			{
				long l;
				if (long.TryParse(_value, NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
				{
					return l;
				}
				return (long)AsFloat;
			}
		}

		public override float AsFloat
		{
			get
			{
				float f;
				return float.TryParse(_value, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : 0.0f;
			}
		}

		public override string AsString { get { return _value; } }
		public override int Size { get { return _value.Length; } }
		public override bool IsEmpty { get { return _value.Length == 0; } }
	}
}
