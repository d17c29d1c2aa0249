namespace Json
{
	/// <summary>The tag byte in front of each value in a compiled file (see Compiler).</summary>
	internal enum CompiledValueType : byte
	{
		Null = 0,
		True = 1,
		False = 2,
		Int = 3,    // 4-byte int
		Long = 4,   // 8-byte long
		Float = 5,  // 4-byte float
		String = 6, // 4-byte index into the string table
		Array = 7,  // 4-byte count, then a 4-byte file offset per element
		Object = 8  // 4-byte count, then per member a 4-byte name index and a 4-byte file offset
	}
}
