/// <summary>
/// Internal struct of four public unsigned 32-bit integer fields.
/// </summary>
internal struct SwrveABCDStruct
{
	public uint A;

	public uint B;

	public uint C;

	public uint D;
}
