namespace Json
{
	/// <summary>
	/// JSON null, and what every missing member or index reads as. One shared instance
	/// (Factory.Null); writes to it are ignored.
	/// </summary>
	internal sealed class NullValue : Value
	{
		public override ValueType Type { get { return ValueType.Null; } }
		public override bool IsEmpty { get { return true; } }
	}
}
