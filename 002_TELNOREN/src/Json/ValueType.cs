namespace Json
{
	/// <summary>
	/// The kinds of value a JSON document holds. Whole numbers that fit 32 bits are Int, larger
	/// ones Long; any number written with a fraction or exponent is Float.
	/// </summary>
	public enum ValueType
	{
		Null,
		Boolean,
		Int,
		Long,
		Float,
		String,
		Array,
		Object
	}
}
